/*
 * Copies the serial port names the system reports into a new list.
 */
using System.IO.Ports;

namespace Shared.Zentralen
{
    public class COMTool
    {
        public static List<string> GetRegisteredComInterfaces()
        {
            List<string> ret = new();
            foreach (var com in SerialPort.GetPortNames())
            {
                ret.Add(com);
            }
            return ret;
        }
    }
}
