using System.Windows;

namespace EmulatorCisnieniaPaliwa
{
    /// <summary>
    /// Logika współdziałania dla klasy App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
