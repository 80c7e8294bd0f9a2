/*
 * Manages a queue of print jobs that are stored as "PrintJob" database records and shown in a
 * small window at the bottom right of the screen. GetInstance keeps at most one window and loads
 * pending records into PrintJobs when it creates one. Closing the window clears the instance, so
 * the next call builds a new window and reloads from the database. AddJob stores a new record,
 * appends it and starts processing. StartPrintJobs works through the head of the list one job at a
 * time, running an external generator with arguments built from the record. It deletes the record
 * on success and marks it with the error otherwise.
 */
using Shared.Database;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;

namespace Shared.Views.Printservice
{
    /// <summary>
    /// Interaktionslogik für Dialog.xaml
    /// </summary>
    public partial class Dialog : FormWindow
    {
        /// <summary>
        /// Guards StartPrintJobs so only one processing loop runs; calls made while it is set
        /// return at once, and the running loop picks up new jobs.
        /// </summary>
        private bool _isProcessing = false;

        private static Dialog? _instance = null;

        /// <summary>
        /// Load of pending records for the current instance; every GetInstance call awaits it, and
        /// once it has completed it returns immediately.
        /// </summary>
        private static Task? _loadTask = null;

        public ObservableCollection<PrintjobViewModel> PrintJobs { get; set; } = [];

        private Dialog() : base(null)
        {
            InitializeComponent();
            Loaded += OnLoadedLocal;
            Closed += OnClosed;
        }

        private void OnClosed(object? sender, System.EventArgs e)
        {
            // The next GetInstance call builds a new window and reloads pending records.
            _instance = null;
        }

        public static async Task<Dialog> GetInstance()
        {
            if (_instance == null)
            {
                _instance = new Dialog();
                _loadTask = LoadPendingJobs(_instance);
            }
            Dialog instance = _instance;
            await _loadTask!;
            // With ShowActivated false, Show displays the window without taking focus.
            instance.ShowActivated = false;
            return instance;
        }

        private static async Task LoadPendingJobs(Dialog dialog)
        {
            Console.WriteLine("Lade records!");
            foreach (Record record in (await Database.Database.LoadRecords("PrintJob")).Values)
            {
                dialog.PrintJobs.Add(new PrintjobViewModel(record));
            }
        }

        protected void OnLoadedLocal(object sender, System.EventArgs e)
        {
            // Records loaded from the database start processing as soon as the window appears; the
            // task is not awaited.
            if (PrintJobs.Count > 0)
            {
                StartPrintJobs();
            }
            // Unten rechts positionieren
            this.Left = SystemParameters.WorkArea.Right - this.ActualWidth - 10;
            this.Top = SystemParameters.WorkArea.Bottom - this.ActualHeight - 10;
        }

        /// <summary>
        /// Builds the record field names for one key/value pair, so index 0 gives "Param-0-Key" and
        /// "Param-0-Value".
        /// </summary>
        private static string GenerateFieldname(int i, string value) => $"Param-{i}-{value}";

        /// <summary>
        /// Wraps a value in double quotes for a Windows command line: backslashes directly before a
        /// quote are doubled and the quote is escaped, and trailing backslashes are doubled because
        /// the closing quote follows. For example, C:\dir\ becomes "C:\dir\\", and null gives an
        /// empty pair of quotes.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            string escaped = Regex.Replace(value ?? "", @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }

        public static async void AddJob(string generatorExe, string printerName, string templateName, string jobName, Dictionary<string, string> values, int copies = 1)
        {
            (await GetInstance()).Show();
            Record record = new Record("PrintJob");
            record.SetValue("Created", System.DateTime.Now);
            record.SetValue("generatorExe", generatorExe);
            record.SetValue("printerName", printerName);
            record.SetValue("templateName", templateName);
            record.SetValue("jobName", jobName);
            record.SetValue("copies", copies);
            record.SetValue("state", "added");
            // The pair count is stored so StartPrintJobs knows how many numbered fields to read
            // back.
            record.SetValue("values", values.Count);
            for (int i = 0; i < values.Count; i++)
            {
                // Pairs are numbered in the dictionary's enumeration order, which is the order in
                // which the -v arguments are later passed.
                KeyValuePair<string, string> item = values.ElementAt(i);
                record.SetValue(GenerateFieldname(i, "Key"), item.Key);
                record.SetValue(GenerateFieldname(i, "Value"), item.Value);
            }

            // The record is saved before it is queued, so it is stored even if processing never
            // begins.
            await Database.Database.SaveRecord(record);
            Dialog dialog = await GetInstance();
            dialog.PrintJobs.Add(new PrintjobViewModel(record));
            // Not awaited; if a job is already being processed this returns at once, and the
            // running loop reaches the new job through its finally block.
            dialog.StartPrintJobs();
        }

