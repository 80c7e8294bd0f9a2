/*
 * A modal WPF dialog that reads, writes, restores and resets the configuration variables (CVs) of
 * one locomotive's decoder through the programming command station, and keeps the result in the
 * locomotive's database record. Each operation runs the same way: buttons are disabled,
 * programming mode is activated, the decoder address and type are checked, the CVs are
 * transferred, and the record is saved. Values read from the decoder are stored in the record
 * under "CV-Value-<n>" keys. The editable fields, the programming step and the recovery step all
 * use those same keys. The stored read version decides whether programming is allowed.
 */
using Shared;
using Shared.Database;
using Shared.Form;
using Shared.TrainControl.RollingStock;
using Shared.Zentralen;
using System.Windows.Controls;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;

namespace Betriebswerk.Views.Loks.Tools
{
    /// <summary>
    /// Interaktionslogik für Programmieren.xaml
    /// </summary>
    public partial class Programmieren : LokBase
    {
        /// <summary>
        /// Set only after the address in the decoder matched once, so later operations in the same
        /// dialog skip re-reading CVs 1 or 17/18.
        /// </summary>
        private bool _adresseGeprueft = false;

        private Programmieren(Window owner) : base(owner)
        {
            InitializeComponent();
            Loaded += OnLoadedLocal;
        }

        public static async void ShowDialog(Window owner, string lok)
        {
            // InitLok must complete before the title is built and before the dialog is shown,
            // because the title and the Loaded handler both use vehicle.
            var instance = new Programmieren(owner);
            await instance.InitLok(lok);
            instance.Title = "Programmieren Lok " + instance.vehicle.GetRecord()?.Id;
            instance.ShowDialog();
        }

        /// <summary>
        /// Aktionen nachdem die Ansicht geladen ist und alle Felder ausgefüllt sind
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoadedLocal(object sender, System.EventArgs e)
        {
            UpdateLokInfo();
            ToggleButtons(true);
            InitDecoderFields();
        }

        /// <summary>
        /// Infos zum Einlesen und Programmieren anzeigen
        /// </summary>
        private void UpdateLokInfo()
        {
            this.lblDecoderEingelesen.Content = $"Zuletzt eingelesen am: {vehicle.GetLastCVRead() ?? "-"} (Version: {vehicle.GetCvSetReadVersion()})";
            this.lblDecoderProgrammiert.Content = $"Zuletzt programmiert am: {vehicle.GetLastCVWrite() ?? "-"} (Version: {vehicle.GetCvSetWriteVersion()})";
        }

        /// <summary>
        /// ZIDs der angezeigt werden sollen müssen hier die die Steuerelemente im UI integriert werden
        /// </summary>
        private void InitDecoderFields()
        {
            // Clearing first keeps fields from piling up when a decoder type change calls this
            // again.
            decoderCVPanel.Children.Clear();
            foreach (DecoderValueInterface value in vehicle.GetDecoder().GetFields())
            {
                string cName = GetCvFieldName(value.GetCV());
                // A value already in the record wins; the decoder's default is used only as the
                // fallback text, so user entries survive a rebuild. The record value is set before
                // the text field bound to the same key is added.
                vehicle.GetRecord().SetValue(cName, vehicle.GetRecord().GetTextValue(cName, value.GetValue().ToString()));
                Shared.Form.Helper.GetInstance().AddTextField(decoderCVPanel, value.GetField().Label, cName);
            }
        }

        private string GetCvFieldName(int cv)
        {
            // Shared key for the record: CV 29 becomes "CV-Value-29". Reading, the text fields,
            // programming and recovery all rely on this exact format.
            return "CV-Value-" + cv.ToString();
        }

        /// <summary>
        /// Exceptions are caught inside DecoderEinlesen, so nothing escapes this async void
        /// handler; the same holds for the other click handlers.
        /// </summary>
        private async void BtnDecoderEinlesen_Click(object sender, RoutedEventArgs e)
        {
            await DecoderEinlesen();
        }

        private async void BtnDecoderProgrammieren_Click(object sender, RoutedEventArgs e)
        {
            await DecoderProgrammieren();
        }

