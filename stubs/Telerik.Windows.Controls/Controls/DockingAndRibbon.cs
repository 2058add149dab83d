// Stand-in for Telerik UI for WPF: docking panes and ribbon of Telerik.Windows.Controls as 015's pages hold them.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Only the four docked sides are defined here; Telerik's DockState also has the floating
    /// states FloatingDockable and FloatingOnly.
    /// </summary>
    public enum DockState
    {
        DockedLeft,
        DockedTop,
        DockedRight,
        DockedBottom
    }

    /// <summary>
    /// Holds the document area (DocumentHost) and the split containers docked around it.
    /// </summary>
    public class RadDocking : ItemsControl
    {
        /// <summary>
        /// A plain template: the docked containers (the items) on the right, the DocumentHost filling the rest.
        /// </summary>
        public RadDocking()
        {
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(DockPanel));
            FrameworkElementFactory items = new FrameworkElementFactory(typeof(ItemsPresenter));
            // Every split container goes on the right whatever its InitialPosition says, unlike
            // Telerik's RadDocking, which docks each container on the side its InitialPosition
            // names.
            items.SetValue(DockPanel.DockProperty, Dock.Right);
            FrameworkElementFactory documentHost = new FrameworkElementFactory(typeof(ContentPresenter));
            documentHost.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(DocumentHostProperty));
            panel.AppendChild(items);
            panel.AppendChild(documentHost);
            Template = new ControlTemplate(typeof(RadDocking)) { VisualTree = panel };
        }

        public static readonly DependencyProperty DocumentHostProperty =
            DependencyProperty.Register("DocumentHost", typeof(object), typeof(RadDocking), new PropertyMetadata(null));

        public object DocumentHost
        {
            get { return GetValue(DocumentHostProperty); }
            set { SetValue(DocumentHostProperty, value); }
        }
    }

    public class RadSplitContainer : ItemsControl
    {
        public static readonly DependencyProperty InitialPositionProperty =
            DependencyProperty.Register("InitialPosition", typeof(DockState), typeof(RadSplitContainer), new PropertyMetadata(DockState.DockedLeft));

        public DockState InitialPosition
        {
            get { return (DockState)GetValue(InitialPositionProperty); }
            set { SetValue(InitialPositionProperty, value); }
        }
    }

    public class RadPaneGroup : ItemsControl
    {
    }

    public class RadPane : HeaderedContentControl
    {
        public static readonly DependencyProperty CanUserCloseProperty =
            DependencyProperty.Register("CanUserClose", typeof(bool), typeof(RadPane), new PropertyMetadata(true));

        public bool CanUserClose
        {
            get { return (bool)GetValue(CanUserCloseProperty); }
            set { SetValue(CanUserCloseProperty, value); }
        }
    }

    public class RadRibbonView : ItemsControl
    {
        public static readonly DependencyProperty ApplicationButtonContentProperty =
            DependencyProperty.Register("ApplicationButtonContent", typeof(object), typeof(RadRibbonView), new PropertyMetadata(null));

        public static readonly DependencyProperty IsMinimizedProperty =
            DependencyProperty.Register("IsMinimized", typeof(bool), typeof(RadRibbonView),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty IsMinimizedPopupOpenProperty =
            DependencyProperty.Register("IsMinimizedPopupOpen", typeof(bool), typeof(RadRibbonView),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public object ApplicationButtonContent
        {
            get { return GetValue(ApplicationButtonContentProperty); }
            set { SetValue(ApplicationButtonContentProperty, value); }
        }

        /// <summary>
        /// In this stub the flag is only stored; Telerik's ribbon collapses to its tab headers when
        /// minimized.
        /// </summary>
        public bool IsMinimized
        {
            get { return (bool)GetValue(IsMinimizedProperty); }
            set { SetValue(IsMinimizedProperty, value); }
        }

        public bool IsMinimizedPopupOpen
        {
            get { return (bool)GetValue(IsMinimizedPopupOpenProperty); }
            set { SetValue(IsMinimizedPopupOpenProperty, value); }
        }
    }

    public class RadRibbonTab : HeaderedItemsControl
    {
    }

    public class RadRibbonGroup : HeaderedItemsControl
    {
    }

    public class RadRibbonToggleButton : ToggleButton
    {
    }
}
