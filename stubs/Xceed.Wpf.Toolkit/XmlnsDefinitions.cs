// Stand-in for the Xceed.Wpf.Toolkit library: the XAML namespace that the program's XAML uses
// for it.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
