/*
 * Starts the WPF application. Main shows splash.jpg without auto-closing it, then constructs App.
 * The App constructor raises the process priority, shuts down if RunOnlyOne reports true, and
 * otherwise opens the main window bound to a new MainViewModel before Run starts the message loop.
 */
using System;
using System.Windows;
using obdaTix.ViewModel;
using System.Diagnostics;
using obdaTix.Model;
using System.Net.Mime;
using obdaTix.View;

namespace obdaTix
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : Application
    {
        static public SplashScreen splashScreen;

        public App() : base()
        {
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal;

            if (RunOnlyOne.ChekRunProgramm("@Stan!"))
            {
                Application.Current.Shutdown(0);
                return;
            }


            MainWindowView view = new MainWindowView { DataContext = new MainViewModel() };

            view.Show();
        }

        /// <summary>
        /// WPF needs the single-threaded apartment on the thread that creates its windows.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            splashScreen = new SplashScreen("splash.jpg");
            splashScreen.Show(false);


            App app = new App();
            app.Run();
        }

    }
}
