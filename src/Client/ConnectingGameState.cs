/*
 * Drives the lobby screen before play. Enter starts the network client, and each Update drains
 * incoming messages, advancing ConnectionState as the server welcomes the client, reports the
 * lobby size and finally assigns a role. Once the connection is up, Update sends a single hello
 * with the player id. The role message stores the player and company names on Game and replaces
 * the current state with a PregameState. Draw shows a status line for the current step.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace PizzasPlease.Client
{
    class ConnectingGameState : GameState
    {
        /// <summary>
        /// Draw has no case for WAITFORSERVERWELCOME, so no text is shown between sending the hello
        /// and receiving the welcome.
        /// </summary>
        enum ConnectionState
        {
            NOTCONNECTED,
            WAITFORSERVERWELCOME,
            WAITINGFOR5PLAYERS,
            WAITINGFORROLE,
            CONNECTED
            
        }

        private Game1 Game;

        SpriteFont debugFont;

        ConnectionState state;

        int amountInLobby;

        public ConnectingGameState(Game1 game)
        {
            this.Game = game;
            debugFont = Game.Content.Load<SpriteFont>("Proggy");
            state = ConnectionState.NOTCONNECTED;
        }

        public void Enter()
        {
            // Local debug mode skips starting the network client.
            if (Game.localOnlyDebug) return;
            Game.NetworkClient.Start();
            Console.WriteLine("started network client!");
        }

        public void Exit()
        {
            
        }

        public void Update(GameTime gameTime)
        {
            Queue<NetIncomingMessage> messagesToKeep = new Queue<NetIncomingMessage>();
            // Messages this state does not handle are held and re-queued after the drain, so they
            // reach the next state instead of being dequeued again within this loop.
            while (Game.NetworkClient.Messages.TryDequeue(out NetIncomingMessage message))
            {
                // Peeking leaves the type int in place, so each handler reads it first.
                int messageType = message.PeekInt32();
                switch (messageType)
                {
                    case (int) NetworkMessages.SERVERWELCOME:
                        HandleServerWelcome(message);
                        break;
                    case (int)NetworkMessages.LOBBYUPDATEPLAYERCOUNT:
                        HandleUpdateLobby(message);
                        break;
                    case (int)NetworkMessages.ROLEASSIGN:
                        HandleRoleAssign(message);
                        break;
                    default:
                        Console.WriteLine("got a message of type : " + (NetworkMessages)messageType);
                        Console.WriteLine("this shouldn't have happened!");
                        Console.WriteLine("readding it to network queue, should hopefully work.");
                        messagesToKeep.Enqueue(message);
                        break;
                }
                
            }

            while (messagesToKeep.Count > 0)
            {
                Game.NetworkClient.Messages.Enqueue(messagesToKeep.Dequeue());
            }


            // The hello message (CLIENTHELLO plus player id) is sent once, after the connection is up;
            // moving to the waiting state prevents repeats.
            if (state == ConnectionState.NOTCONNECTED)
            {
                // Both conditions must hold: at least one connection, and the client reporting
                // Connected.
                if (Game.NetworkClient.Client.ConnectionsCount > 0 && Game.NetworkClient.Client.ConnectionStatus == NetConnectionStatus.Connected)
                {
                    NetOutgoingMessage outMessage = Game.NetworkClient.Client.CreateMessage();
                    outMessage.Write((int)NetworkMessages.CLIENTHELLO);
                    outMessage.Write(Game.ID);

                    Game.NetworkClient.SendMessage(outMessage);
                    state = ConnectionState.WAITFORSERVERWELCOME;
                }
            }


        }

        public void HandleServerWelcome(NetIncomingMessage message)
        {
            // Discards the type int that the dispatcher only peeked.
            message.ReadInt32();
            
            state = ConnectionState.WAITINGFOR5PLAYERS;
        }
        public void HandleUpdateLobby(NetIncomingMessage message)
        {
            message.ReadInt32();

            // The state advances only when the count equals exactly 5; any other count, including
            // more than 5, leaves it unchanged.
            amountInLobby = message.ReadInt32();

            if (amountInLobby == 5) state = ConnectionState.WAITINGFORROLE;
        }
        public void HandleRoleAssign(NetIncomingMessage message)
        {
            message.ReadInt32();
            // Payload order after the type: role as an int, then the player name, then the company
            // name.
            Role roleAssigned = (Role)message.ReadInt32();
            

            Game.Name = message.ReadString();
            Game.CompanyName = message.ReadString();
            Console.WriteLine("got role assign message with role: " + roleAssigned + ", name: " + Game.Name + " for company " + Game.CompanyName);
            
            // The swap happens mid-drain. Messages still in this drain are processed by this
            // state's loop, and the ones it re-queues reach PregameState on a later frame.
            Game.CurrentGameState = new PregameState(Game, roleAssigned);
            Game.CurrentGameState.Enter();
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            switch (state)
            {
                case ConnectionState.NOTCONNECTED:
                    spriteBatch.DrawString(debugFont, "waiting for connection to server...", new Vector2(20, 20), Color.White);
                    break;
                case ConnectionState.WAITINGFOR5PLAYERS:
                    spriteBatch.DrawString(debugFont, "waiting for 5 players to connect to server...\n" + "Amount of players connected: " + amountInLobby, new Vector2(20, 20), Color.White);
                    break;
                case ConnectionState.WAITINGFORROLE:
                    spriteBatch.DrawString(debugFont, "waiting for server to send us a role...", new Vector2(20, 20), Color.White);
                    break;
                case ConnectionState.CONNECTED:
                    spriteBatch.DrawString(debugFont, "connected :)", new Vector2(0, 0), Color.White);
                    break;
            }
        }

        
    }
}
