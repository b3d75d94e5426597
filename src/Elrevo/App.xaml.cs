using System.Windows;

namespace Elrevo
{
    /// <summary>
    /// Program.Main builds it after IconsApp.Ctor; its start and exit are IconsApp's.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            IconsApp.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            IconsApp.OnExit(e);
        }
    }
}
