/*
 * Lets an Image act as a window button. An attached IsEnabled flag hooks mouse handling onto the
 * image, and an attached ClickAction chooses which Telerik WindowCommands command a mouse press
 * runs. Each Image gets one ImageBehavior kept in a weak table, and both setters fetch or create
 * it and point it at the image. Enabling calls Initialize, which subscribes to Loaded, Unloaded
 * and MouseDown. Disabling, or the image's Unloaded event, calls CleanUp, which removes all three
 * handlers.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;


namespace Elvedex.SYRELIN.Controls
{
    public class ImageBehavior
    {
        public Image AssociatedObject { get; set; }
        // Entries are held weakly, so an Image that is no longer used is collected with its behavior.
        private static readonly ConditionalWeakTable<Image, ImageBehavior> Instances = new ConditionalWeakTable<Image, ImageBehavior>();

        public static readonly DependencyProperty
             IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(ImageBehavior),
                                                                     new PropertyMetadata(OnIsEnabledPropertyChanged));
        
        public static readonly DependencyProperty ClickActionProperty =
                DependencyProperty.RegisterAttached("ClickAction", typeof(OnClickAction), typeof(ImageBehavior),
                                                    new PropertyMetadata(OnClickAction.None, ClickActionPropertyChanged));

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static OnClickAction GetClickAction(DependencyObject obj)
        {
            return (OnClickAction)obj.GetValue(ClickActionProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, Boolean value)
        {
            // The target must be an Image. Anything else gives a null key, and the table
            // throws.
            var behavior = GetAttachedBehavior(obj as Image);
            behavior.AssociatedObject = obj as Image;
            if (value)
            {
                behavior.Initialize();
            }
            else
            {
                behavior.CleanUp(null, null);
            }
            // Writing the value raises OnIsEnabledPropertyChanged, which calls back here. That
            // second SetValue stores the same value, so WPF raises no further change and the loop
            // ends.
            obj.SetValue(IsEnabledProperty, value);
        }

        public static void OnIsEnabledPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            SetIsEnabled(dependencyObject, (bool)e.NewValue);
        }

        public static void ClickActionPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            SetClickAction(dependencyObject, (OnClickAction)e.NewValue);
        }

        public static void SetClickAction(DependencyObject obj, OnClickAction value)
        {
            // This only ties the behavior to the image; clicks run an action only after IsEnabled
            // is true.
            var behavior = GetAttachedBehavior(obj as Image);
            behavior.AssociatedObject = obj as Image;
            obj.SetValue(ClickActionProperty, value);
        }

        public static ImageBehavior GetAttachedBehavior(Image input)
        {
            return Instances.GetValue(input, image => new ImageBehavior { AssociatedObject = image });
        }

        protected virtual void Initialize()
        {
            // Removing the handlers first keeps them from being added twice when Initialize runs
            // more than once, since removing an unsubscribed handler does nothing.
            CleanUp(null, null);

            AssociatedObject.Focusable = true;
            AssociatedObject.Loaded += OnLoaded;
            // CleanUp also drops the Loaded and MouseDown handlers, so an image that has been
            // unloaded ignores clicks until Initialize runs again.
            AssociatedObject.Unloaded += CleanUp;
            AssociatedObject.MouseDown += OnMouseDown;

            OnLoaded(null, null);
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs mouseImageEventArgs)
        {
            // The attached values are read at click time, so later ClickAction changes apply
            // without rehooking.
            if (!GetIsEnabled(AssociatedObject))
                return;

            switch (GetClickAction(AssociatedObject))
            {
                case OnClickAction.Minimize:
                    WindowCommands.Minimize.Execute(null, null);
                    break;
                case OnClickAction.Restore:
                    WindowCommands.Restore.Execute(null, null);
                    break;
                case OnClickAction.Maximize:
                    WindowCommands.Maximize.Execute(null, null);
                    break;
                case OnClickAction.Close:
                    WindowCommands.Close.Execute(null, null);
                    break;
                case OnClickAction.Confirm:
                    WindowCommands.Confirm.Execute(null, null);
                    break;
                case OnClickAction.Cancel:
                    WindowCommands.Cancel.Execute(null, null);
                    break;
                case OnClickAction.None:
                    break;
                default:
                    // Any value outside the listed members, such as an integer cast to
                    // OnClickAction, throws here.
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected virtual void CleanUp(object sender, RoutedEventArgs args)
        {
            // AssociatedObject must already be set, which both setters do before calling in.
            AssociatedObject.Loaded -= OnLoaded;
            AssociatedObject.Unloaded -= CleanUp;
            AssociatedObject.MouseDown -= OnMouseDown;
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
        }
    }
}
