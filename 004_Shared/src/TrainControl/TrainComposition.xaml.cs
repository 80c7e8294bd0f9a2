/*
 * Window that shows every train held by TrainManager as a row of TrainControl elements. It lets
 * the user build, extend and join trains and set the speed of the first train. GetInstance closes
 * any previous window before creating another, so only one is open at a time. The window redraws
 * on TrainManager's ZuegeChanged event, subscribing in the constructor and unsubscribing when
 * closed. On load it fetches the "EinmessenZentrale" controller and, on the first load in the
 * process, registers three sample trains.
 */
using Shared.TrainControl;
using Shared.Zentralen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Text.Json;

namespace Shared.TrainControl
{
    /// <summary>
    /// Interaktionslogik für TrainComposition.xaml
    /// </summary>
    public partial class TrainComposition : FormWindow
    {
        IZentrale _zentrale;
        /// <summary>
        /// Last window handed out by GetInstance; used only to close it when a new one is
        /// requested.
        /// </summary>
        static TrainComposition? _instance = null;
        /// <summary>
        /// Static, so it stays set across windows for the life of the process.
        /// </summary>
        static bool _zuegeAngelegt = false;
        /// <summary>
        /// Highest train number this window has given out; starts at 0 for every new window.
        /// </summary>
        int _no = 0;
        private TrainComposition(Window owner) : base(owner)
        {
            InitializeComponent();
            Loaded += OnLoadedLocal;
            Closed += OnClosed;
            TrainManager.GetInstance().ZuegeChanged += OnZuegeChanged;
        }

        private static void Check()
        {
            if (_instance != null)
            {
                _instance.Close();
            }
        }

        public static TrainComposition GetInstance(Window owner)
        {
            Check();
            _instance = new TrainComposition(owner);
            return _instance;
        }

        protected async void OnLoadedLocal(object sender, EventArgs e)
        {
            AktualisiereDarstellung();
            // Fetched on every load, before the flag check, so each window has a controller for
            // the trains it creates.
            _zentrale = await ZentralenManager.GetZentrale("EinmessenZentrale");
            // The sample trains are registered once; TrainManager keeps them for the next window.
            if (_zuegeAngelegt)
            {
                return;
            }
            _zuegeAngelegt = true;
            Train train = new Train(_zentrale, 1);
            train.AddUnitAtEnd(new TrainUnit(3, true));
            train.AddUnitAtEnd(new TrainUnit(4));
            TrainManager.GetInstance().AddZug(train);
            Train train2 = new Train(_zentrale, 2);
            train2.AddUnitAtEnd(new TrainUnit(3, true));
            TrainManager.GetInstance().AddZug(train2);
            Train train3 = new Train(_zentrale, 3);
            train3.AddUnitAtEnd(new TrainUnit(3, false));
            TrainManager.GetInstance().AddZug(train3);
        }

        private void OnClosed(object? sender, EventArgs e)
        {
            // clean-up subscription to avoid leaks
            TrainManager.GetInstance().ZuegeChanged -= OnZuegeChanged;
        }

        private void OnZuegeChanged(object? sender, EventArgs e)
        {
            this.AktualisiereDarstellung();
        }

        private void AktualisiereDarstellung()
        {
            // The view is rebuilt from scratch: old rows are removed and one horizontal row per
            // train is added, with one TrainControl per unit in collection order.
            Trains.Children.Clear();

            IEnumerable<Train> zuege = TrainManager.GetInstance().GetZuege();


            foreach (Train zug in zuege)
            {
                StackPanel row = new StackPanel
                {
                    Orientation = Orientation.Horizontal
                };

                row.Margin = new Thickness(0, 5, 0, 5);

                foreach (TrainUnit unit in zug.Units)
                {
                    row.Children.Add(new TrainControl(unit));
                }

                Trains.Children.Add(row);
            }
        }

        /// <summary>
        /// "Zug erstellen" registers a new train with one unit; "Einheit vorne"/"Einheit hinten" add
        /// a unit to the first train, the one the slider drives. A cancelled prompt adds nothing.
        /// </summary>
        private void ErstelleZug(object sender, RoutedEventArgs e)
        {
            string knopf = (string)((Button)sender).Content;
            // The button's caption serves both as the prompt title and as the choice of action
            // below.
            double? adresse = Shared.Form.Prompts.Number.ShowDialog(this, knopf, "Adresse des Fahrzeugs?", "");
            if (adresse == null)
            {
                return;
            }
            // The cast truncates the entered number, so 3.7 becomes address 3.
            TrainUnit unit = new TrainUnit((int)adresse.Value);
            if (knopf == "Zug erstellen")
            {
                // Numbered after the highest train number registered or given out before.
                _no = Math.Max(_no, TrainManager.GetInstance().GetZuege().Max(z => z.Nummer) ?? 0) + 1;
                // With trains 1, 2 and 3 registered and _no at 0, the new train gets 4; Max over
                // an empty list of nullable numbers yields null, so the first train then gets 1.
                Train zug = new Train(_zentrale, _no);
                zug.AddUnitAtEnd(unit);
                TrainManager.GetInstance().AddZug(zug);
            }
            else
            {
                // Adding a unit does not fire ZuegeChanged, so the view is redrawn here.
                TrainManager.GetInstance().GetZuege().FirstOrDefault()?.Add(unit, knopf == "Einheit vorne");
                AktualisiereDarstellung();
            }
        }

        private void ZuegeZusammenfuehren(object sender, RoutedEventArgs e)
        {
            // Only the first two trains in TrainManager's order are joined; with fewer than two,
            // nothing happens.
            Train? zug1 = TrainManager.GetInstance().GetZuege().ElementAtOrDefault(0);
            Train? zug2 = TrainManager.GetInstance().GetZuege().ElementAtOrDefault(1);
            if (zug1 != null && zug2 != null)
            {
                zug1.AppendTrain(zug2);
                // The second train's units now belong to the first train, and the second train is
                // dropped from the manager.
                TrainManager.GetInstance().RemoveZug(zug2);
            }
        }


        private void Speed_Changed(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The label shows the raw slider value, while the train gets it rounded to a whole
            // number, so 42.6 becomes 43.
            CurrentSpeed.Content = SpeedSlider.Value + "km/h";
            Train? zug = TrainManager.GetInstance().GetZuege().FirstOrDefault();
            if (zug != null)
            {
                zug.Kmh = (int)Math.Round(SpeedSlider.Value);
            }
        }
    }
}
