/*
 * Prints one free-text label. The text field's content goes to PrintService as the Label value
 * together with the BlankoEtikett label name and its .lbx file.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Shared;
using Shared.Views;
using Shared.Views;

namespace Betriebswerk.Views.Lager
{
    public partial class BlankoEtikettDrucken : FormWindow
    {
        public static void ShowDialog(Window owner, string typ)
        {
            new BlankoEtikettDrucken(owner, typ).ShowDialog();
        }

        private BlankoEtikettDrucken(Window owner, string typ) : base(owner)
        {
            InitializeComponent();

            Loaded += OnLoadedLocal;
        }

        private void OnLoadedLocal(object sender, EventArgs e)
        {
            // The text field gets focus on load and again after a reset, so typing can begin at
            // once.
            Text.Focus();
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            Text.Text = string.Empty;
            Text.Focus();
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            Dictionary<string, string> data = [];
            data["Label"] = Text.Text;

            // The dictionary key Label carries the typed text, passed exactly as entered.
            PrintService.Print("BlankoEtikett", "BlankoEtikett.lbx", data);
        }
    }
}
