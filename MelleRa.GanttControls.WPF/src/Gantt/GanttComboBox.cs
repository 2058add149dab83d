/*
 * A ComboBox that, after its template is applied, sets the margin of the template's
 * PART_EditableTextBox to zero; a template without that part is left as it is.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelleRa.Windows.Controls.Gantt
{
    public class GanttComboBox:ComboBox
    {
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var textBox = GetTemplateChild("PART_EditableTextBox") as TextBox;
            if (textBox != null)
            {
                textBox.Margin = new Thickness(0);
            }
        }
    }
}
