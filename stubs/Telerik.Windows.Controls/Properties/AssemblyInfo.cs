// Stand-in for Telerik UI for WPF: the XAML namespace of the Telerik controls, mapped to the stand-in namespaces that the XAML reaches.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.GridView")]
