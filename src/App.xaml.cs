using System.Windows;
using NGApplicationManager;

namespace NGMasterPresenation
{
    /// <summary>
    /// The start: loads the manager (settings and user data), creates the main window with its
    /// saved position, size and state, shows it, then hands each command-line file on.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ApplicationManager manager = ApplicationManager.GetManager();
            MainWindow window = new MainWindow();
            double top, left, height, width;
            short state;
            if (manager.GetWindowInfo(out top, out left, out height, out width, out state))
            {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Top = top;
                window.Left = left;
                window.Height = height;
                window.Width = width;
                if (state == 2)
                {
                    window.WindowStateEx = WindowState.Maximized;
                }
            }
            else
            {
                window.Width = 1024;
                window.Height = 720;
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            manager.MainWindowObject = window;
            MainWindow = window;
            window.Show();
            foreach (string file in e.Args)
            {
                NGEvents.GetManager().FileClicked(file);
            }
        }
    }
}
