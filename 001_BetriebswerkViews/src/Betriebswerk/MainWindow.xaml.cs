/*
 * Main application window that builds the dynamic fleet menu and opens the other windows and
 * dialogs from menu handlers. It registers itself in a static field when constructed. After
 * loading it reads the database version for the title and then builds the fleet menu, which
 * includes one entry per group record. Closing this window shuts down the whole application. The
 * remaining handlers each open one view, mostly by calling that view's static Show, ShowDialog or
 * GetInstance helper with this window as owner.
 */
using Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Betriebswerk.Views;
using Betriebswerk.Views.Einstellungen;
using Betriebswerk.Views.Instandhaltung;
using Betriebswerk.Views.Lager;
using Betriebswerk.Views.Loks.Data;
using Betriebswerk.Views.Loks.Tools;
using Shared.Settings;


namespace Betriebswerk
{
    public partial class MainWindow : BaseWindow
    {
        /// <summary>
        /// Set in the constructor, so it stays null until the first MainWindow has been created.
        /// </summary>
        public static MainWindow Instance;


        public MainWindow()
            : base(null)
        {
            this.InitializeComponent();
            Instance = this;
            // Init is async, so it runs once the window has loaded and not inside the constructor;
            // the title and fleet menu are filled after the window first appears.
            Loaded += async (a , b) => { await Init(); };
            Closing += OnClosing;

            if (SettingsStore.GetBoolValue(BetriebswerkModule.GetInstance().Settings_Dev))
            {
                this.ContentRendered += async (sender, e) =>
                {
                    if (Shared.Settings.IniParser.GetString("APIKey","","")!="")
                        {
                        throw new Exception("Dev");
                    }
                };
            }
        }


        /// <summary>
        /// Calls Shutdown rather than only letting the window close, so any other windows still
        /// open end with it.
        /// </summary>
        private void OnClosing(object? sender , CancelEventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// The title shows the version returned by the database, and the menu is built only after
        /// that await has finished.
        /// </summary>
        private async Task Init()
        {
            Version version = await Shared.Database.Database.GetVersion();
            Title = $"Betriebswerk v{version}";

            await InitMenu();
        }


        /// <summary>
        /// The tag is stored on the item so a shared handler can read it back from the sender. The
        /// callback runs only when the sender is a MenuItem.
        /// </summary>
        private void AddItem(MenuItem menu , string label , string tag , Action<object , RoutedEventArgs> callback)
        {
            MenuItem item = new MenuItem()
            {
                Header = label,
                Tag = tag
            };
            item.Click += (sender , args) =>
            {
                if (sender is MenuItem)
                {
                    callback(sender , args);
                }
            };
            menu.Items.Add(item);
        }


        /// <summary>
        /// Clears the fleet menu first, so calling this again rebuilds it without duplicate
        /// entries. Because it is public, other code can refresh the group list after groups have
        /// changed.
        /// </summary>
        public async Task InitMenu()
        {
            FlotteMi.Items.Clear();
            // Fixed entries pass null as the tag because their callbacks never read it.
            AddItem(FlotteMi , "Einlagern" , null! , (object sender , RoutedEventArgs args) =>
            {
                Einlagern.ShowDialog(this);
            });
            AddItem(FlotteMi , "Einrichten" , null! , (sender , args) =>
            {
                Einrichten.ShowDialog(this , null);
            });
            AddItem(FlotteMi , "Zugbildung" , null! , (sender , args) =>
            {
                Shared.TrainControl.TrainComposition.GetInstance(this).Show();
            });
            AddItem(FlotteMi , "Decoder Updaten" , null! , (sender , args) =>
            {
                DecoderUpdaten.GetInstance(this).Show();
            });

            FlotteMi.Items.Add(new Separator());

            AddItem(FlotteMi , "Neues Fahrzeug" , null! , (sender , args) =>
            {
                NeueLok.ShowDialog(this);
            });

            FlotteMi.Items.Add(new Separator());

            AddItem(FlotteMi , "- Alle Fahrzeuge -" , null! , (sender , args) =>
            {
                Loks.Show(this);
            });

            // Loads every Gruppe record ordered ascending on the Start field; each record becomes
            // one menu entry below the "all vehicles" entry.
            Dictionary<string, Shared.Database.Record> gruppen = await Shared.Database.Database.LoadRecords("Gruppe" , null , "Start" , Shared.Database.Database.ASC , "Numeric");
            foreach (Shared.Database.Record gruppe in gruppen.Values)
            {
                // The label joins Start and Name with a space, so Start "100" and Name "Dampf"
                // give "100 Dampf". A missing field becomes an empty string. The record Id goes
                // into the tag.
                AddItem(FlotteMi , $"{gruppe.GetTextValue("Start" , "")} {gruppe.GetTextValue("Name" , "")}" , gruppe.Id , (sender , args) =>
                {
                    if (sender is MenuItem item)
                    {
                        // Reads the group Id back from the clicked item's tag, so one lambda works
                        // for every group entry.
                        Loks.Show(this , (string)item.Tag);
                    }
                });
            }

            FlotteMi.Items.Add(new Separator());

            AddItem(FlotteMi , "Verbände" , null! , (sender , args) =>
            {
                Verbaende.GetInstance(this).Show();
            });
        }


        private void Beenden_Click(object sender , RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void Ueber_Click(object sender , RoutedEventArgs e)
        {
            Views.Ueber.Show(this);
        }



        private void DatenbankManager_Click(object sender , RoutedEventArgs e)
        {
            // Looks for the tool in the application's base directory, not in the current working
            // directory.
            string exePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory , "DBAdmin.exe");

            // If the file is missing, a warning shows the path that was searched and nothing is
            // started.
            if (!System.IO.File.Exists(exePath))
            {
                MessageBox.Show(
                    "DBAdmin.exe wurde nicht gefunden:\n" + exePath ,
                    "Datenbank-Manager" ,
                    MessageBoxButton.OK ,
                    MessageBoxImage.Warning);
                return;
            }

            // UseShellExecute starts the executable through the shell, as a separate process.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = exePath,
                UseShellExecute = true
            });
        }



