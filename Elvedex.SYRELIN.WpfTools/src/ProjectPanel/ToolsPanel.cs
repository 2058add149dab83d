/*
 * Wrap panel that adds an implicit Button style based on the tool bar button style, with each
 * button's tool tip bound to its Command.Text and shown even when the button is disabled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Elvedex.SYRELIN.WpfTools.ProjectPanel
{
    public class ToolsPanel : WrapPanel
    {
        public ToolsPanel()
        {
            Type buttonType = typeof(Button);

            Style style = new Style(buttonType, (Style)FindResource(ToolBar.ButtonStyleKey));
            style.Setters.Add(new Setter(ToolTipProperty, new Binding { RelativeSource = new RelativeSource(RelativeSourceMode.Self), Path = new PropertyPath("Command.Text") }));
            style.Setters.Add(new Setter(ToolTipService.ShowOnDisabledProperty, true));

            this.Resources.Add(buttonType, style);
        }
    }
}
