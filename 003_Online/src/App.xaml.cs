/*
 * Runs application startup in stages. Startup shows a splash window, and when it first renders, a
 * one-shot 10 ms timer runs the heavy setup on the UI thread: cursors, data folder, error log,
 * event hooks, shared singletons, the main view model and the main window, with progress messages
 * sent to MessageListener. When the splash closes, its Closed handler shows the stored main
 * window, or ends the app with code 1 if none was built. The log stream is closed on both
 * application exit and process exit.
 */
namespace Online
{
	using System;
	using System.CodeDom.Compiler;
	using System.IO;
	using System.Reflection;
	using System.Runtime;
	using System.Threading;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media.Animation;
	using System.Windows.Resources;
	using System.Windows.Shapes;
	using System.Windows.Threading;

	using GeneralItems.Classes;

	using global::Resources.Cursors;

	using SharedOnlineAndViewer.SingleInstance;
	using SharedOnlineAndViewer.Views;
	using SharedOnlineAndViewer.SplashScreen;

    using Themes.Managers;
    using SharedOnlineAndViewer.ViewControllers;
    using EquationSolver;

	using Target.SplashScreenAndStyle;
	using Online.ApplicationWide;


	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		#region Event Handlers

		private SplashScreenWindow window;

		/// <summary>
		/// Used as a one-shot deferral. It ticks on the dispatcher of the thread that created the
		/// App, so the setup in timer_Tick runs on the UI thread.
		/// </summary>
		private DispatcherTimer timer=new DispatcherTimer();

		/// <summary>
		/// The splash events are wired before ShowSplash so that the first ContentRendered is not
		/// missed.
		/// </summary>
		private void Application_Startup(object sender, StartupEventArgs e)
		{
			try
			{
				Splasher.Splash=new SplashScreenWindow();

				Splasher.Splash.ContentRendered+=new EventHandler(window_ContentRendered);
				Splasher.Splash.Closed += new EventHandler(window_Closed);
				Splasher.ShowSplash();
			}
			catch(Exception ex)
            {
                // The error log is only opened later in timer_Tick, so a failure here is shown in
                // a dialog instead of being logged, and no further startup follows.
                ErrorShowWindow error=new ErrorShowWindow(ex.ToString());
                error.ShowDialog();
            }
		}

		private void window_Closed(object sender, EventArgs e)
		{
            Application.Current.MainWindow=AppResources.MyMainWindow;

			// A null window means the setup did not reach window creation. The return keeps Show
			// from being called on null.
			if(AppResources.MyMainWindow==null)
			{
				Application.Current.Shutdown(1);
				return;
			}

			AppResources.MyMainWindow.Show();
		}

		/// <summary>
		/// Starting setup from a timer, not from this handler, lets the splash finish painting
		/// first.
		/// </summary>
		void window_ContentRendered(object sender, EventArgs e)
		{
            timer.Tick+=timer_Tick;
			timer.Interval=new TimeSpan(0, 0, 0, 0, 10);
			timer.Start();
		}