        #region Instandhaltung

        private void instandhaltung_Click(object sender , RoutedEventArgs e)
        {
            Views.Instandhaltung.Main.Show(this);
        }

        #endregion
        #region Lager

        private void Einlagern_Click(object sender , RoutedEventArgs e)
        {
            Einlagern.ShowDialog(this);
        }

        private void Umlagern_Click(object sender , RoutedEventArgs e)
        {
            Umlagern.ShowDialog(this);
        }

        private void Auslagern_Click(object sender , RoutedEventArgs e)
        {
            Auslagern.ShowDialog(this);
        }

        private void Boxen_Click(object sender , RoutedEventArgs e)
        {
            Boxen.GetInstance(this).Show();
        }

        private void Einlagerungen_Click(object sender , RoutedEventArgs e)
        {
            Einlagerungen.Show(this);
        }

        private void Regale_Click(object sender , RoutedEventArgs e)
        {
            Regale.Show(this);
        }

        private void EANNummernAbgleichen_Click(object sender , RoutedEventArgs e)
        {
            EANUnbekannt.Show(this);
        }

        private void EigeneEAN_Click(object sender , RoutedEventArgs e)
        {
            EigeneEAN.Show(this);
        }

        private void BlankoetikettDrucken_Click(object sender , RoutedEventArgs e)
        {
            BlankoEtikettDrucken.ShowDialog(this , "Lok");
        }

        private void MaterialBestellen_Click(object sender , RoutedEventArgs e)
        {
            Bestellen.Show(this);
        }

        #endregion
        #region Einstellungen

        private void Allgemein_Click(object sender , RoutedEventArgs e)
        {
            Views.Einstellungen.Main.GetInstance(this , null).Show();
        }

        private void Zentralen_Click(object sender , RoutedEventArgs e)
        {
            Shared.Views.Zentralen.Main.GetInstance(this).Show();
        }

        private void Inhaltstypen_Click(object sender , RoutedEventArgs e)
        {
            Inhaltstypen.GetInstance(this).Show();
        }

        private void HerstellerModell_Click(object sender , RoutedEventArgs e)
        {
            HerstellerModell.Show(this);
        }

        private void Fahrzeughalter_Click(object sender , RoutedEventArgs e)
        {
            Fahrzeughalter.Show(this);
        }

        private void Baureihe_Click(object sender , RoutedEventArgs e)
        {
            Baureihe.Show(this);
        }

        private void Funktionen_Click(object sender , RoutedEventArgs e)
        {
            Funktionen.Show(this);
        }

        private void Gruppen_Click(object sender , RoutedEventArgs e)
        {
            Gruppen.GetInstance(this).Show();
        }

        private void Arbeitsschritte_Click(object sender , RoutedEventArgs e)
        {
            Arbeitsschritte.Show(this);
        }

        private void Workflows_Click(object sender , RoutedEventArgs e)
        {
            Views.Workflows.Main.GetInstance(this).Show();
        }


        #endregion
    }
}
