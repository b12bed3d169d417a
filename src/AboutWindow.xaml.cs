/*
 * Shows an about box whose text line is the running assembly's title attribute followed by its
 * version. The button closes the window, and clicked hyperlinks open in the shell instead of
 * navigating inside the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Reflection;
using System.Diagnostics;

namespace mn2
{
  /// <summary>
  /// Interaction logic for AboutWindow.xaml
  /// </summary>
  public partial class AboutWindow : Window
  {
    public AboutWindow()
    {
      InitializeComponent();
      Assembly thisAssembly = Assembly.GetExecutingAssembly();
      // Takes the first title attribute found; indexing [0] throws if the assembly declares none.
      AssemblyTitleAttribute titleAttribute = 
        (AssemblyTitleAttribute)
        thisAssembly.GetCustomAttributes(typeof(AssemblyTitleAttribute),false)[0];
      Version thisVersion = thisAssembly.GetName().Version;
      t1.Text = string.Format("{0} {1}", titleAttribute.Title, thisVersion);
    }

    private void button1_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    private void Hyperlink_Click(object sender, RoutedEventArgs e)
    {
      
    }
    private void HandleLinkClick(object sender, RequestNavigateEventArgs e)
    {
      Hyperlink hl = (Hyperlink)sender;
      string navigateUri = hl.NavigateUri.ToString();
      // Hands the link's URI to the shell, which opens it in the default program; marking the
      // event handled stops the window's own navigation.
      Process.Start(new ProcessStartInfo(navigateUri));
      e.Handled = true;
    }
  }
}
