using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Elvedex.Common.WpfTools.Controls.DataGridControls.DataGridAdditions
{
  /// <summary>
  /// Popup with a check box per column of AllColumns; ChooseColumns holds the checked property
  /// names, and Choosed tells that the popup was closed with OK.
  /// </summary>
  public class ColumnsSettingPopup : Popup
  {
    private readonly StackPanel _list = new StackPanel { Margin = new Thickness(4) };

    private List<PropertyDescriptor> _allColumns = new List<PropertyDescriptor>();

    public ColumnsSettingPopup()
    {
      StaysOpen = false;
      var ok = new Button { Content = "OK", MinWidth = 60, Margin = new Thickness(4), HorizontalAlignment = HorizontalAlignment.Right };
      ok.Click += (sender, args) =>
      {
        ChooseColumns = _list.Children.OfType<CheckBox>().Where(box => box.IsChecked == true).Select(box => (string)box.Tag).ToList();
        Choosed = true;
        IsOpen = false;
      };
      var panel = new StackPanel();
      panel.Children.Add(new ScrollViewer { Content = _list, MaxHeight = 400, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
      panel.Children.Add(ok);
      Child = new Border { Child = panel, Background = SystemColors.ControlBrush, BorderBrush = SystemColors.ActiveBorderBrush, BorderThickness = new Thickness(1) };
    }

    public List<PropertyDescriptor> AllColumns
    {
      get { return _allColumns; }
      set
      {
        _allColumns = value ?? new List<PropertyDescriptor>();
        Fill();
      }
    }

    public IList<string> ChooseColumns { get; set; } = new List<string>();

    public bool Choosed { get; private set; }

    protected override void OnOpened(System.EventArgs e)
    {
      Choosed = false;
      Fill();
      base.OnOpened(e);
    }

    private void Fill()
    {
      _list.Children.Clear();
      foreach (var property in _allColumns)
      {
        _list.Children.Add(new CheckBox
        {
          Content = property.DisplayName,
          Tag = property.Name,
          IsChecked = ChooseColumns != null && ChooseColumns.Contains(property.Name)
        });
      }
    }
  }
}
