using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using System.IO;
using System.Printing;
using System.Windows.Markup;
using System.IO.Packaging;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Documents.Serialization;
using Directory = System.IO.Directory;

namespace mn2
{
}
