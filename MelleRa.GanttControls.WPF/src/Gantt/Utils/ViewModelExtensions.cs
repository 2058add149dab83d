using System;
using System.Text;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

using System.Windows.Threading;
using System.Globalization;

namespace MelleRa.Windows.Controls.Gantt.Utils
{
    /// <summary>
    /// Switches the current thread to the en-US culture until disposed
    /// </summary>
    public class EnglishCultureInjector : IDisposable
    {
        private CultureInfo curCulture;
        private CultureInfo curUICulture;

        /// <summary>
        /// Initializes a new instance of the <see cref="EnglishCultureInjector"/> class.
        /// </summary>
        public EnglishCultureInjector()
        {
            // Saves the thread cultures so Dispose can restore them. This only works if the
            // instance is disposed on the same thread that created it.
            curCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            curUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;

            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
        }

        /// <summary>
        /// Restores the cultures that were current before this instance was created.
        /// </summary>
        public void Dispose()
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = curCulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = curUICulture;
        }
    }

    /// <summary>
    /// Provides generic binding utlities
    /// </summary>
    public class BindingUtils
    {
        /// <summary>
        /// Creates a copy of a given BindingBase derived class
        /// </summary>
        /// <param name="source">The BindingBase source</param>
        /// <param name="copySource">Flag if Source shall be copied : Shall be false if new Source shall be set before use.</param>
        /// <returns>Copy of BindingBase</returns>
        public static BindingBase CreateBindingCopy(BindingBase source, bool copySource)
        {
            // Only Source (when requested), Path, Converter, ConverterParameter, FallbackValue and
            // Mode are copied. Other settings such as StringFormat or UpdateSourceTrigger fall
            // back to their defaults.
            if (source is Binding)
            {
                Binding b = new Binding();
                Binding src = source as Binding;
                if (copySource)
                {
                    b.Source = src.Source;
                }
                b.Path = src.Path;
                b.Converter = src.Converter;
                b.ConverterParameter = src.ConverterParameter;
                b.FallbackValue = src.FallbackValue;
                b.Mode = src.Mode;
                return b;
            }
            else if (source is MultiBinding)
            {
                MultiBinding mb = new MultiBinding();
                MultiBinding src = source as MultiBinding;
                mb.Converter = src.Converter;
                mb.ConverterCulture = src.ConverterCulture;
                mb.ConverterParameter = src.ConverterParameter;
                mb.BindingGroupName = src.BindingGroupName;
                mb.FallbackValue = src.FallbackValue;
                mb.Mode = src.Mode;
                mb.NotifyOnSourceUpdated = src.NotifyOnSourceUpdated;
                mb.NotifyOnTargetUpdated = src.NotifyOnTargetUpdated;
                mb.NotifyOnValidationError = src.NotifyOnValidationError;
                mb.StringFormat = src.StringFormat;
                mb.TargetNullValue = src.TargetNullValue;
                mb.UpdateSourceExceptionFilter = src.UpdateSourceExceptionFilter;
                mb.UpdateSourceTrigger = src.UpdateSourceTrigger;
                mb.ValidatesOnDataErrors = src.ValidatesOnDataErrors;
                mb.ValidatesOnExceptions = src.ValidatesOnExceptions;

                // The cast assumes every child is a Binding. Each child gets only its source,
                // path, converter, parameter and fallback, and its Mode is not copied.
                foreach (Binding b in src.Bindings)
                {
                    Binding newb = new Binding();
                    if (copySource)
                    {
                        newb.Source = b.Source;
                    }
                    newb.Path = b.Path;
                    newb.Converter = b.Converter;
                    newb.ConverterParameter = b.ConverterParameter;
                    newb.FallbackValue = b.FallbackValue;
                    mb.Bindings.Add(newb);
                }

                return mb;
            }
            else
            {
                // Any other BindingBase type produces null, and callers treat that as unbound.
                return null;
            }
        }
    }

    /// <summary>
    /// Provides reflection and binding helpers for model properties
    /// </summary>
    public static class ModelExtensions
    {
        public static void SetupBinding(object source, string path, FrameworkElement dest, DependencyProperty prop, IValueConverter conv)
        {
            Binding b = new Binding(path);
            b.Source = source;
            b.Converter = conv;
            dest.SetBinding(prop, b);
        }

        public static T GetValue<T>(this object source, string path, IValueConverter converter)
        {
            // Throws NullReferenceException if no public instance property has this name.
            object value = source.GetType().GetProperty(path, BindingFlags.Instance | BindingFlags.Public).GetValue(source, null);
            if (converter != null)
            {
                return (T)converter.Convert(value, typeof(T), null, null);
            }
            return (T)value;
        }

        public static void SetValue<T>(object source, string path, T value, IValueConverter converter)
        {
            PropertyInfo property = source.GetType().GetProperty(path, BindingFlags.Instance | BindingFlags.Public);
            object newValue = value;
            if (converter != null)
            {
                // The converter is asked for a string target type whatever T is.
                newValue = converter.ConvertBack(value, typeof(string), null, null);
            }
            property.SetValue(source, newValue, null);
        }
    }

    /// <summary>
    /// Provides a Binding capability for any property of variable type of a given object
    /// </summary>
    /// <typeparam name="T">The type of Value boud</typeparam>
    /// <remarks>This is  a FrameworkElement derived class with DepedencyProperty Value </remarks>
    public class ValueBinder<T> : FrameworkElement, IDisposable
    {
        private bool _isdisposed = false;

        /// <summary>
        /// Dependency Property of this binder where the path given in constructor is bound
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(T), typeof(ValueBinder<T>), new PropertyMetadata(defValue, BoundValueChangedCallback));
        private static T defValue;

        /// <summary>
        /// Called when the bound value has changed
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// The mode passed here replaces the one on the copied binding, and the caller's binding is
        /// not changed.
        /// </summary>
        public ValueBinder(object bindTo, BindingBase binding, BindingMode mode)
        {
            SetupBinding(bindTo, binding);
            if (this.Binding != null)
            {
                // Override the mode of the binding
                if (this.Binding is Binding)
                {
                    (this.Binding as Binding).Mode = mode;
                }
                else if (this.Binding is MultiBinding)
                {
                    (this.Binding as MultiBinding).Mode = mode;
                }

                this.SetBinding(ValueProperty, this.Binding);
            }
        }
        public ValueBinder(object bindTo, BindingBase binding)
        {
            SetupBinding(bindTo, binding);
            if (this.Binding != null)
            {
                this.SetBinding(ValueProperty, this.Binding);
            }
        }

        private void SetupBinding(object bindTo, BindingBase binding)
        {
            // The copy carries no Source, so it resolves against this DataContext instead.
            this.DataContext = bindTo;

            this.OriginalBinding = binding;
            if (binding != null)
            {
                // Copy,  -- Without Source !
                var b = BindingUtils.CreateBindingCopy(binding, false);
                // Add additioanly ComparerParameter if vm is given as in XAML we don't have access to set ConverterParameter
                if (b is Binding)
                {
                    // A converter that has no parameter receives the bound object as its
                    // parameter, because XAML cannot supply it here. A parameter that is already
                    // set is kept.
                    if ((b as Binding).Converter != null && (b as Binding).ConverterParameter == null)
                    {
                        (b as Binding).ConverterParameter = bindTo;
                    }
                }
                else if (b is MultiBinding)
                {
                    foreach (var binding1 in (b as MultiBinding).Bindings)
                    {
                        if (binding1 is Binding && (binding1 as Binding).Converter != null && (binding1 as Binding).ConverterParameter == null)
                        {
                            (binding1 as Binding).ConverterParameter = bindTo;
                        }
                    }
                }
                // Binding stays null when null is passed, so IsBound is false and no binding is
                // set.
                this.Binding = b;
            }
        }

        public BindingBase OriginalBinding { get; set; }
        public bool IsBound { get { return this.Binding != null; } }
        public BindingBase Binding
        {
            get;
            private set;
        }

        #region IDisposable Members
        public void Dispose()
        {
            this._isdisposed = true;
            // Dispose clears the value first, then removes the bindings. The disposed flag, set
            // before either step, stops ValueChanged from firing as the value changes while
            // clearing.
            this.ClearValue(ValueBinder<T>.ValueProperty);
            BindingOperations.ClearAllBindings(this);
        }
        #endregion

        /// <summary>
        /// Gets or sets the current bound value.
        /// </summary>
        public T Value
        {
            get { return (T)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void BoundValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ValueBinder<T>)d).OnValueChanged();
        }

        internal void OnValueChanged()
        {
            if (this._isdisposed)
            {
                return;
            }

            if (ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
        }
    }

}
