/*
 * Runs the game server. It accepts clients, gives out the manager, chef and assistant roles once
 * three have joined, and relays toppings, conveyor speed, pizzas and deliveries between players.
 * Run's main loop steps a LOBBY, PREGAME, INGAME, ENDGAME state machine, timed by millisecond
 * deltas since process start, and issues pizza orders during play. A second thread in MessageLoop
 * handles all incoming traffic, and a third waits for a console line to shut the server down. The
 * main loop creates orders and the message thread moves them from active to completed, which is
 * why those two maps are concurrent. When ENDGAME is reached the loop exits, broadcasts the end
 * message and sends each team's summed score.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using PizzasPlease;

namespace PizzasPlease.Server
{
    class Server
    {
        /// <summary>
        /// The Lidgren server, created in Run and used by both threads to send.
        /// </summary>
        NetServer server;
        ServerState serverState;

        // House keeping variables
        int managerID;
        /// <summary>
        /// Milliseconds since process start at the previous and the current loop pass; getDeltaTime
        /// returns their difference.
        /// </summary>
        float prevElapsedTime;
        float thisElapsedTime;

        // Game logic variables
        int PlayersInLobby;
        /// <summary>
        /// Display-name pool; AssignRoles works on a copy and removes each name once given, so
        /// players in one assignment never share a name.
        /// </summary>
        List<string> clientNames = new List<string>
        {
            "Bramwell", "Thomas", "Daniel", "Quill", "Huw",
            "Mark", "John", "Patrick", "Andrew", "Casssandra",
            "Samantha",
            "Emily", "Bethany", "Mary", "Susan", "Karen", "Ethel",
            "Lisa",
            "Alex"
        };
        /// <summary>
        /// Company pool for teams; each chef takes one at random and it is removed, so a second
        /// chef would get the other.
        /// </summary>
        List<string> companyNames = new List<string> { "Mama Johns", "Pizza Hot" };
        /// <summary>
        /// Counts milliseconds spent in PREGAME; at 10000 the game starts.
        /// </summary>
        float preGameTimer;

        Dictionary<int, ConnectionInfo> connectionsDict = new Dictionary<int, ConnectionInfo>(); // id and connection info
        /// <summary>
        /// Team ids are assigned in sequence from 0 by AssignRoles, using the dictionary's current
        /// count.
        /// </summary>
        Dictionary<int, int> teamIDDict = new Dictionary<int, int>(); // team id and chef ID
        Dictionary<string, int> teamNameDict = new Dictionary<string, int>(); // company name and team ID
        // The main loop and the message thread both use these.
        ConcurrentDictionary<int, Tuple<Pizza, int>> activeOrderDict = new ConcurrentDictionary<int, Tuple<Pizza, int>>(); // orderid and (pizzagoal,team)
        /// <summary>
        /// The first team value comes from the stored order and the second from the delivered
        /// company name; scoring uses only the first.
        /// </summary>
        ConcurrentDictionary<int, Tuple<Pizza, Pizza, int, int>> completedOrderDict = new ConcurrentDictionary<int, Tuple<Pizza, Pizza, int, int>>(); // orderid and (pizzagoal,pizzamade,team,team)

        /// <summary>
        /// Base for the elapsed-time clock, so deltas are measured from process start.
        /// </summary>
        DateTime startTime = Process.GetCurrentProcess().StartTime;
        /// <summary>
        /// Orders still to issue across all teams; once it reaches 0 the game ends as soon as no
        /// active orders remain.
        /// </summary>
        int maxPizzas = 2;

        public void Run(int port = 4444)
        {
            serverState = ServerState.LOBBY;

            // Lidgren only accepts connections from peers configured with the same application
            // identifier.
            NetPeerConfiguration config = new NetPeerConfiguration("PizzasPlease") { Port = port };
            server = new NetServer(config);
            server.Start();
            Console.WriteLine("Server running on port " + config.Port);

            Thread messageLoop = new Thread(MessageLoop);
            messageLoop.Start();

            Thread checkKeys = new Thread(CheckKeys);
            checkKeys.Start();

            // Called once before the loop so the first delta inside the loop is measured from here
            // rather than from zero.
            updateDeltaTime();
            float diffTimer = 0.0f;
            preGameTimer = 0.0f;

            while (true)
            {
                updateDeltaTime();
                if (serverState == ServerState.INGAME)
                {
                    // Order handling runs about every 3000 ms of INGAME time: deltas accumulate in
                    // diffTimer, which is reset after each check.
                    if (diffTimer < 3000)
                    {
                        diffTimer += getDeltaTime();
                    }
                    else
                    {
                        if (maxPizzas > 0)
                        {
                            // Only teams without an active order get a new one, so here a team is
                            // never handed a second order while one is open.
                            if (teamIDDict.Count > activeOrderDict.Count)
                            {
                                List<int> teamsWithoutOrder = new List<int>();
                                foreach (KeyValuePair<int, int> pair in teamIDDict)
                                {
                                    teamsWithoutOrder.Add(pair.Key);
                                }
                                foreach (KeyValuePair<int, Tuple<Pizza, int>> pair in activeOrderDict)
                                {
                                    if (teamsWithoutOrder.Contains(pair.Value.Item2))
                                    {
                                        teamsWithoutOrder.Remove(pair.Value.Item2);
                                    }
                                }
                                foreach (int teamID in teamsWithoutOrder)
                                {
                                    CreateOrder(teamID);
                                    // One order per team per round: starting at 2 with one team,
                                    // the team gets an order, and after delivering it, a second;
                                    // after that, no more orders are made.
                                    maxPizzas--;
                                }
                            }
                        }
                        else if (activeOrderDict.Count == 0)
                        {
                            // Ending needs both no orders left to issue and none still
                            // undelivered.
                            serverState = ServerState.ENDGAME;
                        }
                        diffTimer = 0;
                    }
                }
                else if (serverState == ServerState.PREGAME)
                {
                    preGameTimer += getDeltaTime();
                    // Ten seconds after roles are assigned, every client is told the game starts.
                    if (preGameTimer >= 10000)
                    {
                        NetOutgoingMessage msg = server.CreateMessage();
                        msg.Write((int)NetworkMessages.STARTGAME);
                        server.SendToAll(msg, NetDeliveryMethod.ReliableOrdered);
                        serverState = ServerState.INGAME;
                        // Reset so the first order comes about 3000 ms into the game.
                        diffTimer = 0;
                    }
                }
                else if (serverState == ServerState.ENDGAME)
                {
                    break;
                }
            }

            // send game finished message
            NetOutgoingMessage endGameMessage = server.CreateMessage();
            // The end message is sent before scoring, so clients leave play while scores are
            // computed.
            endGameMessage.Write((int)NetworkMessages.ENDGAME);
            server.SendToAll(endGameMessage, NetDeliveryMethod.ReliableOrdered);

            // do score award stuff
            Dictionary<int, int> scores = new Dictionary<int, int>();
            // Sums JudgeOrder over completed orders per team, keyed by the team stored with the
            // order (Item3); a team with no completed order gets no entry.
            foreach (KeyValuePair<int, Tuple<Pizza, Pizza, int, int>> pair in completedOrderDict)
            {
                if (scores.ContainsKey(pair.Value.Item3))
                {
                    int score = JudgeOrder(pair.Key, pair.Value.Item2) + scores[pair.Value.Item3];
                    scores[pair.Value.Item3] = score;
                }
                else
                {
                    scores.Add(pair.Value.Item3, JudgeOrder(pair.Key, pair.Value.Item2));
                }
            }
            Console.WriteLine("Scores :" + string.Join(", ", scores));

            // Send scoreboard
            NetOutgoingMessage scoreMessage = server.CreateMessage();
            scoreMessage.Write((int)NetworkMessages.SCOREDELIVERY);
            // Layout: message type, entry count, then a company name and score for each team.
            scoreMessage.Write(scores.Count);
            foreach (KeyValuePair<int, int> scorePair in scores)
            {
                // Names come from teamNameDict, which keeps a team whose chef has left.
                scoreMessage.Write(teamNameDict.First(team => team.Value == scorePair.Key).Key);
                scoreMessage.Write(scorePair.Value);
            }
            server.SendToAll(scoreMessage, NetDeliveryMethod.ReliableOrdered);
        }

        void CreateOrder(int teamID)
        {
            // Order ids are drawn from 0 to 9999 and retried until unused in either map, so ids
            // stay unique for the whole game.
            Pizza goalPizza = Pizza.GetRandom();
            int orderID;
            do
            {
                orderID = Global.RNG.Next(10000);
            } while (activeOrderDict.ContainsKey(orderID) || completedOrderDict.ContainsKey(orderID));

            // The order only becomes active inside SendOrder, and only when a manager is set.
            SendOrder(orderID, goalPizza, teamID);
        }

        void SendOrder(int orderID, Pizza pizza, int teamID)
        {
            NetOutgoingMessage orderMessage = server.CreateMessage();
            orderMessage.Write((int)NetworkMessages.SENDPIZZAORDER);
            orderMessage.Write(orderID);
            // The company name is found by searching teamNameDict for this team id; First throws
            // if no entry has it.
            orderMessage.Write(teamNameDict.First(team => team.Value == teamID).Key);
            // SerializePizza returns the message it wrote to, which is assigned back and sent.
            orderMessage = Pizza.SerializePizza(orderMessage, pizza);

            // send to manager
            if (managerID != default(int))
            {
                // add order to dictionary before the manager can deliver it
                activeOrderDict.TryAdd(orderID, Tuple.Create(pizza, teamID));

                // Orders go only to the manager, who passes them on to the team.
                server.SendMessage(orderMessage, connectionsDict[managerID].connection, NetDeliveryMethod.ReliableOrdered);
                Console.WriteLine("Send pizza " + pizza.ToPrettyString() + " to manager " + managerID);
            }
        }

        void CheckKeys()
        {
            // Blocks until a line is typed on the console, then shuts down the server and ends the
            // process, stopping the other threads too.
            Console.ReadLine();
            server.Shutdown("Server Shutting Down");
            Environment.Exit(0);
        }

        float getDeltaTime()
        {
            return thisElapsedTime - prevElapsedTime;
        }

        void updateDeltaTime()
        {
            prevElapsedTime = thisElapsedTime;
            // For example, readings of 1500 ms and then 1516 ms give a delta of 16 ms.
            thisElapsedTime = (float)(DateTime.Now - startTime).TotalMilliseconds;
        }

        void HandleDataMessage(NetIncomingMessage message)
        {
            // PeekInt32 leaves the read position alone, so each case below still reads past the
            // type first.
            Console.WriteLine((NetworkMessages)message.PeekInt32());
            NetworkMessages messageType = (NetworkMessages)message.PeekInt32();
            switch (messageType)
            {
                case NetworkMessages.CLIENTHELLO:
                    message.ReadInt32();

                    // add to client list
                    int id = message.ReadInt32();
                    // A repeated hello from a known id is ignored: no welcome or lobby update is
                    // sent again.
                    if (connectionsDict.ContainsKey(id))
                    {
                        break;
                    }
                    Console.WriteLine("client connected with id " + id);
                    // Players start with Role.NONE until AssignRoles runs.
                    connectionsDict.Add(id, new ConnectionInfo(id, message.SenderConnection, Role.NONE));
                    PlayersInLobby = connectionsDict.Count;

                    // Send id to client
                    NetOutgoingMessage responseMessage = server.CreateMessage();
                    responseMessage.Write((int)NetworkMessages.SERVERWELCOME);
                    server.SendMessage(responseMessage, message.SenderConnection, NetDeliveryMethod.ReliableOrdered);

                    UpdateLobbyCount();

                    // Roles are given once, in the lobby; a player who joins later is given none.
                    if (PlayersInLobby == 3 && serverState == ServerState.LOBBY)
                    {
                        // AssignRoles moves the state to PREGAME, and nothing returns it to LOBBY,
                        // so roles are assigned at most once per run.
                        AssignRoles();
                    }
                    break;

                case NetworkMessages.SENDTOPPING:
                    // A chef or assistant sends its id, topping and y to server
                    // Server forwards to its partner
                    message.ReadInt32(); // we don't need the messagetype, skip this
                    // Read in the order the client writes them: type, client id, topping, y.
                    int clientId = message.ReadInt32();
                    int topping = message.ReadInt32();
                    int y = message.ReadInt32();

                    NetOutgoingMessage response = server.CreateMessage();
                    response.Write((int)NetworkMessages.SENDTOPPING);
                    response.Write(clientId);
                    response.Write(topping);
                    response.Write(y);

                    // Send to partner
                    // Check client id exists
                    ConnectionInfo toppingSender;
                    // Forwarded only when both the sender and its stored partner are still in
                    // connectionsDict; otherwise the topping is dropped.
                    if (connectionsDict.TryGetValue(clientId, out toppingSender) && connectionsDict.ContainsKey(toppingSender.partnerID))
                    {
                        connectionsDict[toppingSender.partnerID].connection.SendMessage(response, NetDeliveryMethod.ReliableOrdered, 0);
                    }
                    break;

                case NetworkMessages.SETCONVEYORSPEED:
                    // Client assistant sends its id and speed to server
                    // Server forwards to its chef
                    message.ReadInt32();
                    int assistantId = message.ReadInt32();
                    // Speed is read as a float and passed on unchanged, with the assistant's id.
                    float speed = message.ReadFloat();

                    NetOutgoingMessage convSpeed = server.CreateMessage();
                    convSpeed.Write((int)NetworkMessages.SETCONVEYORSPEED);
                    convSpeed.Write(assistantId);
                    convSpeed.Write(speed);

                    // Send to chef
                    ConnectionInfo speedSender;
                    if (connectionsDict.TryGetValue(assistantId, out speedSender) && connectionsDict.ContainsKey(speedSender.partnerID))
                    {
                        server.SendMessage(convSpeed, connectionsDict[speedSender.partnerID].connection, NetDeliveryMethod.ReliableOrdered);
                    }
                    break;

                case NetworkMessages.SENDPIZZA:
                    // Chef sends pizza to server, server sends pizza request with orderid to manager
                    message.ReadInt32();
                    int chefId = message.ReadInt32();
                    String companyName = message.ReadString();
                    // The chef's company name travels with the pizza so the manager can tell which
                    // team made it.
                    Pizza pizza = Pizza.DeserializePizza(message);

                    NetOutgoingMessage pizzaRequestMessage = server.CreateMessage();
                    pizzaRequestMessage.Write((int)NetworkMessages.SENDPIZZA);
                    pizzaRequestMessage.Write(chefId);
                    pizzaRequestMessage.Write(companyName);
                    pizzaRequestMessage = Pizza.SerializePizza(pizzaRequestMessage, pizza);

                    // send to manager
                    if (connectionsDict.ContainsKey(managerID))
                    {
                        // Sent only if the manager is still connected, though the routing line is
                        // logged either way.
                        server.SendMessage(pizzaRequestMessage, connectionsDict[managerID].connection, NetDeliveryMethod.ReliableOrdered);
                    }
                    Console.WriteLine("Routed Pizza from chef " + chefId + " to manager");
                    break;

                // A finished pizza is delivered, the order moves from active to completed
                case NetworkMessages.SENDPIZZADELIVERY:
                    message.ReadInt32();
                    int orderID = message.ReadInt32();
                    String companyNameClientToManager = message.ReadString();
                    Pizza pizzaClientToManager = Pizza.DeserializePizza(message);

                    int teamID;
                    Tuple<Pizza, int> activeOrder;
                    // Accepted only when the company name maps to a team and the order is still
                    // active and not yet completed, so a second delivery of the same order is
                    // ignored.
                    if (teamNameDict.TryGetValue(companyNameClientToManager, out teamID) && activeOrderDict.TryGetValue(orderID, out activeOrder) && !completedOrderDict.ContainsKey(orderID))
                    {
                        // Place in completed order dictionary
                        completedOrderDict.TryAdd(orderID, Tuple.Create(activeOrder.Item1, pizzaClientToManager, activeOrder.Item2, teamID));
                        // Remove from active pizza dictionary
                        activeOrderDict.TryRemove(orderID, out activeOrder);
                    }
                    break;
            }
        }

        void AssignRoles()
        {
            // Called with exactly three players, matching the three queued roles; each pass gives
            // the next role to a random remaining player.
            List<int> ids = connectionsDict.Keys.ToList();
            Role[] roles = { Role.MANAGER, Role.CHEF, Role.ASSISTANT };
            Queue<Role> rolesQueue = new Queue<Role>();
            foreach (Role s in roles)
            {
                rolesQueue.Enqueue(s);
            }

            List<string> unassignedClientNames = new List<string>(clientNames);
            List<string> unassignedCompanyNames = new List<string>(companyNames);

            // Holds the last chef so the assistant that follows is paired with them; the manager,
            // chef, assistant order makes sure the chef comes first.
            int currentChefID = 0;
            while (ids.Count > 0)
            {
                Role r = rolesQueue.Dequeue();
                int sel = Global.RNG.Next(0, ids.Count);
                int clientID = ids[sel];
                String name = unassignedClientNames[Global.RNG.Next(0, unassignedClientNames.Count)];
                String company = "";

                // Assign role and name
                if (r == Role.MANAGER)
                {
                    managerID = clientID;
                    company = "Manager";
                }
                if (r == Role.CHEF)
                {
                    company = unassignedCompanyNames[Global.RNG.Next(0, unassignedCompanyNames.Count)];
                    currentChefID = clientID;
                    // The team id is the current count, so the first chef becomes team 0.
                    teamIDDict.Add(teamIDDict.Count, clientID);
                }
                else if (r == Role.ASSISTANT)
                {
                    // The assistant joins the chef's company, and the two are made each other's
                    // partner for topping and speed relays.
                    company = connectionsDict[currentChefID].companyName;
                    connectionsDict[clientID].partnerID = currentChefID;
                    connectionsDict[currentChefID].partnerID = clientID;
                    currentChefID = 0;
                }

                connectionsDict[clientID].role = r;
                connectionsDict[clientID].name = name;
                connectionsDict[clientID].companyName = company;
                Console.WriteLine(connectionsDict[clientID].ToString() + " assigned " + r.ToString() + " and name " + name);

                NetOutgoingMessage msg = server.CreateMessage();
                msg.Write((int)NetworkMessages.ROLEASSIGN);
                msg.Write((int)r);
                msg.Write(name);
                msg.Write(company);
                server.SendMessage(msg, connectionsDict[clientID].connection, NetDeliveryMethod.ReliableOrdered);

                ids.RemoveAt(sel);
                unassignedClientNames.Remove(name);
                // Removing "Manager" or an assistant's already-taken company finds nothing and
                // leaves the pool unchanged.
                unassignedCompanyNames.Remove(company);
            }

            foreach (KeyValuePair<int, int> idpair in teamIDDict)
            {
                // Maps each chef's company to its team id; scoring and order messages look names
                // up here.
                teamNameDict.Add(connectionsDict[idpair.Value].companyName, idpair.Key);
            }

            // Entering PREGAME starts the ten-second countdown in the main loop.
            serverState = ServerState.PREGAME;
            preGameTimer = 0;
        }

        void MessageLoop()
        {
            while (true)
            {
                NetIncomingMessage message;
                // ReadMessage returns null when nothing is waiting; the inner loop drains, the
                // outer loop polls again.
                while ((message = server.ReadMessage()) != null)
                {
                    switch (message.MessageType)
                    {
                        case NetIncomingMessageType.Data:
                            HandleDataMessage(message);
                            break;

                        case NetIncomingMessageType.StatusChanged:
                            if (message.SenderConnection.Status == NetConnectionStatus.Disconnected)
                            {
                                // Finds the id whose stored connection is the one that dropped; if
                                // none matches, matchedID stays 0.
                                int matchedID = 0;
                                foreach (ConnectionInfo i in connectionsDict.Values)
                                {
                                    if (i.connection == message.SenderConnection)
                                    {
                                        matchedID = i.ID;
                                        Console.WriteLine("DC: " + connectionsDict[matchedID].role + " with id " + matchedID + " " + message.SenderConnection);
                                    }
                                }
                                // Only the connection entry is removed; teamIDDict and
                                // teamNameDict keep the team, so it still gets orders and a score.
                                connectionsDict.Remove(matchedID);
                                PlayersInLobby = connectionsDict.Count;
                                UpdateLobbyCount();
                            }
                            Console.WriteLine(message.SenderConnection.Status);
                            break;

                        case NetIncomingMessageType.DebugMessage:
                            Console.WriteLine(message.ReadString());
                            break;

                        default:
                            Console.WriteLine("unhandled message with type: " + message.MessageType);
                            break;
                    }
                }
            }
        }

        void UpdateLobbyCount()
        {
            NetOutgoingMessage message = server.CreateMessage();
            message.Write((int)NetworkMessages.LOBBYUPDATEPLAYERCOUNT);
            message.Write(PlayersInLobby);
            // Broadcast to every connected client, so all lobbies show the same count.
            server.SendToAll(message, NetDeliveryMethod.ReliableOrdered);
            Console.WriteLine("Send lobby count update message. Val: " + PlayersInLobby);
        }

        int JudgeOrder(int orderID, Pizza pizza)
        {
            // The score is 5000 times the distance measure, cut down to a multiple of 100: a value
            // of 0.37 gives 1850, then 1800.
            Pizza goal = completedOrderDict[orderID].Item1;
            float score = 5000 * pizza.GetDistanceFromGoalPizza(goal);
            score = (int)(score / 100) * 100;
            return (int)score;
        }
    }
}
