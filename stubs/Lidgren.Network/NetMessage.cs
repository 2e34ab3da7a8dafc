// Stand-in for the Lidgren networking library, which NuGet does not serve here: the message
// types and enums that the game calls, written from its callers.
using System.IO;

namespace Lidgren.Network
{
	public enum NetDeliveryMethod
	{
		ReliableOrdered
	}

	public enum NetIncomingMessageType
	{
		StatusChanged,
		Data,
		DebugMessage
	}

	public enum NetConnectionStatus
	{
		None,
		InitiatedConnect,
		Connected,
		Disconnected
	}

	/// <summary>
	/// Values written in order; the receiver reads them back in the same order.
	/// </summary>
	public class NetOutgoingMessage
	{
		readonly MemoryStream buffer = new MemoryStream();
		readonly BinaryWriter writer;

		internal NetOutgoingMessage()
		{
			writer = new BinaryWriter(buffer);
		}

		public void Write(int value) { writer.Write(value); }
		public void Write(float value) { writer.Write(value); }
		public void Write(string value) { writer.Write(value ?? ""); }

		internal byte[] ToArray()
		{
			writer.Flush();
			return buffer.ToArray();
		}
	}

	public class NetIncomingMessage
	{
		readonly BinaryReader reader;

		public NetIncomingMessageType MessageType { get; }
		public NetConnection SenderConnection { get; }
		/// <summary>The status a StatusChanged message reports; the connection shows it once read.</summary>
		internal NetConnectionStatus Status;

		internal NetIncomingMessage(NetIncomingMessageType type, NetConnection sender, byte[] data)
		{
			MessageType = type;
			SenderConnection = sender;
			reader = new BinaryReader(new MemoryStream(data));
		}

		internal static NetIncomingMessage FromText(NetIncomingMessageType type, NetConnection sender, string text)
		{
			return new NetIncomingMessage(type, sender, NetConnection.Text(text));
		}

		public int ReadInt32() { return reader.ReadInt32(); }
		public float ReadFloat() { return reader.ReadSingle(); }
		public string ReadString() { return reader.ReadString(); }

		public int PeekInt32()
		{
			long start = reader.BaseStream.Position;
			int value = reader.ReadInt32();
			reader.BaseStream.Position = start;
			return value;
		}
	}
}
