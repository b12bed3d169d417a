namespace mn2
{
    /// <summary>
    /// Логика взаимодействия для TDBFileWindow.xaml
    /// </summary>
    public partial class TDBFileWindow : System.Windows.Window
    {
    }
}
