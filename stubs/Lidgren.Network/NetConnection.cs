// Stand-in for the Lidgren networking library, which NuGet does not serve here: one connection
// over TCP, written from the game's callers. Each frame is a length, a kind and a body.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Lidgren.Network
{
	public class NetConnection
	{
		enum Frame : byte
		{
			Hello,
			Welcome,
			Data,
			Bye
		}

		readonly NetPeer peer;
		readonly string remote;
		readonly object sendLock = new object();
		TcpClient tcp;
		NetworkStream stream;
		volatile bool ready;
		int closed;

		/// <summary>
		/// The status of the last StatusChanged message that the program has read for this connection.
		/// </summary>
		public NetConnectionStatus Status { get; internal set; }

		internal NetConnection(NetPeer peer, string remote)
		{
			this.peer = peer;
			this.remote = remote;
		}

		internal bool IsReady
		{
			get { return ready && Volatile.Read(ref closed) == 0; }
		}

		public void SendMessage(NetOutgoingMessage message, NetDeliveryMethod method, int sequenceChannel)
		{
			if (IsReady)
				Send(Frame.Data, message.ToArray());
		}

		/// <summary>
		/// Client side: opens the socket on its own thread, says hello with the app identifier and
		/// waits for the welcome.
		/// </summary>
		internal void Connect(string host, int port)
		{
			new Thread(() =>
			{
				try
				{
					TcpClient client = new TcpClient();
					client.Connect(host, port);
					Attach(client);
				}
				catch (SocketException e)
				{
					Close("Failed to connect to " + remote + ": " + e.Message, false);
					return;
				}
				Send(Frame.Hello, Text(peer.AppIdentifier));
				ReadLoop();
			}) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Server side: waits for the hello of a socket that the listener took.
		/// </summary>
		internal void Accept(TcpClient client)
		{
			Attach(client);
			new Thread(ReadLoop) { IsBackground = true }.Start();
		}

		void Attach(TcpClient client)
		{
			client.NoDelay = true;
			tcp = client;
			stream = client.GetStream();
		}

		void ReadLoop()
		{
			BinaryReader reader = new BinaryReader(stream);
			try
			{
				while (true)
				{
					int length = reader.ReadInt32();
					Frame kind = (Frame)reader.ReadByte();
					byte[] body = reader.ReadBytes(length);
					if (body.Length < length)
						throw new EndOfStreamException();

					switch (kind)
					{
						case Frame.Hello:
							string app = ReadText(body);
							if (app != peer.AppIdentifier)
							{
								peer.Post(NetIncomingMessage.FromText(NetIncomingMessageType.DebugMessage, this,
									"Refused " + this + ": wrong application identifier " + app));
								Send(Frame.Bye, Text("Wrong application identifier"));
								Close("Wrong application identifier", false);
								return;
							}
							ready = true;
							Send(Frame.Welcome, new byte[0]);
							peer.Connected(this);
							break;
						case Frame.Welcome:
							ready = true;
							peer.Connected(this);
							break;
						case Frame.Data:
							if (ready)
								peer.Post(new NetIncomingMessage(NetIncomingMessageType.Data, this, body));
							break;
						case Frame.Bye:
							Close(ReadText(body), false);
							return;
					}
				}
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException)
			{
				Close("Connection lost", false);
			}
		}

		/// <summary>
		/// Ends the connection once; sayBye tells the other end the reason first.
		/// </summary>
		internal void Close(string reason, bool sayBye)
		{
			if (Interlocked.Exchange(ref closed, 1) == 1)
				return;
			bool wasReady = ready;
			if (sayBye && wasReady)
				Send(Frame.Bye, Text(reason));
			ready = false;
			if (tcp != null)
				tcp.Close();
			peer.Dropped(this, reason, wasReady);
		}

		void Send(Frame kind, byte[] body)
		{
			byte[] frame = new byte[5 + body.Length];
			BitConverter.TryWriteBytes(new Span<byte>(frame, 0, 4), body.Length);
			frame[4] = (byte)kind;
			body.CopyTo(frame, 5);
			lock (sendLock)
			{
				try
				{
					stream.Write(frame, 0, frame.Length);
				}
				catch (Exception e) when (e is IOException || e is ObjectDisposedException)
				{
					// The read loop reports the lost connection.
				}
			}
		}

		internal static byte[] Text(string text)
		{
			NetOutgoingMessage body = new NetOutgoingMessage();
			body.Write(text);
			return body.ToArray();
		}

		static string ReadText(byte[] body)
		{
			return new BinaryReader(new MemoryStream(body)).ReadString();
		}

		public override string ToString()
		{
			return "[NetConnection to " + remote + "]";
		}
	}
}
