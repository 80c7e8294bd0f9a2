/*
 * Modal about dialog that can only be opened through its static Show method, with a close button
 * and hyperlinks that open in the system's default handler.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;


namespace Betriebswerk.Views
{
    public partial class Ueber : Shared.BaseWindow
    {
        private Ueber(Window owner)
            : base(owner)
        {
            this.InitializeComponent();
        }


        /// <summary>
        /// Blocks until the dialog closes.
        /// </summary>
        public static void Show(Window owner)
        {
            new Ueber(owner).ShowDialog();
        }

        private void SchliessenClick(object sender , RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Starts the link's absolute URI through the shell. Marking the event handled keeps the
        /// window from navigating to the link itself.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender , RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = e.Uri.AbsoluteUri,
                UseShellExecute = true
            });
            e.Handled = true;
        }
    }
}
