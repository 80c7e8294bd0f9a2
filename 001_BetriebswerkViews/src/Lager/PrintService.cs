using Shared.Settings;
using Shared.Views.Printservice;
using System.Collections.Generic;

namespace Betriebswerk.Views.Lager
{
    /// <summary>
    /// Prints labels: each job goes to Shared's print queue, which starts the label generator program
    /// with printer, template, copies and values.
    /// </summary>
    public static class PrintService
    {
        /// <summary>
        /// Template of the QR labels of boxes, shelves and vehicles.
        /// </summary>
        public const string QrCodeTemplate = "QRCode.lbx";

        public static void Print(string jobName, string template, Dictionary<string, string> values, int copies = 1)
        {
            Dialog.AddJob(SettingsStore.GetStringValue(LagerModule.Settings_Etikettengenerator),
                SettingsStore.GetStringValue(LagerModule.Settings_Etikettendrucker), template, jobName, values, copies);
        }

        /// <summary>
        /// The QR code holds "Typ#Nummer" (e.g. "Box#12", "Regal#4-3"), the form the scanner flows
        /// read back; the text below it is "Typ Nummer".
        /// </summary>
        public static void PrintQrCode(string typ, string nummer, int copies = 1)
        {
            string code = typ + "#" + nummer;
            Print(code, QrCodeTemplate, new Dictionary<string, string>
            {
                ["QRCode"] = code,
                ["Text"] = typ + " " + nummer
            }, copies);
        }

        public static void PrintQrCode(string typ, int nummer, int copies)
        {
            PrintQrCode(typ, nummer.ToString(), copies);
        }
    }
}
