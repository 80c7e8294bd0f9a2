/*
 * Carries LocoNet traffic over a serial port, with the protocol work done by the base class. The
 * settings record supplies port name and baud rate. Start opens the port (8 data bits, no parity,
 * one stop bit, no handshake), reports the connection on the UI thread, powers on, waits 500 ms
 * and loads the active slots. Outgoing bytes reach the port through SendRawData, and incoming
 * bytes arrive on the DataReceived callback and go to ProcessReceivedData. Stop detaches that
 * callback, closes and disposes the port, and reports the disconnect; Dispose and the finalizer
 * both end in Stop.
 */
using System.Diagnostics;
using System.IO.Ports;
using System.Windows.Controls;
using Shared.Database;
using Shared.Form;

namespace Shared.Zentralen.Uhlenbrock
{
    public class LocoNetSerial : LocoNetProtocol, IZentraleSpecific<LocoNetSerial>
    {
        private SerialPort? _serialPort;
        private Record _settings;

        private string _portName = "";
        private int _baudRate = 115200;

        private const string SettingsCOMPort = "COMPort";
        private const string SettingsBaud = "Baud";
        private const string SettingsDebug = "Debug";

        public event EventHandler<Zentralen.Events.ConnectionStateChangeArgs>? ConnectionStateChange;

        /// <summary>
        /// Private, so instances come only from Create; a missing setting falls back to "COM3" and
        /// 115200 baud.
        /// </summary>
        private LocoNetSerial(Record settings)
        {
            _settings = settings;
            _portName = _settings.GetTextValue(SettingsCOMPort, "COM3");
            _baudRate = _settings.GetNumberValue(SettingsBaud, 115200);

            Control.GetInstance(this).Show();
        }

        ~LocoNetSerial()
        {
            try
            {
                Dispose();
            }
            catch { }
        }

        public static LocoNetSerial Create(Record settings)
        {
            return new LocoNetSerial(settings);
        }

        public string GetId()
        {
            return "LocoNetSerial";
        }

        public void BuildConfigForm(Panel panel)
        {
            Helper.GetInstance().AddDropdownField(panel, "COM-Port", SettingsCOMPort, COMTool.GetRegisteredComInterfaces());
            Helper.GetInstance().AddTextField(panel, SettingsBaud, SettingsBaud);
            Helper.GetInstance().AddCheckBoxField(panel, SettingsDebug, SettingsDebug);
        }

        /// <summary>
        /// Returns false without reopening if a port is already open; an exception from Open,
        /// PowerOn or the slot load is logged and also yields false.
        /// </summary>
        public async Task<bool> Start()
        {
            if (_serialPort != null && _serialPort.IsOpen)
            {
                return false;
            }

            _serialPort = new SerialPort(_portName, _baudRate, Parity.None, 8, StopBits.One)
            {
                Handshake = Handshake.None
            };
            // The handler is attached before Open so that no bytes arriving right after opening
            // are missed.
            _serialPort.DataReceived += SerialPortOnDataReceived;

            try
            {
                _serialPort.Open();
                EventHelper.InvokeOnUIThread(() =>
                {
                    ConnectionStateChange?.Invoke(this, new Zentralen.Events.ConnectionStateChangeArgs(true));
                });

                PowerOn();

                // Warte kurz, damit die Zentrale initialisiert ist
                await Task.Delay(500);

                // Lade die Geschwindigkeiten aller aktiven Loks mittels OPC_LOCO_ADR
                // (zentralenunabhängig - funktioniert auch bei LocoNet-Zentralen)
                await LoadAllActiveSlots();

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException(this, ex);
                return false;
            }
        }

        public async Task<bool> Stop()
        {
            if (_serialPort != null)
            {
                _serialPort.DataReceived -= SerialPortOnDataReceived;
                if (_serialPort.IsOpen)
                {
                    _serialPort.Close();
                }
                _serialPort.Dispose();
                _serialPort = null;
                EventHelper.InvokeOnUIThread(() =>
                {
                    ConnectionStateChange?.Invoke(this, new Zentralen.Events.ConnectionStateChangeArgs(false));
                });
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the whole buffer in one call; while no port is open the data is dropped without
        /// error.
        /// </summary>
        protected override void SendRawData(byte[] data)
        {
            if (_serialPort != null && _serialPort.IsOpen)
            {
                _serialPort.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Reads whatever the driver has buffered at this moment, so chunk boundaries follow the
        /// driver's buffering and not LocoNet message boundaries.
        /// </summary>
        private void SerialPortOnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Copied to a local so that Stop nulling the field during this callback cannot cause a
            // null dereference between the check and the read.
            var port = _serialPort;
            if (port == null || !port.IsOpen)
                return;

            byte[] buffer;
            try
            {
                int bytesToRead = port.BytesToRead;
                if (bytesToRead == 0)
                    return;

                buffer = new byte[bytesToRead];
                port.Read(buffer, 0, bytesToRead);
            }
            catch (InvalidOperationException)
            {
                // Port was closed or disposed by Stop while this callback was running.
                return;
            }
            // Called outside the try, so an InvalidOperationException from processing is not
            // mistaken for a closed port and silently dropped.
            ProcessReceivedData(buffer);
        }

        /// <summary>
        /// Stop contains no await, so it finishes synchronously and this async void method has
        /// closed the port by the time it returns.
        /// </summary>
        public override async void Dispose()
        {
            base.Dispose();
            await Stop();
        }
    }
}
