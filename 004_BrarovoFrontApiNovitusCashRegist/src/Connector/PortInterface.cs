using System;
using System.Linq;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Enums;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Extension;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Connector
{
    /// <summary>
    /// Puts one serial and one network driver behind a single API. The connector type set by the
    /// last Open decides which driver every later call uses.
    /// </summary>
    public class PortInterface: MarshalByRefObject
    {
        /// <summary>
        /// RS232 Port Driver
        /// </summary>
        private ComSerial _serialport;

        private ComEthernet _ethport;

        /// <summary>
        /// Defines which interface serial or Ethernet
        /// </summary>
        public ConnectorTypeEnum CurrentConnectorType { get; private set; }

        /// <summary>
        /// Returns the status of whether the port is opened
        /// </summary>
        public bool PortIsOpened { get; private set; }

        /// <summary>
        /// Current Port Interface
        /// </summary>
        private string currentInterface = string.Empty;

        /// <summary>
        /// Opens the communication port with the specified in the parameter properties when the 
        /// interface is RS232. 
        /// </summary>
        /// <param name="connectorType">Connector Type (RS232 or Ethernet)</param>
        /// <param name="openParams">port parameters (RS-232, Ethernet)</param>
        /// <returns>False Open unsuccessful True Open successfully</returns>
        public bool Open(ConnectorTypeEnum connectorType, params object[] openParams)
        {
            PluginLog.StartMethod(PluginContext.Log, "PortInterface.Open Begin");

            var portOpenResult = false;
            // The type is stored before the parameters are checked, so a failed Open still
            // switches later calls to the new driver.
            CurrentConnectorType = connectorType;

            switch (CurrentConnectorType)
            {
                case ConnectorTypeEnum.RS232:

                    // Serial needs eight positional parameters. Null or fewer throws before any
                    // port is touched.
                    if (openParams == null || openParams.Length < 8)
                    {
                        throw new ArgumentNullException();
                    }

                    // The driver is created once and reused by every later Open.
                    if (_serialport == null)
                    {
                        _serialport = new ComSerial();
                    }

                    // Index layout: 0 and 1 ints, 2 handshake, 3 parity, 4 port name, 5 stop bits,
                    // 6 and 7 booleans. A boxed value of another type, such as a long at 0, throws
                    // InvalidCastException.
                    PortIsOpened = _serialport.OpenPort((int) openParams[0], (int) openParams[1], (RJCP.IO.Ports.StopBits) openParams[5], (RJCP.IO.Ports.Parity) openParams[3], (string) openParams[4], (RJCP.IO.Ports.Handshake) openParams[2], (bool) openParams[6], (bool) openParams[7]);

                    // The result mirrors PortIsOpened, so a failed open leaves writes refused.
                    portOpenResult = PortIsOpened;

                    // The port name is kept only for the log line below.
                    currentInterface = _serialport.PortName;

                    break;

                case ConnectorTypeEnum.Ethernet:

                    // Needs five positional parameters, as index 4 is read below.
                    if (openParams == null || openParams.Length < 5)
                    {
                        throw new ArgumentNullException();
                    }

                    if (_ethport == null)
                    {
                        _ethport = new ComEthernet();
                    }

                    // Takes the address string from index 4 and the port number from index 0.
                    PortIsOpened = _ethport.Connect((string) openParams[4], (int) openParams[0]);

                    portOpenResult = PortIsOpened;

                    currentInterface = _ethport.Address;

                    break;

            }

            PluginLog.FinishMethod(PluginContext.Log,
                string.Format("PortInterface.Open -> {0}, Port: {1} -> End with result {2}", CurrentConnectorType, currentInterface, portOpenResult));

            return portOpenResult;
        }


        /// <summary>
        /// Sends data to the communication driver of the port specified in the parameters
        /// </summary>
        /// <param name="str"></param>
        public void WriteStr(string str)
        {
            // Writes are refused until Open succeeds, and again after Close.
            if (!PortIsOpened)
            {
                throw new InvalidOperationException("Port Open Error");
            }

            switch (CurrentConnectorType)
            {
                case ConnectorTypeEnum.RS232:

                    if (_serialport == null)
                    {
                        throw new ArgumentNullException();
                    }

                    _serialport.WriteData(str);
                    break;

                case ConnectorTypeEnum.Ethernet:

                    if (_ethport == null)
                    {
                        throw new ArgumentNullException();
                    }

                    // The network driver reports a failed write by its result, not by an exception.
                    if (!_ethport.WriteData(str))
                    {
                        throw new InvalidOperationException("Port Write Error");
                    }
                    break;

            }

        }

        /// <summary>
        /// Checks for incoming data on the current port
        /// </summary>
        /// <returns>False There is no data on the connection, True There is data on the connection</returns>

        public bool DataAvailble()
        {
            return CurrentConnectorType == ConnectorTypeEnum.Ethernet ? _ethport.DataAvilble() : _serialport.DataAvilble();
        }

        /// <summary>
        /// Reads incoming byte data from the port
        /// </summary>
        /// <param name="timeout">Timeout (data waiting time on the line)</param>
        /// <returns>incoming data</returns>
        public byte[] ReadByteData(int timeout)
        {
            byte[] retData = null;

            switch (CurrentConnectorType)
            {
                case ConnectorTypeEnum.RS232:

                    if (_serialport == null)
                    {
                        throw new ArgumentNullException();
                    }

                    retData = _serialport.ReadByteData(timeout);
                    break;

                case ConnectorTypeEnum.Ethernet:

                    if (_ethport == null)
                    {
                        throw new ArgumentNullException();
                    }

                    retData = _ethport.ReadByteData(timeout);
                    break;

            }

            return retData;
        }

        /// <summary>
        /// Closes the communication port.
        /// </summary>
        /// <returns>False Port closing failed, True Port successfully closed</returns>
        public bool Close()
        {
            PluginLog.DebugInfo(PluginContext.Log, "PortInterface.Close Begin");

            // Stays false if the connector type matches no case.
            var closePortResult = false;

            switch (CurrentConnectorType)
            {
                case ConnectorTypeEnum.RS232:

                    if (_serialport == null)
                    {
                        throw new ArgumentNullException();
                    }

                    closePortResult = _serialport.ClosePort();
                    // The flag is cleared whatever ClosePort returns, so a failed close still
                    // blocks writes.
                    PortIsOpened = false;
                    break;

                case ConnectorTypeEnum.Ethernet:

                    if (_ethport == null)
                    {
                        throw new ArgumentNullException();
                    }

                    closePortResult = _ethport.CloseConnection();
                    // Cleared regardless of the close result, as on the serial branch.
                    PortIsOpened = false;

                    break;

            }

            PluginLog.DebugInfo(PluginContext.Log, $"PortInterface.Close End with result {closePortResult}");
            return closePortResult;
        }

        /// <summary>
        /// To pull out part of the array
        /// </summary>
        /// <param name="inputArray">Input Array</param>
        /// <param name="startIndex">Start index</param>
        /// <param name="length">Length take from start index</param>
        /// <returns>Return array</returns>
        private byte[] GetSubArray(byte[] inputArray, int startIndex, int length)
        {
            // Skip and Take clamp to the array bounds. For example, [1,2,3,4] with start 1 and
            // length 5 gives [2,3,4], and a start past the end gives an empty array.
            return inputArray.Skip(startIndex).Take(length).ToArray();
        }

    }
}
