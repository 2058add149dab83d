/*
 * Code-behind for a tooltip panel. Each write-only string property copies its value into a named
 * text element from the XAML, so the panel is filled by setting properties after it is
 * constructed.
 */
using System.Windows.Controls;

namespace Elvedex.SYRELIN.Application.ViewModel.Converters
{
  /// <summary>
  /// Interaction logic for TaskToolTip.xaml
  /// </summary>
  public partial class TaskToolTip : StackPanel
  {
    public TaskToolTip()
    {
      // Must run before any setter, because the setters use the named elements this call creates.
      InitializeComponent();
    }

    public string TaskName
    {
      set { this.name.Text = value; }
    }

    public string Start
    {
      set { this.start.Text = value; }
    }

    public string Effort
    {
      set { this.effort.Text = value; }
    }

    public string Duration
    {
      set { this.duration.Text = value; }
    }

    public string End
    {
      set { this.end.Text = value; }
    }

    public string Progress
    {
      set { this.progress.Text = value; }
    }
  }
}
