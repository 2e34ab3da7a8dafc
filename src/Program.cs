/*
 * Chooses what to launch from the first command-line argument: a game client with no arguments, a
 * client fixed to Chef, Assistant or Manager, the console server, the console network client, or
 * the "Small" variant. Otherwise exactly two arguments are read as an address and port for a game
 * client.
 */
using PizzasPlease.Server;
using System;
using System.Text.RegularExpressions;

namespace PizzasPlease
{

	public static class Program
	{
		
		[STAThread]
		private static void Main(string[] args)
		{
			if (args.Length == 0)
			{
				using (Client.Game1 client = new Client.Game1(null, 0))
				{
					client.Run();
				}
			}
			else if (args[0] == "Chef")
			{
				using (Client.Game1 client = new Client.Game1(Role.CHEF, null, 0))
				{
					client.Run();
				}
			}
			else if (args[0] == "Assistant")
			{
				using (Client.Game1 client = new Client.Game1(Role.ASSISTANT, null, 0))
				{
					client.Run();
				}
			}
			else if (args[0] == "Manager")
			{
				using (Client.Game1 client = new Client.Game1(Role.MANAGER, null, 0))
				{
					client.Run();
				}
			}
			else if (args[0] == "Server")
			{
				// The port defaults to 4444 unless a second argument is given.
				Server.Server server = new Server.Server();
				if (args.Length == 2)
					server.Run(int.Parse(args[1]));
				else
					server.Run(4444);
			}
			else if (args[0] == "Client") 
			{
				Server.Client client = new Server.Client();
				// An optional address and port point it at a server, as Small takes them.
				if (args.Length == 3)
					client.Run(args[1], int.Parse(args[2]));
				else
					client.Run();
			}
			else if (args[0] == "Small")
			{
				if (args.Length == 3)
				{
					string ip = args[1];
					int port = int.Parse(args[2]);
					using (Client.Game1 client = new Client.Game1(true, ip, port))
					{
						client.Run();
					}
				}
				else
				{
					using (Client.Game1 client = new Client.Game1(true, null, 0))
					{
						client.Run();
					}
				}
			}
			else if (args.Length == 2)
			{
				string ip = args[0];
				int port;
				// Accepts four dot-separated groups of one to three digits; a bad address or
				// non-numeric port prints a message and exits.
				Regex ipPattern = new Regex(@"^(?:[0-9]{1,3}\.){3}[0-9]{1,3}$", RegexOptions.ECMAScript);
				if (!ipPattern.IsMatch(ip) || !int.TryParse(args[1], out port))
				{
					Console.WriteLine("Please enter a valid ip address and port.");
					return;
				}
				using (Client.Game1 client = new Client.Game1(ip, port))
				{
					client.Run();
				}
			}
		}
	}
}