        private async Task StartPrintJobs()
        {
            // Kein Job mehr vorhanden -> Dialog schließen
            if (PrintJobs.Count == 0)
            {
                Close();
                return;
            }

            if (_isProcessing) return;
            _isProcessing = true;

            try
            {
                // Jobs are always taken from the head; a failed job stays there and is retried
                // after the pause.
                PrintjobViewModel job = PrintJobs[0];
                job.State = "Wird verarbeitet...";
                job.Record.SetValue("state", "processing");
                await Database.Database.SaveRecord(job.Record);

                // Printer P1, template T, 2 copies and one pair a=1 give the arguments -p "P1" -t
                // "T" -c "2" -v "a=1".
                string args = "";
                args += " -p " + QuoteArgument(job.Record.GetTextValue("printerName", ""));
                args += " -t " + QuoteArgument(job.Record.GetTextValue("templateName", ""));
                args += $" -c \"{job.Record.GetNumberValue("copies", 1)}\"";
                int valueCount = job.Record.GetNumberValue("values", 0);
                for (int i = 0; i < valueCount; i++)
                {
                    string key = job.Record.GetTextValue(GenerateFieldname(i, "Key"), "");
                    string value = job.Record.GetTextValue(GenerateFieldname(i, "Value"), "");
                    args += " -v " + QuoteArgument(key + "=" + value);
                }

                try
                {
                    Console.WriteLine("[DIALOG] Starte Prozess: " + job.Record.GetTextValue("generatorExe", "") + " " + args);
                    // An exception from the generator run goes to the outer catch, so the job is
                    // neither removed from the list nor deleted.
                    await ScriptRunner.RunScriptAsync(job.Record.GetTextValue("generatorExe", ""), args);
                    
                    // Erfolgreich - erst aus UI entfernen
                    string recordIdToDelete = job.Record.Id;
                    string recordTypToDelete = job.Record.Typ;
                    Console.WriteLine("[DIALOG] Druck erfolgreich für Record " + recordTypToDelete + "/" + recordIdToDelete);
                    
                    // UI-Collection auf dem UI-Thread aktualisieren
                    await Dispatcher.InvokeAsync(() =>
                    {
                        Console.WriteLine("[DIALOG] Remove Printjob");
                        PrintJobs.RemoveAt(0);
                    });
                    
                    // Record nach erfolgreichem Ausdruck löschen
                    try
                    {
                        Console.WriteLine("[DIALOG] Lösche Record " + recordTypToDelete + "/" + recordIdToDelete);
                        // A failed delete is only logged: the job is already gone from the list,
                        // but its record remains stored and is loaded again the next time a new
                        // window is created.
                        await Database.Database.DeleteRecord(job.Record);
                        Console.WriteLine($"[DIALOG] Record {recordTypToDelete}/{recordIdToDelete} gelöscht (Id nach Call='{job.Record.Id}')");
                    }
                    catch (Exception deleteEx)
                    {
                        Console.WriteLine($"[DIALOG] FEHLER beim Löschen von Record {recordTypToDelete}/{recordIdToDelete}: {deleteEx.GetType().Name}: {deleteEx.Message}");
                        Console.WriteLine(deleteEx.StackTrace);
                    }
                }
                catch (Exception ex)
                {
                    string errorMessage = "Fehler: " + ex.Message;
                    Console.WriteLine($"[DIALOG] Exception gefangen: {errorMessage}");
                    // Fehler - 5 Sekunden anzeigen
                    await Dispatcher.InvokeAsync(() =>
                    {
                        job.State = errorMessage;
                        job.Record.SetValue("state", errorMessage);
                        // Created is reset to the time of the failure, and the error text replaces
                        // the state both on screen and in the stored record.
                        job.Record.SetValue("Created", System.DateTime.Now);
                    });
                    await Database.Database.SaveRecord(job.Record);
                    // The error stays visible for 5 seconds before the finally block retries.
                    await Task.Delay(5000);
                }
            }
            finally
            {
                // Cleared before the recursive call, so that call is not rejected by its own
                // guard.
                _isProcessing = false;
                if (PrintJobs.Count > 0)
                {
                    // Each pass handles one job and recurses while jobs remain.
                    await StartPrintJobs();
                }
            }
        }
    }

    /// <summary>
    /// Display wrapper around a PrintJob record; the text properties are copied from the record
    /// once at construction, and changing them does not write back to it.
    /// </summary>
    public class PrintjobViewModel : INotifyPropertyChanged
    {
        private string _created;
        public ObservableCollection<int> Werte { get; } = [];
        private string _jobName;
        private string _printerName;
        private string _state;
        private Record _record;

        public PrintjobViewModel(Record record)
        {
            this._record = record;
            this._jobName = this._record.GetTextValue("jobName", "");
            this._created = this._record.GetTextValue("Created", "");
            this._printerName = this._record.GetTextValue("printerName", "");
            this._state = this._record.GetTextValue("state", "");
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged(string name) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public string Created
        {
            get => _created; set
            {
                _created = value; OnPropertyChanged(nameof(Created));
            }
        }

        public string PrinterName
        {
            get => _printerName;
            set
            {
                _printerName = value; OnPropertyChanged(nameof(PrinterName));
            }
        }
        public string JobName
        {
            get => _jobName;
            set
            {
                _jobName = value; OnPropertyChanged(nameof(JobName));
            }
        }

        public string State
        {
            get => _state;
            set
            {
                _state = value; OnPropertyChanged(nameof(State));
            }
        }

        public Record Record => _record;
    }

}
