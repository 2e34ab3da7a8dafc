using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Lidgren.Network;
using PizzasPlease.Client;
using Xunit;

// Game1 is not thread-safe and every process here shares two cores: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PizzasPlease.Tests
{
	static class Support
	{
		public static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// Runs the game's frames until the condition holds; the time-out is generous because
		/// the message loops spin on shared cores.
		/// </summary>
		public static void RunUntil(Game1 game, Func<bool> condition, string what, int seconds = 60)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition())
			{
				Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out waiting for " + what);
				game.RunOneFrame();
			}
		}

		/// <summary>
		/// A message of the given type with ints, floats, strings and pizzas, in order.
		/// </summary>
		public static NetOutgoingMessage Write(NetOutgoingMessage message, NetworkMessages type, params object[] values)
		{
			message.Write((int)type);
			foreach (object value in values)
			{
				if (value is int)
					message.Write((int)value);
				else if (value is float)
					message.Write((float)value);
				else if (value is string)
					message.Write((string)value);
				else
					Pizza.SerializePizza(message, (Pizza)value);
			}
			return message;
		}

		public static T Get<T>(object target, string field)
		{
			return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
		}

		public static void Set(object target, string field, object value)
		{
			target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
		}

		public static void Call(object target, string method)
		{
			target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, null);
		}

		/// <summary>
		/// A role screen as Program starts it, with its network client pointed at the test server.
		/// </summary>
		public static Game1 RoleGame(Role role, TestServer server)
		{
			Game1 game = new Game1(role, "127.0.0.1", server.Port);
			game.NetworkClient.Start();
			game.RunOneFrame();
			RunUntil(game, () => game.NetworkClient.Client.ConnectionStatus == NetConnectionStatus.Connected, "the connection");
			return game;
		}
	}

	/// <summary>
	/// The built program in its own process; its output is read line by line.
	/// </summary>
	sealed class ProgramProcess : IDisposable
	{
		readonly Process process;
		readonly BlockingCollection<string> lines = new BlockingCollection<string>();

		public ProgramProcess(params string[] args)
		{
			ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
			start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "PizzasPlease.dll"));
			foreach (string arg in args)
				start.ArgumentList.Add(arg);
			process = new Process { StartInfo = start };
			process.OutputDataReceived += (sender, e) => { if (e.Data != null) lines.Add(e.Data); };
			process.Start();
			process.BeginOutputReadLine();
		}

		public void WaitForLine(string text, int seconds = 60)
		{
			Stopwatch watch = Stopwatch.StartNew();
			string line;
			while (lines.TryTake(out line, TimeSpan.FromSeconds(Math.Max(0, seconds - watch.Elapsed.TotalSeconds))))
			{
				if (line.Contains(text))
					return;
			}
			Assert.Fail("the program never printed " + text);
		}

		public void WriteLine(string text)
		{
			process.StandardInput.WriteLine(text);
			process.StandardInput.Flush();
		}

		public void Dispose()
		{
			if (!process.HasExited)
				process.Kill(true);
			process.Dispose();
		}
	}

	/// <summary>
	/// A loopback server in the test, speaking the game's messages through the same library.
	/// </summary>
	sealed class TestServer : IDisposable
	{
		public readonly int Port = Support.FreePort();
		readonly NetServer server;

		public TestServer()
		{
			server = new NetServer(new NetPeerConfiguration("PizzasPlease") { Port = Port });
			server.Start();
		}

		public void Send(NetworkMessages type, params object[] values)
		{
			server.SendToAll(Support.Write(server.CreateMessage(), type, values), NetDeliveryMethod.ReliableOrdered);
		}

		/// <summary>
		/// The next data message of that type, past its type; pump runs game frames while it waits.
		/// </summary>
		public NetIncomingMessage Receive(NetworkMessages type, Action pump, int seconds = 60)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (true)
			{
				Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out waiting for " + type);
				NetIncomingMessage message = server.ReadMessage();
				if (message == null)
					pump();
				else if (message.MessageType == NetIncomingMessageType.Data && message.ReadInt32() == (int)type)
					return message;
			}
		}

		public void Dispose()
		{
			server.Shutdown("test over");
		}
	}
}
