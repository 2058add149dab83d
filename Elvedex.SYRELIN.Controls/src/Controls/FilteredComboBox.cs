/*
 * Narrows a combo box's items to those whose string form contains text typed into a templated text
 * box. After the template is applied, each edit in that box is copied into FilterText, and each
 * change of FilterText installs a filter on Items.
 */
namespace Elvedex.SYRELIN.Controls.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    [TemplatePart(Name = ElementFilter, Type = typeof(TextBox))]
    public class FilteredComboBox : ComboBox
    {
        public static readonly DependencyProperty FilterTextProperty;
        private const string ElementFilter = "Filter";

        static FilteredComboBox()
        {
            // The empty default hides nothing until text arrives, and the two-way default lets a
            // bound source both receive and set the filter.
            FilterTextProperty = DependencyProperty.Register(
                "FilterText", 
                typeof(string), 
                typeof(FilteredComboBox),
                new FrameworkPropertyMetadata(string.Empty,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnFilterTextChange));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(FilteredComboBox),
                new FrameworkPropertyMetadata(typeof(FilteredComboBox)));
        }

        public string FilterText
        {
            get { return (string)GetValue(FilterTextProperty); }
            set { SetValue(FilterTextProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template must supply a TextBox named by ElementFilter, or no typing reaches
            // FilterText.
            var text = GetTemplateChild(ElementFilter) as TextBox;
            text.TextChanged += TextBoxOnTextChanged;
        }
        
        private void TextBoxOnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            FilterText = (sender as TextBox).Text;
        }

        private static void OnFilterTextChange(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var combo = (FilteredComboBox)source;

            // Matching is case-sensitive: with "ap", "grape" stays and "Apple" is hidden; empty
            // text shows every item.
            combo.Items.Filter = o => string.IsNullOrEmpty(combo.FilterText) || o.ToString().Contains(combo.FilterText);
        }
    }
}
