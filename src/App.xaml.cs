/*
 * Sets up the WPF application: copies the current culture into the UI culture so the shared
 * ResourceManager picks matching localized strings, and routes dispatcher and app-domain unhandled
 * exceptions to a modal error window owned by the main window, after which the app shuts down.
 * App-domain exceptions raised off the UI thread are posted to the dispatcher before the window is
 * built.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace EthernetIPTool
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        //globalization
        //must set Thread.CurrentThread.CurrentUICulture  to use resx ResourceManager
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
        }

        //add app/domain unhandled exception
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            DispatcherUnhandledException += HandleApplicationException;
            AppDomain.CurrentDomain.UnhandledException += HandleAppDomainException;
        }

        private void HandleApplicationException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {         
            DisplayEditor.Diagnostics.ErrorWindow erWindow = new DisplayEditor.Diagnostics.ErrorWindow(e.Exception) { AppName = "EthernetIPTool" };
            
            try
            {
                // If assigning the owner throws, the finally block still shows the dialog and
                // shuts down.
                erWindow.Owner = Current.MainWindow;
            }
            finally
            {
                erWindow.ShowDialog();
                // Marking the exception handled stops WPF's default crash handling; Shutdown runs
                // once the dialog closes.
                e.Handled = true;
                Current.Shutdown();
            }
        }

        private void HandleAppDomainException(object sender, UnhandledExceptionEventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                Exception exception = e.ExceptionObject as Exception;
                // An exception object that is not an Exception gets no window and no shutdown.
                if (exception != null)
                {
                    DisplayEditor.Diagnostics.ErrorWindow erWindow = new DisplayEditor.Diagnostics.ErrorWindow(exception) { AppName = "EthernetIPTool" };
                    try
                    {
                        erWindow.Owner = Current.MainWindow;
                    }
                    finally
                    {
                        erWindow.ShowDialog();
                        Current.Shutdown();
                    }
                }
            }
            else
            {
                // Off the UI thread, the handler queues itself on the dispatcher with the same
                // arguments and returns without waiting.
                Action<object, UnhandledExceptionEventArgs> action = HandleAppDomainException;
                Dispatcher.BeginInvoke(action, sender, e);
            }
        }
        public static System.Resources.ResourceManager Resx = new System.Resources.ResourceManager("EthernetIPTool.Properties.Resources", typeof(App).Assembly);
    }
}