		void timer_Tick(object sender, EventArgs e)
		{
			try
			{
				// Stopping first makes the tick run once even though setup takes much longer than
				// the 10 ms interval.
				timer.Stop();

				CustomCursors.CreateCursors();

				MessageListener.Instance.ReceiveMessage("Loading Resources . . .  . . .  . . .");

                string mainDirectoryName="intelliSENS Analysis";

				// Puts the folder at the root of the system drive, e.g. a system directory of
				// C:\Windows\System32 gives C:\Soldalin Technologies\intelliSENS Analysis.
				AppStrings.FileLocations=System.IO.Path.GetPathRoot(Environment.SystemDirectory)+"Soldalin Technologies\\"+ mainDirectoryName;

                if(!Directory.Exists(AppStrings.FileLocations))
                {
                    // A failure to create the folder is ignored, and startup goes on to open the
                    // log in that folder anyway.
                    try
                    {
                        Directory.CreateDirectory(AppStrings.FileLocations);
                    }
                    catch(Exception) { ; }
                }



                // Opened before the handlers below are attached, because every one of them writes
                // to this stream.
                ErrorFileStream.OpenStream("Error Log", AppStrings.FileLocations, ".txt");
                
				this.Exit+=new ExitEventHandler(App_Exit);

                AppDomain.CurrentDomain.ProcessExit+=new EventHandler(CurrentDomain_ProcessExit);

				// From here on, every assembly that loads adds a line to the log.
				AppDomain.CurrentDomain.AssemblyLoad+=new AssemblyLoadEventHandler(CurrentDomain_AssemblyLoad);

				// The four resolve handlers only log and return null, so each failed load still
				// fails as it would without them.
				AppDomain.CurrentDomain.AssemblyResolve+=new ResolveEventHandler(CurrentDomain_AssemblyResolve);

				AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve+=new ResolveEventHandler(CurrentDomain_ReflectionOnlyAssemblyResolve);

				AppDomain.CurrentDomain.ResourceResolve+=new ResolveEventHandler(CurrentDomain_ResourceResolve);

				AppDomain.CurrentDomain.TypeResolve+=new ResolveEventHandler(CurrentDomain_TypeResolve);

				AppDomain.CurrentDomain.UnhandledException+=CurrentDomain_UnhandledException;


                Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;


				MessageListener.Instance.ReceiveMessage("Loading Global Settings . . .  . . .  . . .");

				// These are all created before MainViewModelMulti is constructed below.
				// DictionaryForOperationIdentifiers receives the folder built above and its last
				// segment.
				EquationSolver.Initialize();

                SharedFlags.MakeNewInstance();

                ThemeManager.MakeNewInstance();

                BusyContainer.MakeNewInstance();

                DictionaryForOperationIdentifiers.MakeNewInstance(AppStrings.FileLocations, mainDirectoryName);

                MainContentVC.MakeNewInstance();



				// The tick runs on the UI thread, so this is the UI dispatcher, which is passed to
				// the view model below.
				AppResources.MyDispatcher=Dispatcher.FromThread(Thread.CurrentThread);

				// The filter is raised before UnhandledException, and
				// Application.DispatcherUnhandledException comes from the same dispatcher. So one
				// exception can be logged and shown up to three times.
				AppResources.MyDispatcher.UnhandledException+=MyDispatcher_UnhandledException;

				AppResources.MyDispatcher.UnhandledExceptionFilter+=MyDispatcher_UnhandledExceptionFilter;

				// Captured on the UI thread, so this is the dispatcher's synchronization context.
				AppResources.MyContext=SynchronizationContext.Current;


				AppInfo appInfo=new AppInfo();

				MessageListener.Instance.ReceiveMessage("Defining Themes . . .  . . .  . . .");

                
				AppResources.MyMainViewModel=new MainViewModelMulti(AppResources.MyDispatcher);

                // Environment.Exit ends the process at once: CloseSplash and the Closed handler
                // are never reached, though ProcessExit still closes the log.
                if(AppResources.MyMainViewModel.isStartedCorrectly)
                {

                    MessageListener.Instance.ReceiveMessage("Restoring Previous States . . .  . . .  . . .");

                    // Saved state is restored before the main window is created.
                    AppResources.MyMainViewModel.DeSerialize();



                    MessageListener.Instance.ReceiveMessage("Loading Main Window . . .  . . .  . . .");

                    AppResources.MyMainWindow=new BasicWindow();

                    Application.Current.MainWindow=AppResources.MyMainWindow;

                    MessageListener.Instance.ReceiveMessage("Finalizing . . .  . . .  . . .");
                    
                    ErrorFileStream.Write("Ended without error");
                }
                else
                {
                    Environment.Exit(1);
                }
			}
			catch(Exception ex)
			{
				// Any failure is only logged; the splash still closes below, and its Closed
				// handler then shows whatever main window was stored, or shuts down if none was.
				ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
			}


			// Reached both after success and after a caught failure, so the splash always gets
			// closed once the tick has run.
			Splasher.CloseSplash();
		}

        void MyDispatcher_UnhandledExceptionFilter(object sender, DispatcherUnhandledExceptionFilterEventArgs e)
        {
			ErrorFileStream.Write(e.Exception);

            MessageBox.Show(e.Exception.Message);
        }

