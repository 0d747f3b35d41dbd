/*
 * Fills the window with the program version and the exception's full ToString text, which holds
 * its type, message, inner exceptions and stack trace; AppName sets the name shown, and the OK
 * command closes the window.
 */
using System;
using System.Windows;

namespace DisplayEditor.Diagnostics
{
    /// <summary>
    /// Shows an unhandled exception with the program's name and version.
    /// </summary>
    public partial class ErrorWindow : Window
    {
        public ErrorWindow(Exception exception)
        {
            InitializeComponent();
            version.Text = AssemblyInformation.Version;
            exceptionText.Text = exception.ToString();
        }

        public string AppName
        {
            get { return appName.Text; }
            set { appName.Text = value; }
        }

        void HandleOkCommandExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            this.Close();
        }
    }
}
