/*
 * Keeps a TCP link to a device at Address and Port and exchanges text messages with it in
 * windows-1250. Connect pings the host, opens a TcpClient and stores its NetworkStream, which
 * WriteData and ReadByteData then share. WriteData reconnects when needed, drops any unread
 * incoming bytes and sends the message, while ReadByteData collects reply bytes until the text
 * "</packet>" appears. Opening and closing raise PortStatusChangedEvent, and read or write
 * failures are caught so callers get false or an empty array.
 */
namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Connector
{
	using Brarovo.Front.Api.NovitusCashRegisterPlugin.Extension;
	using System;
	using System.IO;
	using System.Net;
	using System.Net.NetworkInformation;
	using System.Net.Sockets;
	using System.Reflection;
	using System.Text;

	[Obfuscation(Feature = "preserve-name-binding")]
	internal class ComEthernet
	{
		private const int MINIMUM_TIMEOUT = 8000;
		private TcpClient clientSocket;
		private NetworkStream netStream;

		private const string Windows1250Codepage = "windows-1250";
		/// <summary>
		/// Writing and reading both use this encoding, so one character always maps to one byte in
		/// each direction.
		/// </summary>
		private static readonly Encoding EncodingWindows1250 = Encoding.GetEncoding(Windows1250Codepage);

		/// <summary>
		/// TcpClient.Connected reports the state as of the last socket operation, so a dropped peer
		/// may still show as connected until the next read or write.
		/// </summary>
		public bool Connected => this.clientSocket != null && this.clientSocket.Connected;

		internal ComEthernet(string address, int port) : this()
		{			
			this.Port = port;
			this.Address = address;
		}

		internal ComEthernet()
		{
		}

		// Номер порта
		internal int Port { get; set; } = 6001;

		// Адрес
		internal string Address { get; set; } = string.Empty;

		// Событие изменения статуса порта
		/// <summary>
		/// Event that is raised when the port is opened or closed
		/// </summary>
		internal event PortStatusEventHandler PortStatusChangedEvent
		{
			add { lock (this.portStatusChangedEventLock) { this.portStatusChangedEvent += value; } }
			remove { lock (this.portStatusChangedEventLock) { this.portStatusChangedEvent -= value; } }
		}
		private readonly object portStatusChangedEventLock = new object();
		private PortStatusEventHandler portStatusChangedEvent;

		// Вызов события изменения статуса порта
		/// <summary>
		/// Raise event PortStatusChangedEvent
		/// </summary>
		protected virtual void OnPortStatusChangedEvent(PortStatusEventArgs e)
		{
			PortStatusEventHandler handler;
			lock (this.portStatusChangedEventLock)
			{
				// The handler is copied under the lock and called outside it, so handlers never
				// run while the lock is held.
				handler = this.portStatusChangedEvent;
			}
			handler?.Invoke(this, e);
		}

		internal bool Connect(string address, int port)
		{
			this.Address = address;
			this.Port = port;
			return this.Connect();
		}

		// Открытие порта
		internal bool Connect()
		{
			PluginLog.DebugInfo(PluginContext.Log, "ComEthernet.Connect Begin");
			bool retFlag = false;
			this.clientSocket = new TcpClient();

			if (this.clientSocket.Connected)
			{
				retFlag = true;
				PluginLog.DebugInfo(PluginContext.Log, $"ComEthernet.Connect End with result {retFlag}");
				return retFlag;
			}

			try
			{
				// IPAddress.Parse accepts only a literal IP, so a host name throws here and
				// Connect returns false.
				IPAddress ipAddress = IPAddress.Parse(this.Address);

				using(var pingSender = new Ping())
				{
					// A TCP connection is tried only after a successful ping reply, and any other
					// status returns false without raising the event.
					var reply = pingSender.Send(ipAddress);
					if (reply != null && reply.Status == IPStatus.Success)
					{
						this.clientSocket.Connect(ipAddress, this.Port);
						this.netStream = this.clientSocket.GetStream();
						retFlag = true;
						this.OnPortStatusChangedEvent(new PortStatusEventArgs(PortStatusEventArgs.StatusType.Opened));
					}
				}
			}
			catch(Exception ex)
			{
				PluginLog.DebugError(PluginContext.Log, ex);
			}

			PluginLog.DebugInfo(PluginContext.Log, $"ComEthernet.Connect End with result {retFlag}");
			
			return retFlag;
		}

		// Закрытие порта
		internal bool CloseConnection()
		{
			bool retFlag = false;
			PluginLog.DebugInfo(PluginContext.Log, "ComEthernet.CloseConnection Begin");
			try
			{
				// If Connect was never called, clientSocket is null and the exception is caught,
				// so the method returns false.
				if(this.clientSocket.Connected)
				{
					this.clientSocket.Close();
				}
				retFlag = true;
				this.OnPortStatusChangedEvent(new PortStatusEventArgs(PortStatusEventArgs.StatusType.Closed));
			}
			catch(Exception ex)
			{
				PluginLog.DebugError(PluginContext.Log, ex);
			}

			PluginLog.DebugInfo(PluginContext.Log, $"ComEthernet.CloseConnection End with result {retFlag}");
			
			return retFlag;
		}    

		internal bool WriteData(string msg)
		{
			if(!this.Connected)
			{
				// If reconnecting fails, the stream access below throws and the catch returns
				// false.
				this.Connect();
			}

			try
			{
				if(string.IsNullOrEmpty(msg))
				{
					throw new ArgumentException($"Message cannot be null or empty");
				}

				// Bytes left over from an earlier exchange are discarded, so the next ReadByteData
				// sees only the reply to this message.
				while(this.netStream.DataAvailable)
				{
					this.netStream.ReadByte();
				}

				byte[] data = EncodingWindows1250.GetBytes(msg);
				this.netStream.Write(data, 0, data.Length);

				return true;
			}
			catch(Exception ex)
			{
				PluginLog.DebugError(PluginContext.Log, ex);
				return false;
			}
		}

		internal bool DataAvilble()
		{
			return this.Connected && this.netStream != null && this.netStream.DataAvailable;
		}

		internal byte[] ReadByteData(int timeout)
		{
			try
			{
				using(MemoryStream memoryStream = new MemoryStream())
				{
					// Define the size of the buffer as 2Kb
					byte[] buffer = new byte[0x800];
					// The timeout is in milliseconds, and a read that times out throws, which the
					// catch turns into an empty result.
					this.netStream.ReadTimeout = timeout; // Set the timeout value of the reading
					int bytesRead;
					do
					{

						bytesRead = this.netStream.Read(buffer, 0, buffer.Length);
						if (bytesRead == 0)
						{
							// A zero-byte read means the peer closed the stream, so the bytes
							// gathered so far are dropped and an empty array is returned.
							break;
						}
						memoryStream.Write(buffer, 0, bytesRead);

						//Checking if the end of the packet was received (in all bytes read so far,
						//as the end tag may be split across two reads)
						if ((EncodingWindows1250
							.GetString(memoryStream.GetBuffer(), 0, (int)memoryStream.Length))
							.Contains("</packet>"))
						{
							return memoryStream.ToArray();
						}

					} while (true);
				}
			}
			catch (SocketException e)
			{
				Console.WriteLine("SocketException: " + e.Message);
			}
			catch (Exception e)
			{
				Console.WriteLine("Exception: " + e.Message);
			}
			return Array.Empty<byte>();
		}

		// Вывод в лог данных
		private void LogByte(byte[] data)
		{
			if (data == null) return;
			var logData = string.Empty;
			for (var i = 0; i < data.Length; i++)
			{
				// Each byte becomes two uppercase hex digits in brackets, for example bytes 0x1B
				// and 0x50 give "[1B][50]".
				logData += "[" + data[i].ToString("X2") + "]";
			}
			PluginLog.DebugInfo(PluginContext.Log, "ComEthernet.WriteData Begin with data " + logData);
		}

	}
}
