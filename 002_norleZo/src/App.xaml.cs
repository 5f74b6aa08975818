using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

using GeneralItems.Classes;

using norleZo.AllCommands;
using norleZo.ApplicationWide;
using norleZo.Singleton;

using SharedOnlineAndViewer.SingleInstance;
using SharedOnlineAndViewer.SplashScreen;
using SharedOnlineAndViewer.ViewControllers;

using Target.SplashScreenAndStyle;

using Themes.Managers;

namespace norleZo
{
    /// <summary>
    /// The viewer's start: the data folder and error log, the shared instances, the main view
    /// model with its saved state (which starts the display threads), and the main window. A file
    /// path given as the first argument (Online passes its demo file so) is opened. The splash
    /// shows the progress messages meanwhile and closes once the main window shows.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                Splasher.Splash = new SplashScreenWindow();
                Splasher.ShowSplash();

                MessageListener.Instance.ReceiveMessage("Loading Resources . . .  . . .  . . .");

                AppStrings.FileLocations = Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), "norleZo");

                // A folder that cannot be made leaves the error log unopened; the start goes on.
                if (!Directory.Exists(AppStrings.FileLocations))
                {
                    try
                    {
                        Directory.CreateDirectory(AppStrings.FileLocations);
                    }
                    catch (Exception) { ; }
                }

                ErrorFileStream.OpenStream("Error Log", AppStrings.FileLocations, ".txt");

                DispatcherUnhandledException += App_DispatcherUnhandledException;

                EquationSolver.EquationSolver.Initialize();

                SharedFlags.MakeNewInstance();

                ThemeManager.MakeNewInstance();

                MainContentVC.MakeNewInstance();

                // Taken on the UI thread; the view model's parts read it while they are built.
                AppResources.MyDispatcher = Dispatcher.CurrentDispatcher;

                AppConstants.Initialize();

                AppResources.MyMainViewModel = new MainViewModelMulti(AppResources.MyDispatcher);

                if (!AppResources.MyMainViewModel.isStartedCorrectly)
                    Environment.Exit(1);

                MessageListener.Instance.ReceiveMessage("Restoring Previous States . . .  . . .  . . .");

                AppResources.MyMainViewModel.DeSerialize();

                // Made after the view model, which it keeps.
                VisualSaverAndPrinter.MakeNewInstance();

                AppResources.MyMainWindow = new BasicWindow();

                MainWindow = AppResources.MyMainWindow;

                AppResources.MyMainWindow.Show();

                if (e.Args.Length > 0)
                    Commands.ConnectCmd.Execute(e.Args[0]);
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }

            // Last, so that after a failed start the splash, the only window, closing ends the
            // program.
            Splasher.CloseSplash();
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ErrorFileStream.Write(e.Exception);

            MessageBox.Show(e.Exception.Message);
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            ErrorFileStream.CloseStream();
        }
    }
}
