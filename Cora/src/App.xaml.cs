using System.Windows;

namespace Lanlefen
{
    /// <summary>
    /// The program: configures logging from App.config, then opens the main window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            log4net.Config.XmlConfigurator.Configure();
            base.OnStartup(e);
        }
    }
}
