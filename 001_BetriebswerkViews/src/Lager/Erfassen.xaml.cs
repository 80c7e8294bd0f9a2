/*
 * Lets the user look up or create a Box record by number, set its status and attach a webcam photo
 * through AForge DirectShow. On load, the camera moniker is read from the settings. LadeBox then
 * loads or creates the record and either shows the stored JPEG or starts the live camera. Frames
 * arrive on the capture thread and are handed to the UI thread as frozen images. BtnBildSpeichern
 * stops the stream and keeps one frame, which Speichern writes as a JPEG before saving the record.
 */
using AForge.Video;
using AForge.Video.DirectShow;
using Betriebswerk.Views.Einstellungen;
using Shared;
using Shared.Database;
using Shared.Database.Driver.Filesystem;
using Shared.Settings;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Betriebswerk.Views.Lager
{
	public partial class Erfassen : FormWindow
	{
		/// <summary>
		/// Set when the window is opened with a box id; Speichern then keeps the form on screen
		/// instead of clearing it for the next number.
		/// </summary>
		bool fromList = false;
		/// <summary>
		/// Device moniker string from the settings, passed as-is to VideoCaptureDevice; an empty
		/// value closes the window on load.
		/// </summary>
		string? selectedCamera;
		VideoCaptureDevice? videoSource;
		/// <summary>
		/// aktuellesBild is the latest live frame, replaced from the capture thread;
		/// gespeichertesBild is the still taken by BtnBildSpeichern and is the only image Speichern
		/// writes to disk.
		/// </summary>
		Bitmap? aktuellesBild, gespeichertesBild;
		public Record? _box;

		#region Inizializing
		private Erfassen(Window owner, string boxId = "") : base(owner)
		{
			InitializeComponent();
			Loaded += OnLoadedLocal;
			Closing += OnClosing;

			Nummer.Text = boxId;
			if (Nummer.Text != "")
			{
				fromList = true;
				Nummer.IsEnabled = false;
			}
		}

		/// <summary>
		/// Stops the capture thread and waits for it before the window goes away, so NewFrame no
		/// longer queues updates to a closed window.
		/// </summary>
		private void OnClosing(object? sender, CancelEventArgs e)
		{
			if (videoSource != null && videoSource.IsRunning)
			{
				videoSource.SignalToStop();
				videoSource.WaitForStop();
				videoSource = null;
			}
		}


		public static void ShowDialog(Window owner, string boxId = "")
		{
			new Erfassen(owner, boxId).ShowDialog();
		}

		private async void OnLoadedLocal(object? sender, EventArgs e)
		{
			EnableForm(false, true);

			// 1. Kamera aus den Einstellungen prüfen
			selectedCamera = SettingsStore.GetStringValue(LagerModule.GetInstance().Settings_Camera, "");
			if (selectedCamera == "")
			{
				MessageBox.Show(this, "Keine Kamera gewählt!");
				// Opens the module settings so a camera can be chosen; this window closes either
				// way and must be reopened.
				Main.GetInstance(Owner, typeof(LagerModule).Name).ShowDialog();
				Close();
				return;
			}

			Nummer.Focus();

			foreach (Record inhaltstyp in (await Database.LoadRecords("Inhaltstyp", null, "Name", Database.ASC, Database.Text)).Values)
				InhaltstypComboBox.Items.Add(inhaltstyp.GetTextValue("Name", ""));

			if (SettingsStore.GetBoolValue(BetriebswerkModule.GetInstance().Settings_Dev, false) && Nummer.Text == "")
			{
				Nummer.Text = "Box#63";
			}

			if (Nummer.Text != "")
			{
				LadeBox();
			}
		}

		private void StatusRadio_Checked(object sender, RoutedEventArgs e)
		{
			if (_box == null)
				return;

			// Each radio button carries its status number in Tag, matching the 0, 1 and 2 checked
			// in LadeBox; a non-numeric Tag changes nothing.
			if (sender is RadioButton rb && rb.Tag != null && int.TryParse(rb.Tag.ToString(), out int statusWert))
				_box.SetValue("Status", statusWert);
		}

		#endregion

		#region Kamera
		private void KameraStarten()
		{
			try
			{
				// Altes VideoSource bereinigen, falls vorhanden
				if (videoSource != null && videoSource.IsRunning)
				{
					videoSource.SignalToStop();
					videoSource.WaitForStop();
					videoSource = null;
				}

				// 2. VideoCaptureDevice initialisieren
				videoSource = new VideoCaptureDevice(selectedCamera);

				// 3. Anzahl der VideoCapabilities prüfen
				Logger.LogInfo(this, $"Anzahl VideoCapabilities: {videoSource.VideoCapabilities.Length}");

				// VideoCapabilities prüfen und Auflösung setzen
				if (videoSource.VideoCapabilities.Length > 0)
				{
					// Picks the capability with the most pixels, e.g. 1920x1080 (2,073,600) over
					// 1280x720 (921,600); frame rate plays no part.
					var maxResolution = videoSource.VideoCapabilities
						.OrderByDescending(c => c.FrameSize.Width * c.FrameSize.Height)
						.FirstOrDefault();

					if (maxResolution != null)
					{
						videoSource.VideoResolution = maxResolution;
						Logger.LogInfo(this, $"Video-Auflösung gesetzt: {maxResolution.FrameSize.Width}x{maxResolution.FrameSize.Height} @ {maxResolution.AverageFrameRate} fps");
					}
				}
				else
				{
					MessageBox.Show(this, "Keine Video-Auflösungen verfügbar für diese Kamera!");
					return;
				}

				// 4. Ereignis für neue Frames abonnieren
				videoSource.NewFrame += VideoSource_NewFrame;

				// 5. Videoaufnahme starten
				videoSource.Start();
				Logger.LogInfo(this, "Kamera gestartet");

				btnBildSpeichern.Visibility = Visibility.Visible;
				btnBildAufnahmeStarten.Visibility = Visibility.Collapsed;
				txtStatus.Text = $"Live-Anzeige läuft: {selectedCamera}";
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, $"Fehler beim Starten: {ex.Message}\n\nStack: {ex.StackTrace}");
				Logger.LogException(this, ex);
			}
		}

		private BitmapImage? BitmapToImageSource(Bitmap bitmap)
		{
			using (MemoryStream memory = new MemoryStream())
			{
				// Re-encodes as PNG for WPF. OnLoad caching reads the whole stream during EndInit,
				// so the using block can dispose it, and Freeze lets the image built on the
				// capture thread be used on the UI thread.
				bitmap.Save(memory, ImageFormat.Png);
				memory.Position = 0;
				BitmapImage bitmapImage = new BitmapImage();
				bitmapImage.BeginInit();
				bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
				bitmapImage.StreamSource = memory;
				bitmapImage.EndInit();
				bitmapImage.Freeze();
				return bitmapImage;
			}
		}

		private void VideoSource_NewFrame(object? sender, NewFrameEventArgs eventArgs)
		{
			try
			{
				// Neues Bild aktualisieren
				Bitmap neuesBild = (Bitmap)eventArgs.Frame.Clone();
				Bitmap? altesBild = aktuellesBild;
				aktuellesBild = neuesBild;
				altesBild?.Dispose();
				BitmapImage? bildQuelle = BitmapToImageSource(neuesBild);

				Dispatcher.InvokeAsync(() =>
				{
					Logger.LogInfo(this, "Aktualisiere Image...");
					txtStatus.Text = $"Frame empfangen: {selectedCamera}";
					imgAnzeige.Source = bildQuelle;
				});
			}
			catch (Exception ex)
			{
				Logger.LogException(this, ex);
				Dispatcher.InvokeAsync(() =>
				{
					txtStatus.Text = "Fehler beim Frame-Update: " + ex.Message;
				});
			}
		}
		#endregion

		#region Bild
		private string GetBoxBildFilename()
		{
			return Filesystem.GetFilename("BoxBild", _box!.Id);
		}
		#endregion

		private async void Speichern()
		{
			// Bild als JPEG unter dem Namen aus GetBoxBildFilename() speichern
			if (gespeichertesBild != null && gespeichertesBild.Width > 0 && gespeichertesBild.Height > 0)
			{
				// Only a captured still is written; a photo loaded from disk in LadeBox is left as
				// it is.
				gespeichertesBild.Save(GetBoxBildFilename(), ImageFormat.Jpeg);
			}

			await Database.SaveRecord(_box!);
			// A box opened from a list stays on screen; otherwise the form is hidden and cleared
			// for the next number.
			if (!fromList)
				EnableForm(false, false);
			if (Boxen.Instance != null)
				await Boxen.Instance.LoadData();
		}

		private void BtnBoxSpeichern_Click(object sender, RoutedEventArgs e)
		{
			Speichern();
		}

		private void BtnBoxSpeichernSchliessen_Click(object sender, RoutedEventArgs e)
		{
			// Speichern is not awaited: the JPEG is written before Close, but the record save and
			// list reload finish while the window is already closing.
			Speichern();
			Close();
		}

		private void BtnBildSpeichern_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (aktuellesBild == null)
				{
					MessageBox.Show(this, "Kein Bild verfügbar!", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}

				// Video schnell stoppen
				if (videoSource != null && videoSource.IsRunning)
				{
					videoSource.SignalToStop();
					videoSource.WaitForStop();
				}

				// Bitmap sofort clonen und zeigen
				gespeichertesBild = (Bitmap)aktuellesBild.Clone();
				imgAnzeige.Source = BitmapToImageSource(gespeichertesBild);

				btnBildSpeichern.Visibility = Visibility.Collapsed;
				btnBildAufnahmeStarten.Visibility = Visibility.Visible;
				txtStatus.Text = "Bild gespeichert - bereit zum finalen Speichern";
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, "Fehler beim Speichern: " + ex.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private async void LadeBox()
		{
			// Drops any still from a previous box so it cannot be saved under the new box's file
			// name.
			gespeichertesBild?.Dispose();
			gespeichertesBild = null;

			// Keeps only the text after the first '#', so a scanned "Box#63" becomes "63".
			if (Nummer.Text.Contains("#"))
				Nummer.Text = Nummer.Text.Substring(Nummer.Text.IndexOf("#") + 1);

			Nummer.Text = Nummer.Text.Trim();

			_box = await Database.LoadRecord("Box", Nummer.Text, true);
			if (_box == null)
			{
				if (MessageBox.Show(this, "Box existiert noch nicht, anlegen?", "Abfrage", MessageBoxButton.YesNo, MessageBoxImage.Question) == System.Windows.MessageBoxResult.No)
				{
					Nummer.Text = "";
					return;
				}
				else
				{
					_box = new Record("Box", Nummer.Text);
				}
			}

			_box.SetValue("Nummer", Nummer.Text);
			DataContext = _box;

			EnableForm(true, false);

			// Status 0, 1 or 2 checks exactly one button; any other value leaves all three
			// unchecked. Checking also fires StatusRadio_Checked, which writes the same value
			// back.
			rbStatusLeer.IsChecked = _box.GetNumberValue("Status", 0) == 0;
			rbStatusNochPlatz.IsChecked = _box.GetNumberValue("Status", 0) == 1;
			rbStatusVoll.IsChecked = _box.GetNumberValue("Status", 0) == 2;

			if (File.Exists(GetBoxBildFilename()))
			{
				var bitmap = new BitmapImage();
				bitmap.BeginInit();
				bitmap.UriSource = new Uri(GetBoxBildFilename(), UriKind.Absolute);
				// OnLoad reads the file fully at EndInit, so the file is not held open and
				// Speichern can overwrite it later.
				bitmap.CacheOption = BitmapCacheOption.OnLoad;
				bitmap.EndInit();
				imgAnzeige.Source = bitmap;
			}
			else
			{
				KameraStarten();
			}
		}

		private void BtnLadeBox_Click(object sender, RoutedEventArgs e)
		{
			LadeBox();
		}

		private void Nummer_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				LadeBox();
				e.Handled = true;
			}
		}

		private void BtnBildAufnahmeStarten_Click(object sender, RoutedEventArgs e)
		{
			KameraStarten();
		}

		private void EnableForm(bool value, bool PreserveInput = false)
		{
			// Hidden, not Collapsed, keeps the layout from shifting. Nummer is re-enabled in every
			// case, including when the constructor disabled it.
			Row1.Visibility = Row2.Visibility = Row3.Visibility = Row4.Visibility = Row5.Visibility = value ? Visibility.Visible : Visibility.Hidden;
			Nummer.IsEnabled = true;

			if (!value && !PreserveInput)
			{
				Nummer.Text = "";
				Nummer.Focus();
			}
		}

		private void BtnReset_Click(object sender, RoutedEventArgs e)
		{
			_box = null;
			EnableForm(false, false);
		}

		private void BildZoom_Click(object sender, MouseButtonEventArgs e)
		{
			Zoom.Main.ShowDialog(this, imgAnzeige.Source);
		}
	}
}
