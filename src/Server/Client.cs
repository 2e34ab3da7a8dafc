/*
 * Console test client that connects to a Lidgren server and prints whatever arrives. A background
 * thread polls the shared NetClient and writes status changes and string data to the console,
 * while the main thread waits on keyboard input and sends a disconnect for each character read.
 */
using Lidgren.Network;
using System;
using System.Threading;

namespace PizzasPlease.Server
{
	class Client
	{
		NetClient client;

		public void Run(string ip = "192.168.1.159", int port = 12345)
		{
			// Lidgren peers only connect when their application identifiers match, so this string
			// has to equal the one the server uses.
			NetPeerConfiguration config = new NetPeerConfiguration("PizzasPlease");
			client = new NetClient(config);
			client.Start();

			// The address and port come from the command line, or these defaults.
			client.Connect(ip, port);

			// The thread reads the client field, which is assigned above, before it starts.
			Thread messageLoop = new Thread(MessageLoop);
			messageLoop.Start();

			while(true)
			{
				// Blocks for one character of input; each character read sends a disconnect.
				Console.Read();
				client.Disconnect("bye");
			}
		}

		void MessageLoop()
		{
			Console.Write("thread started");
			NetIncomingMessage im;
			while (true)
			{
				// ReadMessage returns null when the queue is empty, so the outer loop polls
				// continuously without waiting.
				while ((im = client.ReadMessage()) != null)
				{
					switch (im.MessageType)
					{
						case NetIncomingMessageType.StatusChanged:
							Console.WriteLine(im.SenderConnection.Status);
							break;
						case NetIncomingMessageType.Data:
							Console.WriteLine(im.ReadString());
							break;
						case NetIncomingMessageType.DebugMessage:
							break;
						default:
							Console.WriteLine("unhandled message with type: "
								+ im.MessageType);
							break;
					}
				}
			}
		}
	}
}
