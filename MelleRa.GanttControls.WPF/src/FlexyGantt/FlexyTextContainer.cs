/*
 * Builds tree-style cells: a horizontal StackPanel containing an indent spacer, an expander toggle
 * and, in the derived classes, a text element. The Level and IsParentType dependency properties
 * are bound from the data item, and any change to either one recomputes the spacer width. The
 * expander cue is bound two-way to the item's TreeViewItem.IsExpanded, and it is shown only when
 * the item is expandable. ExpandableTextBlock and ExpandableTextBox append a TextBlock or a
 * TextBox whose text and style are bound back to the container's own properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.ValueConverters;

namespace MelleRa.Windows.Controls.FlexyGantt {
  public abstract class ExpandableTextContainer : StackPanel {

    #region IsParentType
    /// <summary>
    /// The private setter plus the binding set in the constructor make the data item the only
    /// source of this value. The change callback is what matters here.
    /// </summary>
    public static readonly DependencyProperty IsParentTypeProperty =
      DependencyProperty.Register("IsParentType", typeof(bool), typeof(ExpandableTextContainer), new PropertyMetadata(false, WidthSourceChanged));

    public bool IsParentType {
      get { return (bool)GetValue(IsParentTypeProperty); }
      private set { SetValue(IsParentTypeProperty, value); }
    }
    #endregion

    #region Level

    /// <summary>
    /// The default of -1 differs from every real level, so binding to a level-0 item still raises
    /// the width callback.
    /// </summary>
    public static readonly DependencyProperty LevelProperty =
      DependencyProperty.Register("Level", typeof(int), typeof(ExpandableTextContainer), new PropertyMetadata(-1, WidthSourceChanged));

    public int Level {
      get { return (int)GetValue(LevelProperty); }
      private set { SetValue(LevelProperty, value); }
    }
    #endregion

    private static void WidthSourceChanged(DependencyObject source, DependencyPropertyChangedEventArgs args) {
      (source as ExpandableTextContainer).ApplyWidth();
    }

    /// <summary>
    /// The width is taken from the FlexyNodeData itself, not from the dependency properties. A
    /// non-null DataContext must therefore be a FlexyNodeData. Returning when there is no
    /// DataContext also keeps this method away from marginBorder until a data item is attached.
    /// </summary>
    private void ApplyWidth() {
      if (DataContext == null) {
        return;
      }
      FlexyNodeData ndata = DataContext as FlexyNodeData;
      marginBorder.Width = GanttTableBase.LevelToIndentWidth(ndata.Level, ndata.IsParentType);
    }
    public ExpandableTextContainer() {
      Margin = new Thickness(0, 2, 0, 2);
      Orientation = Orientation.Horizontal;
      VerticalAlignment = VerticalAlignment.Stretch;
      Binding b = new Binding("IsParentType");
      this.SetBinding(ExpandableTextContainer.IsParentTypeProperty, b);

      b = new Binding("Level");
      this.SetBinding(ExpandableTextContainer.LevelProperty, b);

      // A transparent border whose width alone produces the indent for the node's level.
      marginBorder = new Border {
        BorderThickness = new Thickness(0),
        Background = new SolidColorBrush(Colors.Transparent)
      };

      this.Children.Add(marginBorder);

      _expanderCue = new ExpanderCue();
      _expanderCue.Margin = new Thickness(0, 0, 0, 0);
      Binding b1 = new Binding("TreeViewItem.IsExpanded");
      // With TwoWay mode and the PropertyChanged trigger, a click on the cue expands or collapses
      // the tree item immediately, not on focus loss.
      b1.Mode = BindingMode.TwoWay;
      b1.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
      _expanderCue.SetBinding(ExpanderCue.IsExpandedProperty, b1);

      b1 = new Binding("IsExpandable");
      b1.Converter = new BoolToVisibilityConverter();
      _expanderCue.SetBinding(ExpanderCue.VisibilityProperty, b1);

      this.Children.Add(_expanderCue);
    }

    protected ExpanderCue ExpanderCue {
      get { return _expanderCue; }
    }

    private Border marginBorder;
    private ExpanderCue _expanderCue;
    #region Text

    public static readonly DependencyProperty TextProperty =
      DependencyProperty.Register("Text", typeof(string), typeof(ExpandableTextContainer),
      new PropertyMetadata(string.Empty));

    public string Text {
      get { return (string)GetValue(TextProperty); }
      set { this.SetValue(TextProperty, value); }
    }

    #endregion
  }

  #region FlexyTextBlock
  public class ExpandableTextBlock : ExpandableTextContainer {
    #region TextBlockStyle

    public static readonly DependencyProperty TextBlockStyleProperty =
        DependencyProperty.Register("TextBlockStyle", typeof(Style), typeof(ExpandableTextBlock), new UIPropertyMetadata(null));

    public Style TextBlockStyle {
      get { return (Style)GetValue(TextBlockStyleProperty); }
      set { this.SetValue(TextBlockStyleProperty, value); }
    }

    #endregion

    /// <summary>
    /// The TextBlock binds to this container (Source = this), so Text and TextBlockStyle set on the
    /// container flow into it.
    /// </summary>
    public ExpandableTextBlock() {
      VerticalAlignment = VerticalAlignment.Center;
      TextBlock tb = new TextBlock {
        Margin = new Thickness(3, 0, 4, 0)
      };

      Binding tbTextBind = new Binding("Text");
      tbTextBind.Source = this;
      tb.SetBinding(TextBlock.TextProperty, tbTextBind);

      Binding tbStyleBind = new Binding("TextBlockStyle");
      tbStyleBind.Source = this;
      tb.SetBinding(StyleProperty, tbStyleBind);

      this.Children.Add(tb);

    }
  }
  #endregion

  #region ExpandableTextBox
  /// <summary>
  /// An editable cell. The expander cue is made read-only in the constructor.
  /// </summary>
  public class ExpandableTextBox : ExpandableTextContainer, IRefreshable {

    #region TextBoxStyle

    public static readonly DependencyProperty TextBoxStyleProperty =
        DependencyProperty.Register("TextBoxStyle", typeof(Style), typeof(ExpandableTextBox), new UIPropertyMetadata(null));

    public Style TextBoxStyle {
      get { return (Style)GetValue(TextBoxStyleProperty); }
      set { this.SetValue(TextBoxStyleProperty, value); }
    }

    #endregion

    #region Children1


    TextBox TextBox {
      get; set;
    }
    #endregion

    #region ctor
    public ExpandableTextBox() {

      TextBox tb = new TextBox() {
        Margin = new Thickness(3, 0, 4, 0)
      };
      // TextBox.Text binds two-way by default and updates on focus loss, so edits reach Text only
      // when the box loses focus or when RefreshValue is called.
      Binding tbTextBind = new Binding("Text");
      tbTextBind.Source = this;
      tb.SetBinding(TextBox.TextProperty, tbTextBind);

      Binding tbStyleBind = new Binding("TextBoxStyle");
      tbStyleBind.Source = this;
      tb.SetBinding(StyleProperty, tbStyleBind);

      this.Children.Add(tb);
      TextBox = tb;
      this.ExpanderCue.IsReadOnly = true;
    }
    #endregion

    #region IRefreshable Members

    /// <summary>
    /// Copies the text box's current content into Text, which pushes an edit that has not yet been
    /// committed through focus loss.
    /// </summary>
    public void RefreshValue() {
      this.Text = this.TextBox.Text;
    }

    #endregion
  }
  #endregion
}