        /// <summary>
        /// Schaltflächen zum Einlesen sowie Programmieren des Decoders in Abhängigkeit der aktuellen Lok sowie des taskunning Status (aktuell laufender Task) setzen
        /// </summary>
        /// <param name="enabled"></param>
        private void ToggleButtons(bool enabled)
        {
            btnAdresseProgrammieren.IsEnabled = enabled;
            btnDecoderEinlesen.IsEnabled = enabled;
            // Programming is offered only when the stored read version equals the decoder's
            // current CV set version. After a reset sets the read version to -1, the button stays
            // off until a successful read stores the current version. With no decoder, the
            // null-conditional comparison yields false.
            btnDecoderProgrammieren.IsEnabled = enabled && vehicle.GetDecoder()?.GetCvSetVersion() == vehicle.GetCvSetReadVersion();
            btnDecoderRecover.IsEnabled = enabled;
            btnDecoderReset.IsEnabled = enabled;
        }

        private async Task CheckDecoderAddress()
        {
            if (_adresseGeprueft == true)
            {
                return;
            }
            IZentrale zentrale = await GetZentraleProgrammieren();
            // The long-address path applies only when the decoder uses long addresses and the
            // record Id is at least 128. For example, Id 3 is checked against CV 1 even on a
            // long-address decoder, while Id 1234 is checked against CVs 17 and 18.
            if (vehicle.GetDecoder().UseLongAddress() && vehicle.GetRecord()?.GetNumberValue("Id", 0) >= 128)
            {
                ConfigurationVariable cvLow = await ReadCv(zentrale, 17);
                ConfigurationVariable cvHigh = await ReadCv(zentrale, 18);
                if (DCCTool.CvToAdresse(cvLow, cvHigh, false) != vehicle.GetRecord()?.GetNumberValue("Id", 0))
                {
                    throw new Exception("Lange Adresse in Decoder (" + DCCTool.CvToAdresse(cvLow, cvHigh, true) + ") passt nicht zu eingegebener Adresse(" + vehicle.GetRecord()?.Id + ").");
                }

            }
            else
            {
                ConfigurationVariable cvAddress = await ReadCv(zentrale, 1);
                if (cvAddress.Value != vehicle.GetRecord()?.GetNumberValue("Id", -1))
                {
                    throw new Exception("Kurze Adresse in Decoder(" + cvAddress.Value + ") passt nicht zu eingegebener Adresse(" + vehicle.GetRecord()?.Id + ").");
                }
            }
            _adresseGeprueft = true;
        }

