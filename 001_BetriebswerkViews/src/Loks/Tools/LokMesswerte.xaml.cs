/*
 * Shows the recorded measurement data of one powered locomotive in four tabs: speed per speed step
 * at a chosen scale, speed step per km/h, calibration runs, and slip distances. The static Show
 * closes any earlier window it opened and creates a new one, whose constructor starts an
 * asynchronous vehicle lookup. Tab setup waits until both the window has loaded and the vehicle is
 * known. The two sliders share the ini scale setting as their start value, and moving either one
 * rebuilds only its own grid.
 */
using Betriebswerk.Views.Development;
using Shared;
using Shared.Settings;
using Shared.TrainControl;
using Shared.TrainControl.RollingStock;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Betriebswerk.Views.Loks.Tools {

	public partial class LokMesswerte : BaseWindow {
		/// <summary>
		/// Null until Init's lookup returns a powered vehicle; OnLoadedLocal checks it before
		/// building any tab.
		/// </summary>
		protected IPoweredRailVehicle vehicle;

		/// <summary>
		/// Kept in section "General". Every tab change also writes the ini file to disk.
		/// </summary>
		public int Tab {
			// Falls back to tab 0 when the key is missing.
			get { return IniParser.GetInt("LoksMesswerte_Tab", 0, "General"); }
			set {
				IniParser.SetValue("LoksMesswerte_Tab", value, "General");
				IniParser.SaveIniFile();
			}
		}

		/// <summary>
		/// Window opened by the last Show call; used by Check to close it before a replacement
		/// opens.
		/// </summary>
		private static LokMesswerte _instance;

		private LokMesswerte(Window owner, string lok) : base(owner) {
			InitializeComponent();
			// Init is started before the Loaded handler is attached. If the lookup finishes first,
			// IsLoaded is false and Loaded builds the tabs later. If Loaded fires first, it
			// returns early on the null vehicle and Init builds the tabs.
			Init(lok);
			Loaded += OnLoadedLocal;
		}

		/// <summary>
		/// async void means the caller does not wait for this to finish. For a non-powered
		/// vehicle this is logged and the window closed.
		/// OnLoadedLocal reads vehicle, so it is run again once the lookup finishes after Loaded.
		/// </summary>
		private async void Init(string lok) {
			IRollingStockBase? _lokbase = await RollingstockHelper.GetVehicle(lok);
			if (_lokbase is not IPoweredRailVehicle) {
				Logger.LogInfo(this, "Vehicle " + lok + " is not a PoweredRailVehicle", "Init");
				Dispatcher.BeginInvoke(new Action(Close));
				return;
			}
			vehicle = (IPoweredRailVehicle)_lokbase;
			if (IsLoaded) {
				OnLoadedLocal(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Closes the previous window but leaves _instance set; Show overwrites it right away.
		/// </summary>
		private static void Check() {
			if (_instance != null) {
				_instance.Close();
			}
		}

		public static LokMesswerte Show(Window owner, string lok) {
			Check();
			_instance = new LokMesswerte(owner, lok);
			_instance.Show();
			return _instance;
		}

		private void OnLoadedLocal(object sender, EventArgs e) {
			if (vehicle == null) {
				return;
			}
			this.Title = $"Messwerte Lok '{vehicle.GetAdresse()}'";

			InitScaleTab();
			InitFahrstufenTab();
			InitEinmessenTab();
			InitDurchrutschenTab();
			// Set after all tabs are built, so bindings to this window's public properties resolve
			// against a fully set-up window.
			DataContext = this;
		}

		private void UpdateSliderInfo(Slider slider) {
			// The label is found by naming convention, e.g. "sliderMassstab" plus "Info". If no
			// element has that name, the cast yields null and setting Content throws.
			Label? label = (Label)FindName(slider.Name + "Info");
			label.Content = $"Maßstab: {slider.Value}";
		}

		private void InitSlider(Slider slider, RoutedPropertyChangedEventHandler<double> callback) {
			// The value is set before the handler is attached, so loading the stored scale does
			// not trigger a grid refresh. Snapping to the ticks from GetMassstaebe limits the
			// slider to those scales within 76–400.
			slider.Minimum = 76;
			slider.Maximum = 400;
			// Both sliders start from the same ini value, default 87. The shown code never writes
			// slider changes back.
			slider.Value = IniParser.GetInt("LaengenMassstab", 87, "General");
			slider.Width = 400;
			slider.TickPlacement = System.Windows.Controls.Primitives.TickPlacement.BottomRight;
			slider.IsSnapToTickEnabled = true;
			slider.Ticks = AbstractBaseModule.GetMassstaebe();
			slider.ValueChanged += callback;
		}

		private void SliderMassstabChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
			UpdateSliderInfo((Slider)sender);
			this.RefreshMassstabGridValues();
		}

		private void InitScaleTab() {
			InitSlider(this.sliderMassstab, new RoutedPropertyChangedEventHandler<double>(this.SliderMassstabChanged));
			UpdateSliderInfo(this.sliderMassstab);
			var cellStyle = new Style(typeof(TextBlock));
			cellStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
			this.dataGridScale.Columns.Add(new DataGridTextColumn { Header = "Fahrstufe", Binding = new Binding("Fahrstufe") });
			this.dataGridScale.Columns.Add(new DataGridTextColumn { Header = "mm/s\nVorwärts", Binding = new Binding("mmsvorwaerts"), ElementStyle = cellStyle });
			this.dataGridScale.Columns.Add(new DataGridTextColumn { Header = "mm/s\nRückwärts", Binding = new Binding("mmsrueckaerts"), ElementStyle = cellStyle });
			this.dataGridScale.Columns.Add(new DataGridTextColumn { Header = "Durchrutschen\nVorwärts", Binding = new Binding("durchwurtschvorwaerts"), ElementStyle = cellStyle });
			this.dataGridScale.Columns.Add(new DataGridTextColumn { Header = "Durchrutschen\nRückwärts", Binding = new Binding("durchwurtschrueckaerts"), ElementStyle = cellStyle });
			this.dataGridScale.Columns.Add(new DataGridTextColumn { Header = "km/h\nVorwärts", Binding = new Binding("kmhvor"), ElementStyle = cellStyle });
			this.dataGridScale.Columns.Add(new DataGridTextColumn { Header = "km/h\nRückwärts", Binding = new Binding("kmhrueck"), ElementStyle = cellStyle });
			RefreshMassstabGridValues();
		}

		private void RefreshMassstabGridValues() {
			// Each result maps direction (true = forward) to a speed-step-keyed value. Both
			// direction keys must be present, or the indexers below throw. Only the km/h table
			// depends on the slider's scale.
			Dictionary<bool, Dictionary<int, int>> mmS = TrainHelper.GetFahrstufeToMmProSekunde(this.vehicle);
			Dictionary<bool, Dictionary<int, int>> durchrutschen = TrainHelper.GetFahrstufeDurchrutschWeg(this.vehicle);
			Dictionary<bool, Dictionary<int, int>> kmh = TrainHelper.GetKmhToFahrstufe(this.vehicle, sliderMassstab.Value);
			List<LokMesspunkt> values = new List<LokMesspunkt>();
			// One row per measured speed step. A value missing for a direction stays null and
			// shows as an empty cell. Example: step 10 with forward 50 mm/s and no backward entry
			// gives 50 and a blank cell.
			foreach (int fahrstufe in this.vehicle.GetFahrstufenMessen()) {
				values.Add(new LokMesspunkt() { Fahrstufe = fahrstufe, 
					mmsvorwaerts = mmS[true].ContainsKey(fahrstufe) ? mmS[true][fahrstufe] : null,
					mmsrueckaerts = mmS[false].ContainsKey(fahrstufe) ? mmS[false][fahrstufe] : null,
					durchwurtschvorwaerts = durchrutschen[true].ContainsKey(fahrstufe) ? durchrutschen[true][fahrstufe] : null,
					durchwurtschrueckaerts = durchrutschen[false].ContainsKey(fahrstufe) ? durchrutschen[false][fahrstufe] : null,
					kmhvor = kmh[true].ContainsKey(fahrstufe) ? kmh[true][fahrstufe] : null,
					kmhrueck = kmh[false].ContainsKey(fahrstufe) ? kmh[false][fahrstufe] : null
				});
			}
			this.dataGridScale.ItemsSource = values;
		}

		private void SliderFahrstufenChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
			UpdateSliderInfo((Slider)sender);
			this.RefreshFahrstufenValues();
		}

		private void InitFahrstufenTab() {
			InitSlider(this.sliderFahrstufen, new RoutedPropertyChangedEventHandler<double>(this.SliderFahrstufenChanged));
			UpdateSliderInfo(this.sliderFahrstufen);
			var cellStyle = new Style(typeof(TextBlock));
			cellStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
			this.dataGridFahrstufen.Columns.Add(new DataGridTextColumn { Header = "km/h", Binding = new Binding("kmhvor") });
			this.dataGridFahrstufen.Columns.Add(new DataGridTextColumn { Header = "Fahrstufe Vorwärts", Binding = new Binding("Fahrstufe"), ElementStyle = cellStyle });
			this.dataGridFahrstufen.Columns.Add(new DataGridTextColumn { Header = "Durchrutschen Vorwärts", Binding = new Binding("durchwurtschvorwaerts"), ElementStyle = cellStyle });
			// In this grid the row fields are reused: kmhvor holds the km/h, Fahrstufe the forward
			// step, kmhrueck the backward step. The binding here matches what
			// RefreshFahrstufenValues stores.
			this.dataGridFahrstufen.Columns.Add(new DataGridTextColumn { Header = "Fahrstufe Rückwärts", Binding = new Binding("kmhrueck"), ElementStyle = cellStyle });
			this.dataGridFahrstufen.Columns.Add(new DataGridTextColumn { Header = "Durchrutschen Rückwärts", Binding = new Binding("durchwurtschrueckaerts"), ElementStyle = cellStyle });
			RefreshFahrstufenValues();
		}

		private void RefreshFahrstufenValues() {
			// Here the inner dictionaries are keyed by km/h and give a speed step.
			Dictionary<bool, Dictionary<int, int>> fahrstufen = TrainHelper.GetFahrstufeByKmh(this.vehicle, sliderFahrstufen.Value, 1);
			Dictionary<bool, Dictionary<int, int>> durchrutschen = TrainHelper.GetFahrstufeDurchrutschWeg(this.vehicle);
			List<LokMesspunkt> values = new List<LokMesspunkt>();
			// One row per whole km/h from 1 to the vehicle's maximum speed. -1 marks a km/h with
			// no step, or a step with no slip distance. Example: at 30 km/h, forward step 12 with
			// slip distance 80 gives the row 30, 12, 80.
			for (int i = 1; i <= this.vehicle.GetMaximumSpeed(); i++) {
				values.Add(new LokMesspunkt() { kmhvor = i, Fahrstufe = fahrstufen[true].ContainsKey(i) ? fahrstufen[true][i] : -1, kmhrueck = fahrstufen[false].ContainsKey(i) ? fahrstufen[false][i] : -1,
				durchwurtschvorwaerts = fahrstufen[true].ContainsKey(i) && durchrutschen[true].ContainsKey(fahrstufen[true][i]) ? durchrutschen[true][fahrstufen[true][i]] : -1,
				durchwurtschrueckaerts = fahrstufen[false].ContainsKey(i) && durchrutschen[false].ContainsKey(fahrstufen[false][i]) ? durchrutschen[false][fahrstufen[false][i]] : -1});
			}
			this.dataGridFahrstufen.ItemsSource = values;
		}

		private void InitWerteGrid(DataGrid grid) {
			var cellStyleRight = new Style(typeof(TextBlock));
			cellStyleRight.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
			Style cellStyleCenter = new Style(typeof(TextBlock));
			cellStyleCenter.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));

			grid.Columns.Add(new DataGridTextColumn { Header = "Fahrstufe", Binding = new Binding("Fahrstufe"), ElementStyle = cellStyleCenter });
			grid.Columns.Add(new DataGridCheckBoxColumn { Header = "Vorwärts", Binding = new Binding("Vorwärts") });
			grid.Columns.Add(new DataGridTextColumn { Header = "Niedrigster", Binding = new Binding("Niedrigster"), ElementStyle = cellStyleRight });
			grid.Columns.Add(new DataGridTextColumn { Header = "Höchster", Binding = new Binding("Hoechster"), ElementStyle = cellStyleRight });
			grid.Columns.Add(new DataGridTextColumn { Header = "Differenz", Binding = new Binding("Differenz"), ElementStyle = cellStyleRight });
			grid.Columns.Add(new DataGridTextColumn { Header = "Durchschnitt", Binding = new Binding("Durchschnitt"), ElementStyle = cellStyleRight });
			// Each repetition gets its own column bound to Werte[i] with i from 1, so indices
			// match those passed to SetMesswert.
			for (int i = 1; i <= MessenBase.GetWiederholungen(); i++) {
				grid.Columns.Add(new DataGridTextColumn { Header = $"Messung {i}", Binding = new Binding($"Werte[{i}]"), ElementStyle = cellStyleRight });
			}

			grid.Items.SortDescriptions.Clear();
			// Sorting by step, then by Vorwärts descending, puts the forward row before the
			// backward row of each step.
			grid.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Fahrstufe", System.ComponentModel.ListSortDirection.Ascending));
			grid.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Vorwärts", System.ComponentModel.ListSortDirection.Descending));
		}

		private List<InterfaceMessungViewsModel> InitMesswerteGrid(Func<IPoweredRailVehicle, int, bool, InterfaceMessungViewsModel> method, List<int> fahrstufen) {
			List<InterfaceMessungViewsModel> messpunkt = new List<InterfaceMessungViewsModel>();
			foreach (int fahrstufe in fahrstufen) {
				// Both directions are built for each step. If either is null, the loop stops, so
				// that step and all later ones are left out.
				InterfaceMessungViewsModel? punktVorwaerts = method.Invoke(this.vehicle, fahrstufe, true);
				InterfaceMessungViewsModel? punktRueckwaerts = method.Invoke(this.vehicle, fahrstufe, false);
				if (punktVorwaerts == null || punktRueckwaerts == null) {
					Logger.LogInfo(this, $"LokMesspunkt für {fahrstufe} sind null", "InitMesswerteGrid");
					break;
				}
				messpunkt.Add(punktVorwaerts);
				messpunkt.Add(punktRueckwaerts);
			}
			return messpunkt;
		}

		public static InterfaceMessungViewsModel InitialisiereRowEinmessen(IPoweredRailVehicle _vehicle, int fahrstufe, bool vorwaerts) {
			MessungRowViewModel messung = new MessungRowViewModel();
			messung.Fahrstufe = fahrstufe;
			messung.Vorwärts = vorwaerts;
			// Track length comes from the key ending in "Laenge" and defaults to 0 if unrecorded.
			messung.Gleislaenge = _vehicle.GetRecord().GetNumberValue(_vehicle.GetEinmessenKeyValue(fahrstufe, vorwaerts, "Laenge"), 0);
			int zeit = -1;
			for (int i = 1; i <= MessenBase.GetWiederholungen(); i++) {
				// -1 is the default for a missing record entry, so it marks the first repetition
				// not yet measured.
				zeit = _vehicle.GetRecord().GetNumberValue(_vehicle.GetEinmessenKeyWiederholung(fahrstufe, vorwaerts, i), -1);
				Logger.LogInfo(typeof(LokMesswerte), $"Messung {_vehicle.GetEinmessenKeyWiederholung(fahrstufe, vorwaerts, i)} = {zeit}", "InitialisiereRowEinmessen");
				if (zeit == -1) {
					break;
				}
				messung.SetMesswert(i, zeit);
			}
			// A row is returned only if every repetition has a value. With repetitions 3 and
			// values 1200, 1180 and none, two values are set, the loop breaks with -1, and null is
			// returned. If the repetition count is 0, zeit stays -1 and null is returned as well.
			if (zeit == -1) {
				return null;
			}
			return messung;
		}

		private void InitEinmessenTab() {
			InitWerteGrid(this.dataGridEinmessen);
			this.dataGridEinmessen.ItemsSource = InitMesswerteGrid(InitialisiereRowEinmessen, this.vehicle.GetFahrstufenMessen());
		}

		public static InterfaceMessungViewsModel InitialisiereRowDurchrutschen(IPoweredRailVehicle _vehicle, int fahrstufe, bool vorwaerts) {
			DurchrutschwegRowViewModel messung = new DurchrutschwegRowViewModel();
			messung.Fahrstufe = fahrstufe;
			messung.Vorwärts = vorwaerts;
			int zeit = -1;
			// Same repetition scheme as InitialisiereRowEinmessen, read from the slip-distance
			// keys and without a track length.
			for (int i = 1; i <= MessenBase.GetWiederholungen(); i++) {
				zeit = _vehicle.GetRecord().GetNumberValue(_vehicle.GetDurchrutschenKeyWiederholung(fahrstufe, vorwaerts, i), -1);
				Logger.LogInfo(typeof(LokMesswerte), $"Messung {_vehicle.GetEinmessenKeyWiederholung(fahrstufe, vorwaerts, i)} = {zeit}", "InitialisiereRowDurchrutschen");
				if (zeit == -1) {
					break;
				}
				messung.SetMesswert(i, zeit);
			}
			if (zeit == -1) {
				return null;
			}
			return messung;
		}

		private void InitDurchrutschenTab() {
			InitWerteGrid(this.dataGridDurchrutschen);
			List<int> fahrstufen = this.vehicle.GetFahrstufenMessen();
			// The first two entries of the measured step list are dropped before the slip-distance
			// rows are built. With fewer than two entries, RemoveAt throws.
			fahrstufen.RemoveAt(0);
			fahrstufen.RemoveAt(0);
			this.dataGridDurchrutschen.ItemsSource = InitMesswerteGrid(InitialisiereRowDurchrutschen, fahrstufen);
		}
	}
}
