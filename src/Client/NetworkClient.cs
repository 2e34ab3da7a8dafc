/*
 * Wraps a Lidgren NetClient for the game. When built with an address and a non-zero port, Start
 * starts the client, connects and launches MessageLoop on a background thread; otherwise Start
 * does nothing. MessageLoop polls forever, putting data messages on Messages for the game thread
 * and printing status, debug and other messages to the console. SendMessage sends messages
 * reliable and ordered.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

using System.Threading;

using Lidgren.Network;

namespace PizzasPlease.Client
{
    class NetworkClient
    {
        public NetClient Client;
        public ConcurrentQueue<NetIncomingMessage> Messages;

        private string ip;
        private int port;

        private bool haveConnectInfo = false;

        /// <summary>
        /// Connect info counts only when ip is non-null and port is non-zero.
        /// </summary>
        public NetworkClient(string ip = null, int port = 0)
        {
            if (ip != null && port != 0)
            {
                this.ip = ip;
                this.port = port;
                haveConnectInfo = true;
            }
        
            // Lidgren connects only peers with the same app identifier, so the server must use
            // "PizzasPlease" too.
            NetPeerConfiguration config = new NetPeerConfiguration("PizzasPlease");
        

            this.Client = new NetClient(config);
            this.Messages = new ConcurrentQueue<NetIncomingMessage>();

        }

        public void Start()
        {
            if (haveConnectInfo)
            {
                this.Client.Start();
                this.Client.Connect(this.ip, this.port);
                // A background thread does not keep the process alive on exit.
                var thread = new Thread(MessageLoop) { IsBackground = true };
                thread.Start();
            }
        }

        public void Stop()
        {
            this.Client.Disconnect("disconnect");
        }

        public void SendMessage(NetOutgoingMessage message)
        {
            this.Client.SendMessage(message, NetDeliveryMethod.ReliableOrdered);
        }

        public void MessageLoop()
        {
            Console.WriteLine("--- client message loop started ---");
            NetIncomingMessage message;
            while (true)
            {
                while ((message = Client.ReadMessage()) != null)
                {
                    switch (message.MessageType)
                    {
                        case NetIncomingMessageType.Data:
                            // Peeks the type so the message's read position stays at its start for
                            // the game thread.
                            Console.WriteLine((NetworkMessages)message.PeekInt32());
                            // The game thread reads and writes this queue too, hence a concurrent queue.
                            this.Messages.Enqueue(message);
                            break;
                        case NetIncomingMessageType.StatusChanged:
                        case NetIncomingMessageType.DebugMessage:
                            
                            Console.WriteLine("SERVER: " + message.ReadString());
                            break;
                        default:
                            Console.WriteLine("unhandled message with type: " + message.MessageType);
                            Console.WriteLine(message.ReadString());
                            break;
                    }
                }
            }
        }
        
        
    }
}