        void MyDispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
			ErrorFileStream.Write(e.Exception);

            MessageBox.Show(e.Exception.Message);
        }

        void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ErrorFileStream.Write(e.Exception);

            MessageBox.Show(e.Exception.Message);
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
        }

		/// <summary>
		/// Logs the type name, plus the requesting assembly when it is known. Returning null
		/// reports that the type was not found.
		/// </summary>
		Assembly CurrentDomain_TypeResolve(object sender, ResolveEventArgs args)
		{
			if(args!=null)
			{
				if(args.RequestingAssembly!=null)
				{
					ErrorFileStream.Write("Could not load type : "+args.Name+Environment.NewLine+"Requesting Assembly was : "+args.RequestingAssembly.FullName+Environment.NewLine+"Method : Type Resolve Error");
				}
				else
				{
					ErrorFileStream.Write("Could not load type : "+args.Name+Environment.NewLine+"Method : Type Resolve Error");
				}
			}
			else
			{
				ErrorFileStream.Write("Method : Type Resolve Error");
			}


			return null;
		}

		/// <summary>
		/// Same shape as the type handler, for resources. Null means the resource stays unresolved.
		/// </summary>
		Assembly CurrentDomain_ResourceResolve(object sender, ResolveEventArgs args)
		{
			if(args!=null)
			{
				if(args.RequestingAssembly!=null)
				{
					ErrorFileStream.Write("Could not load resource : "+args.Name+Environment.NewLine+"Requesting Assembly was : "+args.RequestingAssembly.FullName+Environment.NewLine+"Method : Resource Resolve Error");
				}
				else
				{
					ErrorFileStream.Write("Could not load resource : "+args.Name+Environment.NewLine+"Method : Resource Resolve Error");
				}
			}
			else
			{
				ErrorFileStream.Write("Method : Resource Resolve Error");
			}


			return null;
		}

		Assembly CurrentDomain_ReflectionOnlyAssemblyResolve(object sender, ResolveEventArgs args)
		{
			if(args!=null)
			{
				if(args.RequestingAssembly!=null)
				{
					ErrorFileStream.Write("Could not load assembly : "+args.Name+Environment.NewLine+"Requesting Assembly was : "+args.RequestingAssembly.FullName+Environment.NewLine+"Method : Reflection Only Resolve Error");
				}
				else
				{
					ErrorFileStream.Write("Could not load assembly : "+args.Name+Environment.NewLine+"Method : Reflection Only Resolve Error");
				}
			}
			else
			{
				ErrorFileStream.Write("Method : Reflection Only Resolve Error");
			}


			return null;
		}

		/// <summary>
		/// Logs the assembly that could not be found. Null leaves the load failing.
		/// </summary>
		Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			if(args!=null)
			{
				if(args.RequestingAssembly!=null)
				{
					ErrorFileStream.Write("Could not load assembly : "+args.Name+Environment.NewLine+"Requesting Assembly was : "+args.RequestingAssembly.FullName+Environment.NewLine+"Method : Assembly Resolve Error");
				}
				else
				{
					ErrorFileStream.Write("Could not load assembly : "+args.Name+Environment.NewLine+"Method : Assembly Resolve Error");
				}
			}
			else
			{
				ErrorFileStream.Write("Method : Assembly Resolve Error");
			}


			return null;
		}

		/// <summary>
		/// args is used without a null check, unlike the resolve handlers above.
		/// </summary>
		void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
		{
			ErrorFileStream.Write("Loaded assembly Successfully : "+args.LoadedAssembly.FullName+Environment.NewLine+"Was in GAC : "+args.LoadedAssembly.GlobalAssemblyCache.ToString());
		}

		/// <summary>
		/// Covers endings that bypass Application shutdown, such as the Environment.Exit call
		/// above.
		/// </summary>
		void CurrentDomain_ProcessExit(object sender, EventArgs e)
		{
			ErrorFileStream.CloseStream();
		}

		void App_Exit(object sender, ExitEventArgs e)
		{
			ErrorFileStream.CloseStream();
		}
		#endregion

	}
}
