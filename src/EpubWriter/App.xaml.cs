using System.Windows;

namespace EpubWriter
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The settings the window changed are written back once, when the program ends.
        /// </summary>
        void Application_Exit(object sender, ExitEventArgs e)
        {
            AppSettings.Instance.Save();
        }
    }
}
