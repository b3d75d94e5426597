/*
 * STA entry point: calls CheckSingleInstance, runs IconsApp.Ctor's setup, then runs the WPF App
 * and returns its exit code.
 */
namespace Elrevo
{
    internal class Program
    {
        [System.STAThreadAttribute()]
        public static int Main(string[] args)
        {
            Services.SingleInstancePipeService.CheckSingleInstance();
            IconsApp.Ctor();
            var app = new App();
            app.InitializeComponent();
            return app.Run();
        }
    }
}
