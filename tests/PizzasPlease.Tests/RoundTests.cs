/*
 * Checks the game's network flow end to end. Some tests start the real server as its own process
 * on a free port and join players as bare NetworkClients that send and read typed messages. Others
 * run a Game1 client against a TestServer, or start the program as a process and watch its output
 * lines. Messages reach each player's queue in order, and Next consumes them, so each test must
 * ask for messages in the order they arrive.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Lidgren.Network;
using PizzasPlease.Client;
using Xunit;

namespace PizzasPlease.Tests
{
	public class RoundTests
	{
		/// <summary>
		/// The next message of that type in a player's queue, past its type; others are dropped.
		/// </summary>
		static NetIncomingMessage Next(NetworkClient player, NetworkMessages type)
		{
			// Polls every millisecond for up to 60 seconds. Reading the type consumes it, so the
			// returned message is positioned at its body, and any skipped message is lost for
			// later calls.
			Stopwatch watch = Stopwatch.StartNew();
			while (true)
			{
				Assert.True(watch.Elapsed.TotalSeconds < 60, "timed out waiting for " + type);
				if (!player.Messages.TryDequeue(out NetIncomingMessage message))
					Thread.Sleep(1);
				else if (message.ReadInt32() == (int)type)
					return message;
			}
		}

		static void Send(NetworkClient player, NetworkMessages type, params object[] values)
		{
			// The message is built on the player's own client and sent through the player.
			player.SendMessage(Support.Write(player.Client.CreateMessage(), type, values));
		}

		/// <summary>
		/// A player that has said hello and been counted; inLobby is the count the server sends back.
		/// </summary>
		static NetworkClient Join(int port, int id, int inLobby)
		{
			NetworkClient player = new NetworkClient("127.0.0.1", port);
			player.Start();
			Stopwatch watch = Stopwatch.StartNew();
			// The stub sets a connection's status only when its StatusChanged message is read, so
			// this loop ends only if something started by player.Start reads the client's
			// messages.
			while (player.Client.ConnectionStatus != NetConnectionStatus.Connected)
				Assert.True(watch.Elapsed.TotalSeconds < 60, "player " + id + " never connected");
			Send(player, NetworkMessages.CLIENTHELLO, id);
			Next(player, NetworkMessages.SERVERWELCOME);
			// Players join one at a time, so the nth to join is told n are in the lobby.
			Assert.Equal(inLobby, Next(player, NetworkMessages.LOBBYUPDATEPLAYERCOUNT).ReadInt32());
			return player;
		}

		[Fact]
		public void ServerPlaysARoundFromLobbyToScoreboard()
		{
			int port = Support.FreePort();
			using ProgramProcess server = new ProgramProcess("Server", port.ToString());
			server.WaitForLine("Server running on port " + port);

			List<(NetworkClient player, int id)> players = new List<(NetworkClient, int)>();
			// Three joins fill a team. Each player then gets a role assignment carrying role, name
			// and company.
			for (int id = 1; id <= 3; id++)
				players.Add((Join(port, id, id), id));
			Dictionary<Role, (NetworkClient player, int id, string company)> team = new Dictionary<Role, (NetworkClient, int, string)>();
			List<string> names = new List<string>();
			foreach ((NetworkClient player, int id) in players)
			{
				NetIncomingMessage assign = Next(player, NetworkMessages.ROLEASSIGN);
				Role role = (Role)assign.ReadInt32();
				names.Add(assign.ReadString());
				team[role] = (player, id, assign.ReadString());
			}
			(NetworkClient manager, int _, string managerCompany) = team[Role.MANAGER];
			(NetworkClient chef, int chefId, string company) = team[Role.CHEF];
			(NetworkClient assistant, int assistantId, string assistantCompany) = team[Role.ASSISTANT];
			// The manager's company reads "Manager", while the chef and assistant share one
			// company, and all three names differ.
			Assert.Equal("Manager", managerCompany);
			Assert.Equal(company, assistantCompany);
			Assert.Equal(3, names.Distinct().Count());
			foreach (NetworkClient player in new[] { manager, chef, assistant })
				Next(player, NetworkMessages.STARTGAME);

			// Only the manager receives orders, tagged with the team's company.
			NetIncomingMessage order = Next(manager, NetworkMessages.SENDPIZZAORDER);
			int orderId = order.ReadInt32();
			Assert.Equal(company, order.ReadString());
			Pizza goal = Pizza.DeserializePizza(order);

			// The server passes the assistant's topping and conveyor speed to the chef with the
			// sender id unchanged.
			Send(assistant, NetworkMessages.SENDTOPPING, assistantId, (int)Pizza.Toppings.HAM, 30);
			NetIncomingMessage topping = Next(chef, NetworkMessages.SENDTOPPING);
			Assert.Equal(new[] { assistantId, (int)Pizza.Toppings.HAM, 30 }, new[] { topping.ReadInt32(), topping.ReadInt32(), topping.ReadInt32() });
			Send(assistant, NetworkMessages.SETCONVEYORSPEED, assistantId, 3f);
			NetIncomingMessage speed = Next(chef, NetworkMessages.SETCONVEYORSPEED);
			Assert.Equal(assistantId, speed.ReadInt32());
			Assert.Equal(3f, speed.ReadFloat());

			// The chef sends the goal pizza itself, so the pizza relayed to the manager must match
			// the order.
			Send(chef, NetworkMessages.SENDPIZZA, chefId, company, goal);
			NetIncomingMessage made = Next(manager, NetworkMessages.SENDPIZZA);
			Assert.Equal(chefId, made.ReadInt32());
			Assert.Equal(company, made.ReadString());
			Assert.Equal(goal.ToString(), Pizza.DeserializePizza(made).ToString());

			// Delivering the first order brings a second one. Delivering that one, exactly as
			// ordered, ends the round with a score list of one company at 10000.
			Send(manager, NetworkMessages.SENDPIZZADELIVERY, orderId, company, goal);
			order = Next(manager, NetworkMessages.SENDPIZZAORDER);
			int secondId = order.ReadInt32();
			order.ReadString();
			Send(manager, NetworkMessages.SENDPIZZADELIVERY, secondId, company, Pizza.DeserializePizza(order));

			foreach (NetworkClient player in new[] { manager, chef, assistant })
			{
				Next(player, NetworkMessages.ENDGAME);
				NetIncomingMessage scores = Next(player, NetworkMessages.SCOREDELIVERY);
				Assert.Equal(1, scores.ReadInt32());
				Assert.Equal(company, scores.ReadString());
				Assert.Equal(10000, scores.ReadInt32());
				player.Stop();
			}
		}

		[Fact]
		public void ServerFinishesTheRoundWhenTheChefLeavesAndAnotherJoins()
		{
			int port = Support.FreePort();
			using ProgramProcess server = new ProgramProcess("Server", port.ToString());
			server.WaitForLine("Server running on port " + port);
			List<NetworkClient> players = new List<NetworkClient> { Join(port, 1, 1), Join(port, 2, 2), Join(port, 3, 3) };
			// Players are keyed by the role each is assigned; two players given the same role
			// would make ToDictionary throw.
			Dictionary<Role, NetworkClient> roles = players.ToDictionary(player => (Role)Next(player, NetworkMessages.ROLEASSIGN).ReadInt32());
			roles[Role.CHEF].Stop();
			players.Remove(roles[Role.CHEF]);
			// The newcomer joins only after the server prints this line, and it is told the lobby
			// holds 3.
			server.WaitForLine("Val: 2");
			NetworkClient newcomer = Join(port, 4, 3);

			// The game goes on with the roles it gave, and the newcomer is given none.
			foreach (NetworkClient player in players)
				Next(player, NetworkMessages.STARTGAME);
			// PeekInt32 reads the type without consuming it, so the queue stays intact. Only
			// messages queued at this moment are checked.
			Assert.DoesNotContain(newcomer.Messages, message => message.PeekInt32() == (int)NetworkMessages.ROLEASSIGN);
			players.Add(newcomer);
			// Two orders delivered as ordered finish the round. Every remaining player, the
			// newcomer included, then gets a score list with one company.
			for (int i = 0; i < 2; i++)
			{
				NetIncomingMessage order = Next(roles[Role.MANAGER], NetworkMessages.SENDPIZZAORDER);
				int orderId = order.ReadInt32();
				string company = order.ReadString();
				Send(roles[Role.MANAGER], NetworkMessages.SENDPIZZADELIVERY, orderId, company, Pizza.DeserializePizza(order));
			}
			foreach (NetworkClient player in players)
			{
				Assert.Equal(1, Next(player, NetworkMessages.SCOREDELIVERY).ReadInt32());
				player.Stop();
			}
		}

		[Fact]
		public void ClientGoesFromLobbyToRoleToScores()
		{
			using TestServer server = new TestServer();
			using Game1 game = new Game1("127.0.0.1", server.Port);
			// The hello carrying the game's ID goes out on some frame, and Receive keeps running
			// frames until it arrives.
			Assert.Equal(game.ID, server.Receive(NetworkMessages.CLIENTHELLO, game.RunOneFrame).ReadInt32());
			server.Send(NetworkMessages.SERVERWELCOME);
			server.Send(NetworkMessages.LOBBYUPDATEPLAYERCOUNT, 3);
			// A role assignment carries role, name and company, and the client keeps the name and
			// company.
			server.Send(NetworkMessages.ROLEASSIGN, (int)Role.ASSISTANT, "Ann", "Pizza Hot");
			Support.RunUntil(game, () => game.CurrentGameState is PregameState, "the pregame screen");
			Assert.Equal("Ann", game.Name);
			Assert.Equal("Pizza Hot", game.CompanyName);

			server.Send(NetworkMessages.STARTGAME);
			Support.RunUntil(game, () => game.CurrentGameState is AssistantState, "the assistant screen");

			server.Send(NetworkMessages.ENDGAME);
			// The score list is a count followed by that many pairs of name and score.
			server.Send(NetworkMessages.SCOREDELIVERY, 2, "Pizza Hot", 5000, "Mama Johns", 300);
			Support.RunUntil(game, () => game.CurrentGameState is PostgameState postgame && Support.Get<bool>(postgame, "scoresReceived"), "the scores");
			Dictionary<string, int> scores = Support.Get<Dictionary<string, int>>(game.CurrentGameState, "scores");
			Assert.Equal(new Dictionary<string, int> { { "Pizza Hot", 5000 }, { "Mama Johns", 300 } }, scores);
		}

		[Fact]
		public void ClientWithoutAnAddressWaitsOnTheConnectingScreen()
		{
			using Game1 game = new Game1(null, 0);
			// With no address, 30 frames still leave the connecting screen. None is what the
			// stub's client reports while it has no connection.
			for (int i = 0; i < 30; i++)
				game.RunOneFrame();
			Assert.IsType<ConnectingGameState>(game.CurrentGameState);
			Assert.Equal(NetConnectionStatus.None, game.NetworkClient.Client.ConnectionStatus);
		}

		[Fact]
		public void ClientRefusesAMalformedAddress()
		{
			using ProgramProcess client = new ProgramProcess("abc", "4444");
			client.WaitForLine("Please enter a valid ip address and port.");
		}

		[Fact]
		public void SmallRunsInA960x540Window()
		{
			using Game1 game = new Game1(true, null, 0);
			game.RunOneFrame();
			Assert.Equal(960, game.GraphicsDevice.PresentationParameters.BackBufferWidth);
			Assert.Equal(540, game.GraphicsDevice.PresentationParameters.BackBufferHeight);
		}

		[Fact]
		public void ConsoleClientConnectsToTheGivenServerAndDisconnects()
		{
			int port = Support.FreePort();
			using ProgramProcess server = new ProgramProcess("Server", port.ToString());
			server.WaitForLine("Server running on port " + port);
			using ProgramProcess client = new ProgramProcess("Client", "127.0.0.1", port.ToString());
			client.WaitForLine("Connected");
			// An empty input line makes the console client disconnect, and both processes then
			// print "Disconnected".
			client.WriteLine("");
			client.WaitForLine("Disconnected");
			server.WaitForLine("Disconnected");
		}
	}
}
