using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Elvedex.SYRELIN.Controls.Controls
{
    /// <summary>
    /// ComboBox whose drop-down shows the items in a grid named Part_GridView; the grid's column
    /// filters are saved and restored through GridViewSettings.
    /// </summary>
    [TemplatePart(Name = ElementGridView, Type = typeof(GridViewDataControl))]
    public class ExtendedComboBox : ComboBox
    {
        private const string ElementGridView = "Part_GridView";

        private GridViewDataControl _gridView;

        static ExtendedComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ExtendedComboBox),
                new FrameworkPropertyMetadata(typeof(ExtendedComboBox)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _gridView = GetTemplateChild(ElementGridView) as GridViewDataControl;
        }

        /// <summary>
        /// Settings are null when none were saved yet; then the grid keeps its filters.
        /// </summary>
        public void ApplySettings(GridViewSettings settings)
        {
            if (settings == null || _gridView == null)
            {
                return;
            }

            settings.Load(_gridView);
        }

        public GridViewSettings Settings()
        {
            var settings = new GridViewSettings();
            if (_gridView != null)
            {
                settings.Save(_gridView);
            }
            return settings;
        }

        /// <summary>
        /// Puts the text the combo shows for the selected item on the clipboard.
        /// </summary>
        public void CopySelectedResource()
        {
            if (SelectedItem == null)
            {
                return;
            }

            Clipboard.SetText(Text);
        }

        /// <summary>
        /// Selects the item whose text equals the clipboard text; setting Text makes the ComboBox
        /// look the item up by the same text that CopySelectedResource copies.
        /// </summary>
        public void PasteSelectedResource()
        {
            if (!Clipboard.ContainsText())
            {
                return;
            }

            Text = Clipboard.GetText();
        }
    }
}
