/*
 * Modal startup window that runs each startup component in sequence, awaiting one before starting
 * the next. It writes progress lines both to the console and to its log text box, and each
 * component receives the window itself as its logger. When all have finished, setting DialogResult
 * closes the dialog and returns control to the caller of ShowDialog.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Shared.Views.ApplicationLoader
{
    /// <summary>
    /// Interaktionslogik für ApplicationLoader.xaml
    /// </summary>
    public partial class ApplicationLoader : Window, IApplicationLogger
    {
        private readonly IEnumerable<IOnStartupInitializationComponent> _components;

        private ApplicationLoader(IEnumerable<IOnStartupInitializationComponent> components)
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this._components = components;
            Loaded += OnLoaded;
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            foreach (IOnStartupInitializationComponent i in _components)
            {
                this.LogMessage("Initialize " + i.GetType().Name);
                await i.Initialize(this);
            }
            this.LogMessage("Initialized all Components");
            this.DialogResult = true;
        }

        public static void ShowDialog(IEnumerable<IOnStartupInitializationComponent> components)
        {
            new ApplicationLoader(components).ShowDialog();
        }

        public void LogMessage(string message)
        {
            Console.WriteLine(message);
            Log.Text = Log.Text + message + "\n";
            Log.ScrollToEnd();
        }
    }
}