        /// <summary>
        /// If the type read from the decoder differs from the stored one, the user either adopts it
        /// or the operation stops.
        /// </summary>
        private async Task CheckDecoderType()
        {
            string decoderName = await Shared.Decoder.Tool.GetTemplateName(await GetZentraleProgrammieren());
            if (vehicle.GetDecoderValue() != decoderName)
            {
                if (MessageBox.Show(this, "Decoder-Typ in Datenbank(" + vehicle.GetDecoderValue() + ") stimmt nicht mit Lok (" + decoderName + ") überein. Soll der Wert des Decoders übernommen werden?",
                    "Bestätigung",
                    MessageBoxButton.YesNoCancel,
                    MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    // Write version 0 marks the adopted type as never programmed. The fields are
                    // rebuilt because the new type has its own field list.
                    vehicle.SetCvSetWriteVersion(0);
                    vehicle.SetDecoderValue(decoderName);
                    await Database.SaveRecord(vehicle.GetRecord());
                    UpdateLokInfo();
                    InitDecoderFields();
                }
                else
                {
                    // An empty message aborts the caller's try block, and HandleException then
                    // shows only the failure feedback, with no message box and no log entry.
                    throw new Exception("");
                }
            }
        }

        private List<int> GetOriginalDecoderCv()
        {
            List<int> cvList = new List<int>();
            foreach (DecoderValueInterface value in vehicle.GetDecoder().ReadValues())
            {
                cvList.Add(value.GetCV());
            }
            foreach (DecoderValueInterface value in vehicle.GetDecoder().WriteValues())
            {
                cvList.Add(value.GetCV());
            }

            if (vehicle.GetDecoder().UseSpeedCurve())
            {
                // With a speed curve, CVs 67 through 94 are added, 28 values in total.
                for (int cv = 67; cv <= 94; cv++)
                {
                    cvList.Add(cv);
                }
            }

            // Distinct drops CVs listed in several sources, so each one is read or written once,
            // in order of first appearance.
            return cvList.Distinct().ToList();
        }

        private async Task ReadCvValues()
        {
            IZentrale zentrale = await GetZentraleProgrammieren();
            foreach (int cv in GetOriginalDecoderCv())
            {
                ConfigurationVariable cvValue = await ReadCv(zentrale, cv);
                // Overwrites the record keys that back the text fields, so a read replaces user
                // edits for the same CV.
                vehicle.GetRecord().SetValue(GetCvFieldName(cv), cvValue.Value);
            }
        }

        private async Task<ConfigurationVariable> ReadCv(IZentrale zentrale, int cv)
        {
            ConfigurationVariable cvObject = await zentrale.ReadCV(cv);
            int result = cvObject.Value;
            return cvObject;
        }

        /// <summary>
        /// Address checking can be skipped because AdresseProgrammieren is about to change that
        /// address. The type check comes last because it may prompt the user.
        /// </summary>
        private async Task PrepareProgrammieren(bool checkAdresse = true)
        {
            ToggleButtons(false);
            await GetZentraleProgrammieren();
            await ActivateProgrammieren();
            if (checkAdresse == true)
            {
                await CheckDecoderAddress();
            }
            await CheckDecoderType();
        }

        private async Task DecoderEinlesen()
        {
            try
            {
                await PrepareProgrammieren();
                await ReadCvValues();
                // Storing the decoder's version here makes ToggleButtons in finally enable
                // programming.
                vehicle.SetCvSetReadVersion(vehicle.GetDecoder().GetCvSetVersion());
                vehicle.SetLastCVRead(System.DateTime.Now.ToString());
                await Database.SaveRecord(vehicle.GetRecord());
                UpdateLokInfo();
                ShowFeedback(1);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                ToggleButtons(true);
            }
        }

        private async Task DecoderProgrammieren()
        {
            try
            {
                if (vehicle.GetLastCVRead() == "")
                {
                    throw new Exception("CV Werte für den Decoder wurden noch nicht importiert!");
                }
                // Programming uses the same preparation as reading, so a mismatched address or
                // declined type change stops it before anything is written.
                await PrepareProgrammieren();
                List<DecoderValueInterface> values = new List<DecoderValueInterface>();
                // The list holds the fixed write values first, then the user's field values taken
                // from the record, then the register bits, and WriteCvSet receives them in that
                // order.
                foreach (DecoderValueInterface valueI in vehicle.GetDecoder().WriteValues())
                {
                    values.Add(valueI);
                }
                foreach (DecoderValueInterface valueI in vehicle.GetDecoder().GetFields())
                {
                    valueI.SetValue(vehicle.GetRecord().GetNumberValue(GetCvFieldName(valueI.GetCV())));
                    values.Add(valueI);
                }

                if (vehicle.GetDecoder().GetFahrstufen() == 128)
                { // Erweiterte Fahrstufen aktivieren
                    values.Add(new RegisterValue(28, 3, true));
                    values.Add(new RegisterValue(29, 1, true));
                }
                if (vehicle.GetDecoder().UseRailCom())
                { // RailCom aktivieren
                    values.Add(new RegisterValue(29, 3, true));
                }

                await Tool.WriteCvSet(await GetZentraleProgrammieren(), values);
                Logger.LogInfo(this, "Write " + values.Count + " decoder values", "DecoderProgrammieren");
                vehicle.SetCvSetWriteVersion(vehicle.GetDecoder().GetCvSetVersion());
                vehicle.SetLastCVWrite(DateTime.Now.ToString());
                await Database.SaveRecord(vehicle.GetRecord());
                UpdateLokInfo();
                ShowFeedback(1);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                ToggleButtons(true);
            }
        }

        private void HandleException(Exception e)
        {
            ShowFeedback(3);
            // An empty message is used to abort silently, so only exceptions with text reach the
            // user and the log.
            if (e.Message != "")
            {
                MessageBox.Show(this, e.Message);
                Logger.LogException(this, e.StackTrace);
            }
        }

        private async Task AdresseProgrammieren()
        {
            try
            {
                ToggleButtons(false);
                // Passing false skips the address check; the type check still runs.
                await PrepareProgrammieren(false);
                IZentrale zentrale = await GetZentraleProgrammieren();
                // Addresses of 128 or more on long-address decoders go to the CV pair from
                // AdresseToCv, and bit 5 of CV 29 is set. Otherwise that bit is cleared and the
                // address goes to CV 1, for example address 3 writes 3 to CV 1. CV 29 is written
                // only when the bit actually changes.
                if (vehicle.GetDecoder().UseLongAddress() == true && vehicle.GetAdresse() >= 128)
                {
                    (ConfigurationVariable cvLow, ConfigurationVariable cvHigh) = DCCTool.AdresseToCv(vehicle.GetAdresse());
                    await zentrale.WriteCV(cvLow);
                    await zentrale.WriteCV(cvHigh);
                    var cv29Long = await zentrale.ReadCV(29);
                    if (cv29Long.GetBitValue(5) == false)
                    {
                        cv29Long.SetBitValue(5, true);
                        await zentrale.WriteCV(cv29Long);
                    }
                }
                else
                {
                    var cv29 = await zentrale.ReadCV(29);
                    // The bit is cleared before CV 1 is written.
                    if (cv29.GetBitValue(5) == true)
                    {
                        cv29.SetBitValue(5, false);
                        await zentrale.WriteCV(cv29);
                    }
                    await zentrale.WriteCV(new ConfigurationVariable(1, vehicle.GetAdresse()));
                }
                ShowFeedback(1);
            }
            catch (Exception ex)
            {
                ShowFeedback(3);
                HandleException(ex);
            }
            finally
            {
                ToggleButtons(true);
            }
        }

        private async void BtnAdresseProgrammieren_Click(object sender, RoutedEventArgs e)
        {
            await AdresseProgrammieren();
        }

        /// <summary>
        /// Decoder-Daten in der Dantenbank auf null setzen
        /// </summary>
        private async void ResetDecoderDatabaseValues()
        {
            // Null dates make UpdateLokInfo show "-". Versions of -1 keep programming disabled
            // until the next read.
            vehicle.SetLastCVWrite(null);
            vehicle.SetLastCVRead(null);
            vehicle.SetCvSetReadVersion(-1);
            vehicle.SetCvSetWriteVersion(-1);
            // Callers cannot await this method, so their next steps run while the save is pending.
            // Save errors are handled here.
            try
            {
                await Database.SaveRecord(vehicle.GetRecord());
                UpdateLokInfo();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        private async Task DecoderRecover()
        {
            try
            {
                await PrepareProgrammieren();
                var station = await GetZentraleProgrammieren();
                // Writes back the values the last read stored in the record, for the same CV list
                // that ReadCvValues uses.
                foreach (int cv in GetOriginalDecoderCv())
                {
                    await station.WriteCV(new ConfigurationVariable(cv, vehicle.GetRecord().GetNumberValue(GetCvFieldName(cv))));
                }
                // The record is cleared after recovery, so a new read is needed before
                // programming.
                ResetDecoderDatabaseValues();
                ShowFeedback(1);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                ToggleButtons(true);
            }
        }

        private async void BtnDecoderRecover_Click(object sender, RoutedEventArgs e)
        {
            await DecoderRecover();
        }

        private async Task DecoderReset()
        {
            try
            {
                await PrepareProgrammieren();
                var station = await GetZentraleProgrammieren();
                // The reset values come from the decoder definition, not from the record.
                await Tool.WriteCvSet(station, vehicle.GetDecoder().ResetValues());
                ResetDecoderDatabaseValues();
                ShowFeedback(1);
            }
            catch (Exception ex)
            {
                ShowFeedback(3);
                HandleException(ex);
            }
            finally
            {
                ToggleButtons(true);
            }
        }

        private async void BtnDecoderReset_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is sent to the decoder unless the user confirms with Yes.
            MessageBoxResult result = MessageBox.Show(this, "Soll der Decoder auf die Wekswerte resettet werden?",
                   "Bestätigung",
                   MessageBoxButton.YesNo,
                   MessageBoxImage.Warning);
            if (MessageBoxResult.Yes == result)
            {
                await DecoderReset();
            }
        }
    }
}
