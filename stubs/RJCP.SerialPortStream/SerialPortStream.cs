// Stand-in for the RJCP.SerialPortStream library (namespace RJCP.IO.Ports), which no package
// registry here serves: only the members the plug-ins call, handing the work on to
// System.IO.Ports.SerialPort.
using System;
using System.IO;

namespace RJCP.IO.Ports
{
    public enum Parity { None, Odd, Even, Mark, Space }

    public enum StopBits { One, One5, Two }

    public enum Handshake { None, XOn, Rts, RtsXOn }

    public class SerialPortStream : Stream
    {
        private readonly System.IO.Ports.SerialPort _port;

        public SerialPortStream(string port, int baud)
        {
            _port = new System.IO.Ports.SerialPort(port, baud);
        }

        public string PortName { get => _port.PortName; set => _port.PortName = value; }
        public int BaudRate { get => _port.BaudRate; set => _port.BaudRate = value; }
        public int DataBits { get => _port.DataBits; set => _port.DataBits = value; }
        public Parity Parity { get => (Parity)_port.Parity; set => _port.Parity = (System.IO.Ports.Parity)value; }

        public StopBits StopBits
        {
            get => _port.StopBits == System.IO.Ports.StopBits.Two ? StopBits.Two
                : _port.StopBits == System.IO.Ports.StopBits.OnePointFive ? StopBits.One5 : StopBits.One;
            set => _port.StopBits = value == StopBits.Two ? System.IO.Ports.StopBits.Two
                : value == StopBits.One5 ? System.IO.Ports.StopBits.OnePointFive : System.IO.Ports.StopBits.One;
        }

        public Handshake Handshake { get => (Handshake)_port.Handshake; set => _port.Handshake = (System.IO.Ports.Handshake)value; }
        public bool DtrEnable { get => _port.DtrEnable; set => _port.DtrEnable = value; }
        public bool RtsEnable { get => _port.RtsEnable; set => _port.RtsEnable = value; }
        public bool IsOpen => _port.IsOpen;
        public int BytesToRead => _port.BytesToRead;
        public override bool CanTimeout => true;
        public override int ReadTimeout { get => _port.ReadTimeout; set => _port.ReadTimeout = value; }
        public override int WriteTimeout { get => _port.WriteTimeout; set => _port.WriteTimeout = value; }
        public override bool CanRead => _port.IsOpen;
        public override bool CanWrite => _port.IsOpen;
        public override bool CanSeek => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public void Open() => _port.Open();
        public void DiscardInBuffer() => _port.DiscardInBuffer();
        public override int Read(byte[] buffer, int offset, int count) => _port.Read(buffer, offset, count);
        public override int ReadByte() => _port.ReadByte();
        public override void Write(byte[] buffer, int offset, int count) => _port.Write(buffer, offset, count);
        public override void WriteByte(byte value) => _port.Write(new[] { value }, 0, 1);
        public override void Flush() => _port.BaseStream.Flush();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Close()
        {
            if (_port.IsOpen) _port.Close();
            base.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _port.Dispose();
            base.Dispose(disposing);
        }
    }
}
