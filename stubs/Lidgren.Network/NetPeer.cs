// Stand-in for the Lidgren networking library, which NuGet does not serve here: the server and
// client peers over TCP, written from the game's callers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lidgren.Network
{
	public class NetPeerConfiguration
	{
		internal readonly string AppIdentifier;
		public int Port { get; set; }

		public NetPeerConfiguration(string appIdentifier)
		{
			AppIdentifier = appIdentifier;
		}
	}

	/// <summary>
	/// Messages wait in a queue that any thread may read while others send.
	/// </summary>
	public abstract class NetPeer
	{
		readonly ConcurrentQueue<NetIncomingMessage> incoming = new ConcurrentQueue<NetIncomingMessage>();
		internal readonly NetPeerConfiguration Configuration;

		protected NetPeer(NetPeerConfiguration config)
		{
			Configuration = config;
		}

		internal string AppIdentifier
		{
			get { return Configuration.AppIdentifier; }
		}

		public NetOutgoingMessage CreateMessage()
		{
			return new NetOutgoingMessage();
		}

		/// <summary>
		/// Returns null when nothing waits. Reading a StatusChanged message sets its connection's Status.
		/// </summary>
		public NetIncomingMessage ReadMessage()
		{
			NetIncomingMessage message;
			if (!incoming.TryDequeue(out message))
				return null;
			if (message.MessageType == NetIncomingMessageType.StatusChanged)
				message.SenderConnection.Status = message.Status;
			return message;
		}

		internal void Post(NetIncomingMessage message)
		{
			incoming.Enqueue(message);
		}

		internal void PostStatus(NetConnection connection, NetConnectionStatus status, string reason)
		{
			NetIncomingMessage message = NetIncomingMessage.FromText(NetIncomingMessageType.StatusChanged, connection, reason);
			message.Status = status;
			Post(message);
		}

		internal virtual void Connected(NetConnection connection)
		{
			PostStatus(connection, NetConnectionStatus.Connected, "Connected " + connection);
		}

		internal abstract void Dropped(NetConnection connection, string reason, bool wasConnected);
	}

	public class NetServer : NetPeer
	{
		readonly List<NetConnection> connections = new List<NetConnection>();
		TcpListener listener;

		public NetServer(NetPeerConfiguration config) : base(config)
		{
		}

		/// <summary>
		/// Listens on the configured port and takes connections on a background thread.
		/// </summary>
		public void Start()
		{
			listener = new TcpListener(IPAddress.Any, Configuration.Port);
			listener.Start();
			new Thread(AcceptLoop) { IsBackground = true }.Start();
		}

		void AcceptLoop()
		{
			try
			{
				while (true)
				{
					TcpClient client = listener.AcceptTcpClient();
					new NetConnection(this, client.Client.RemoteEndPoint.ToString()).Accept(client);
				}
			}
			catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
			{
				// The listener was stopped.
			}
		}

		internal override void Connected(NetConnection connection)
		{
			lock (connections)
				connections.Add(connection);
			base.Connected(connection);
		}

		internal override void Dropped(NetConnection connection, string reason, bool wasConnected)
		{
			lock (connections)
				connections.Remove(connection);
			if (wasConnected)
				PostStatus(connection, NetConnectionStatus.Disconnected, reason);
		}

		NetConnection[] Connections()
		{
			lock (connections)
				return connections.ToArray();
		}

		/// <summary>
		/// The delivery method is ignored: every message goes as one frame on the connection's TCP
		/// stream, unlike Lidgren, which sends over UDP with the chosen method's reliability and
		/// ordering.
		/// </summary>
		public void SendMessage(NetOutgoingMessage message, NetConnection recipient, NetDeliveryMethod method)
		{
			recipient.SendMessage(message, method, 0);
		}

		public void SendToAll(NetOutgoingMessage message, NetDeliveryMethod method)
		{
			foreach (NetConnection connection in Connections())
				connection.SendMessage(message, method, 0);
		}

		public void Shutdown(string reason)
		{
			listener.Stop();
			foreach (NetConnection connection in Connections())
				connection.Close(reason, true);
		}
	}

	public class NetClient : NetPeer
	{
		NetConnection server;

		public NetClient(NetPeerConfiguration config) : base(config)
		{
		}

		/// <summary>
		/// A client binds nothing: its socket opens in Connect.
		/// </summary>
		public void Start()
		{
		}

		/// <summary>
		/// Works here without Start having run first, unlike Lidgren, whose Connect throws until
		/// Start has been called.
		/// </summary>
		public void Connect(string host, int port)
		{
			server = new NetConnection(this, host + ":" + port);
			PostStatus(server, NetConnectionStatus.InitiatedConnect, "Connecting to " + host + ":" + port);
			server.Connect(host, port);
		}

		/// <summary>
		/// Does nothing when no connection was made.
		/// </summary>
		public void Disconnect(string reason)
		{
			if (server != null)
				server.Close(reason, true);
		}

		public void SendMessage(NetOutgoingMessage message, NetDeliveryMethod method)
		{
			if (server != null)
				server.SendMessage(message, method, 0);
		}

		public int ConnectionsCount
		{
			get { return server != null && server.IsReady ? 1 : 0; }
		}

		public NetConnectionStatus ConnectionStatus
		{
			get { return server == null ? NetConnectionStatus.None : server.Status; }
		}

		internal override void Dropped(NetConnection connection, string reason, bool wasConnected)
		{
			PostStatus(connection, NetConnectionStatus.Disconnected, reason);
		}
	}
}
