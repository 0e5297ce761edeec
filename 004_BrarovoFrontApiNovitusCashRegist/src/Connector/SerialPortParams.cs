/*
 * Holds RS-232 settings for a port as plain read-write properties: baud rate, data bits, parity,
 * stop bits, flow control, RTS, DTR and port name. A SerialDefaultSettings preset can fill them at
 * construction. Otherwise the field initializers apply: 59600 baud, 8 data bits, an empty port
 * name and false RTS and DTR, while the enum-typed fields start at their zero value. No setter
 * checks its input, so any value assigned is stored as it is.
 */
using System;
using RJCP.IO.Ports;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Connector
{
    public class SerialPortParams
    {
        /// <summary>
        /// Parity Bits
        /// </summary>
        private Parity _parity;

        /// <summary>
        /// Stop Bits
        /// </summary>
        private StopBits _stopBits;

        /// <summary>
        /// Data Flow Control Type
        /// </summary>
        private Handshake _handshake;

        /// <summary>
        /// Request To Send
        /// </summary>
        private bool _rts;

        /// <summary>
        /// Data Terminal Ready
        /// </summary>
        private bool _dtr;

        /// <summary>
        /// Transmission Speed
        /// </summary>
        private int _baudRate = 59600;

        /// <summary>
        /// Data Bits
        /// </summary>
        private int _dataBits = 8;

        /// <summary>
        /// COM Port Name
        /// </summary>
        private string _portName = string.Empty;

        /// <summary>
        /// Leaves every field at its initializer, so a new instance has 59600 baud, 8 data bits, an
        /// empty port name and both line flags false.
        /// </summary>
        public SerialPortParams()
        {

        }

        /// <summary>
        /// Chains to the parameterless constructor first. No preset assigns the port name, so it
        /// stays the empty string from its initializer.
        /// </summary>
        public SerialPortParams(SerialDefaultSettings rs232Settings) : this()
        {
            // Manual, or any value not listed, matches no case. The fields then keep their
            // initializer values, for example 59600 baud and 8 data bits.
            switch (rs232Settings)
            {
                case SerialDefaultSettings.Default_1:

                    _baudRate = 59600;
                    _dataBits = 8; //databits
                    _parity = Parity.None; //parity
                    _stopBits = StopBits.One; //stopbits
                    _handshake = Handshake.None; //flow control
                    _rts = false;
                    _dtr = false;

                    break;

                // Default_2 is the only preset with different values: 19200 baud, 7 data bits, odd
                // parity and RTS raised.
                case SerialDefaultSettings.Default_2:

                    _baudRate = 19200;
                    _dataBits = 7; //databits
                    _parity = Parity.Odd; //parity
                    _stopBits = StopBits.One; //stopbits
                    _handshake = Handshake.None; //flow control
                    _rts = true;
                    _dtr = false;

                    break;

                // Default_3 sets exactly the same values as Default_1.
                case SerialDefaultSettings.Default_3:

                    _baudRate = 59600;
                    _dataBits = 8; //databits
                    _parity = Parity.None; //parity
                    _stopBits = StopBits.One; //stopbits
                    _handshake = Handshake.None; //flow control
                    _rts = false;
                    _dtr = false;

                    break;

            }

        }

        public int BaudRate
        {
            get
            {
                return _baudRate;
            }
            set
            {
                _baudRate = value;
            }
        }

        public Parity Parity
        {
            get
            {
                return _parity;
            }
            set
            {
                _parity = value;
            }
        }

        public StopBits StopBits
        {
            get
            {
                return _stopBits;
            }
            set
            {
                _stopBits = value;
            }
        }

        public int DataBits
        {
            get
            {
                return _dataBits;
            }
            set
            {
                _dataBits = value;
            }
        }

        /// <summary>
        /// No preset sets this value, so it stays an empty string until it is assigned here.
        /// </summary>
        public string PortName
        {
            get
            {
                return _portName;
            }
            set
            {
                _portName = value;
            }
        }

        public Handshake HandshakeProp
        {
            get
            {
                return _handshake;
            }
            set
            {
                _handshake = value;
            }
        }

        public bool Dtr
        {
            get
            {
                return _dtr;
            }
            set
            {
                _dtr = value;
            }
        }

        public bool Rts
        {
            get
            {
                return _rts;
            }
            set
            {
                _rts = value;
            }
        }

    }

    /// <summary>
    /// Presets read by the SerialPortParams constructor. Manual has no case there, so choosing it
    /// leaves the initializer values in place.
    /// </summary>
    public enum SerialDefaultSettings
    {
        Default_1 = 0x01,       /* COM 1 Port Default Setting */
        Default_2 = 0x02,       /* COM 2 Port Default Setting */
        Default_3 = 0x03,       /* COM 3 Port Default Setting */
        Manual = 0x63,          /* User defined */

    }

}
