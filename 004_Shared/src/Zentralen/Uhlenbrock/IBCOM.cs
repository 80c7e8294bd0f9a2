/*
 * Connects to a LocoNet command station over a serial port, using the frame handling from
 * LocoNetProtocol. Create builds the object from a settings record. Start opens the port at 115200
 * baud, 8N1, hooks the receive handler, switches track power on and loads the active slots.
 * Incoming bytes go to ProcessReceivedData, and outgoing frames leave through SendRawData. Track
 * feedback updates the cab window on the UI thread and is then passed to the base class. Dispose
 * and the finalizer both unhook the handler and close, dispose and null the port.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Controls;
using Shared.Database;
using Shared.Form;
using Shared.Settings;
using Shared.Zentralen.Events;

namespace Shared.Zentralen.Uhlenbrock
{
    public class IBCOM : LocoNetProtocol, IZentraleSpecific<IBCOM>, IZentrale
    {
        private SerialPort? _serialPort;
        private string _portName = "COM3";
        private int _baudRate = 115200;

        private Record _settings;

        /// <summary>
        /// The constructor is private, so Create is the only entry point. If no COMPort value is
        /// stored, the port stays COM3.
        /// </summary>
        private IBCOM(Record settings)
        {
            _settings = settings;
            // The config form stores the chosen port as COMPort.
            _portName = _settings.GetTextValue("COMPort", _portName);
        }

        public static IBCOM Create(Record settings)
        {
            return new IBCOM(settings);
        }

        /// <summary>
        /// PowerOff runs first, while the port may still be open. If it throws, the catch skips the
        /// port cleanup below.
        /// </summary>
        ~IBCOM()
		{
	        try
	        {
		        PowerOff();
		        
		        if (_serialPort != null)
		        {
			        _serialPort.DataReceived -= SerialPortOnDataReceived;
			        if (_serialPort.IsOpen) _serialPort.Close();
			        _serialPort.Dispose();
			        _serialPort = null;
		        }
	        }
	        catch
	        {
		        // ignorieren, weil Finalizer
	        }
		}

        public Task<bool> Stop()
        {
            return Task.FromResult(false);
        }
        public string GetId()
        {
            return "IBCOM";
        }

        #region Interface Implementation

        public event Action<int, bool>? TrackFeedbackReceived;
        public event EventHandler<bool>? ConnectionStateChange;
        /// <summary>
        /// The IZentrale version of this event discards subscribers. Only the public event with
        /// the same name can be subscribed to, through an IBCOM reference.
        /// </summary>
        event EventHandler<ConnectionStateChangeArgs>? IZentrale.ConnectionStateChange
        {
            add { }
            remove { }
        }

        public void BuildConfigForm(Panel panel)
        {
            Helper.GetInstance().AddDropdownField(panel, "COM-Port", "COMPort", COMTool.GetRegisteredComInterfaces());
        }

        

        public async Task<bool> Start()
        {
            // A second Start on an open port returns false without creating another port or adding
            // a second handler.
            if (_serialPort != null && _serialPort.IsOpen)
                return false;
            
            _serialPort = new SerialPort(_portName, _baudRate, Parity.None, 8, StopBits.One)
            {
                Handshake = Handshake.None
            };

            // The handler is attached before Open, so bytes that arrive right after opening
            // already have a reader.
            _serialPort.DataReceived += SerialPortOnDataReceived;

            _serialPort.Open();
            PowerOn();

            // Waits 500 ms after PowerOn before the slots are queried.
            await Task.Delay(500); 

            await LoadAllActiveSlots();

            return true;
        }
       
        #endregion

        #region Serial Communication Methods

        protected override void SendRawData(byte[] frame)
        {
            // Sending before Start or after Dispose throws instead of writing to a missing port.
            if (_serialPort == null || !_serialPort.IsOpen)
                throw new InvalidOperationException("Serielle Verbindung zur IBCOM ist nicht geöffnet.");

            _serialPort.Write(frame, 0, frame.Length);
        }

        private void SerialPortOnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (_serialPort == null)
                return;

            // Only the bytes buffered now are read, so one frame can be split across two events.
            // Each chunk is passed on as it is.
            int toRead = _serialPort.BytesToRead;
            if (toRead <= 0) return;

            var buf = new byte[toRead];
            _serialPort.Read(buf, 0, toRead);

            ProcessReceivedData(buf);
        }

        protected override void OnTrackFeedback(int contactAddress, bool isOccupied)
        {
            // Feedback arrives on the serial port's thread: the cab window is made and updated on the UI thread.
            EventHelper.InvokeOnUIThread(() => Control.GetInstance(this).SetSensorStatus(contactAddress, isOccupied));
            base.OnTrackFeedback(contactAddress, isOccupied);
        }

        #endregion

        #region Public IBCOM Methods

        public override void Dispose()
        {
	        // The base cleanup runs only while the port is still open. The port is then released
	        // in any state and set to null, so a later Start builds a new one.
	        if (_serialPort != null && _serialPort.IsOpen)
		        base.Dispose();
            
	        if (_serialPort != null)
	        {
		        _serialPort.DataReceived -= SerialPortOnDataReceived;
		        if (_serialPort.IsOpen) _serialPort.Close();
		        _serialPort.Dispose();
		        _serialPort = null;
	        }
        }

        #endregion
    }
}
