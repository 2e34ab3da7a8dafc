/*
 * Drives a Game1 client in each role through its screens. A TestServer stands in for the game
 * server, or there is no server at all when the address is null. Support helpers read, set and
 * call members by name, and they run frames until a condition holds or a named message reaches the
 * test server. Messages from the server act only on later frames, so each check first runs the
 * game forward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using PizzasPlease.Client;
using PizzasPlease.Client.Minigames;
using Xunit;

namespace PizzasPlease.Tests
{
	public class RoleScreenTests
	{
		[Fact]
		public void ChefPutsAToppingFromTheConveyorOnThePizzaAndSendsIt()
		{
			using TestServer server = new TestServer();
			using Game1 game = Support.RoleGame(Role.CHEF, server);
			ChefState chef = (ChefState)game.CurrentGameState;

			// These are the same three ints the assistant ships later: sender id (77 here), the
			// topping, and 30.
			server.Send(NetworkMessages.SENDTOPPING, 77, (int)Pizza.Toppings.MUSHROOM, 30);
			Support.RunUntil(game, () => chef.tray.Ingredients.Count == 1, "the topping on the conveyor");
			DrawableIngredient mushroom = chef.tray.Ingredients[0];
			Assert.Equal(Pizza.Toppings.MUSHROOM, mushroom.type);
			float x = mushroom.screenPos.X;
			// The conveyor moves the topping to the right, so the test waits until X has grown by
			// more than 5.
			Support.RunUntil(game, () => mushroom.screenPos.X > x + 5, "the conveyor to carry it");

			// Dragged to the pizza's centre and let go there.
			mushroom.screenPos = chef.pizza.GetBounds().Center.ToVector2();
			mushroom.Update(new GameTime());
			mushroom.SetDragged(true);
			game.RunOneFrame();
			// Once the topping is dropped at the pizza's centre, it leaves the tray. The sent
			// pizza later shows this mushroom at offset (0, 0).
			Assert.Empty(chef.tray.Ingredients);

			// SendPizza is called by name. It clears the chef's pizza at once, but the message
			// goes out on a later frame.
			Support.Call(chef, "SendPizza");
			Assert.Null(chef.pizza);
			NetIncomingMessage sent = server.Receive(NetworkMessages.SENDPIZZA, game.RunOneFrame);
			// The body is the sender id, a string skipped here, and then the pizza. The chef's
			// pizza starts as a medium stuffed crust.
			Assert.Equal(game.ID, sent.ReadInt32());
			sent.ReadString();
			Pizza pizza = Pizza.DeserializePizza(sent);
			Assert.Equal(Pizza.Base.STUFFEDCRUST, pizza.PizzaBase);
			Assert.Equal(Pizza.Size.MEDIUM, pizza.PizzaSize);
			Assert.Equal(Tuple.Create(0f, 0f), Assert.Single(pizza.PizzaToppings[Pizza.Toppings.MUSHROOM]));
		}

		[Fact]
		public void AssistantWinsToppingsInAMinigameAndShipsThem()
		{
			using TestServer server = new TestServer();
			using Game1 game = Support.RoleGame(Role.ASSISTANT, server);
			AssistantState assistant = (AssistantState)game.CurrentGameState;

			IngredientSelector menu = Support.Get<IngredientSelector>(assistant, "ingredientMenu");
			// Setting the selector's fields stands for a click. The next frame opens a minigame
			// and locks the menu until it ends.
			menu.ClickedTopping = Pizza.Toppings.PINEAPPLE;
			menu.HasClickedTopping = true;
			game.RunOneFrame();
			Assert.True(assistant.IsInMinigame);
			Assert.False(menu.CanClick);
			Support.RunUntil(game, () => !assistant.IsInMinigame, "the minigame's end");

			// No key was pressed: one topping is won.
			DrawableIngredient won = Assert.Single(assistant.Tray.Ingredients);
			Assert.Equal(Pizza.Toppings.PINEAPPLE, won.type);
			// At (470, 30) the won topping is shipped on a coming frame: the message carries the
			// game ID, the topping and 30, and afterwards the tray is empty.
			won.screenPos = new Vector2(470, 30);
			NetIncomingMessage shipped = server.Receive(NetworkMessages.SENDTOPPING, game.RunOneFrame);
			Assert.Equal(new[] { game.ID, (int)Pizza.Toppings.PINEAPPLE, 30 }, new[] { shipped.ReadInt32(), shipped.ReadInt32(), shipped.ReadInt32() });
			Assert.Empty(assistant.Tray.Ingredients);
		}

		[Fact]
		public void ManagerDeliversTheShownPizzaForAnOrder()
		{
			using TestServer server = new TestServer();
			using Game1 game = Support.RoleGame(Role.MANAGER, server);
			ManagerState manager = (ManagerState)game.CurrentGameState;

			// The order is a mushroom Funghi. The made pizza is a different one, a large with one
			// ham at offset (4, −6), so the delivery below must carry the shown pizza and not the
			// ordered one.
			Pizza ordered = new Pizza { Name = "Funghi" };
			ordered.AddTopping(Pizza.Toppings.MUSHROOM, false);
			Pizza made = new Pizza { PizzaSize = Pizza.Size.LARGE };
			made.PizzaToppings[Pizza.Toppings.HAM] = new List<Tuple<float, float>> { Tuple.Create(4f, -6f) };
			server.Send(NetworkMessages.SENDPIZZAORDER, 42, "Pizza Hot", ordered);
			server.Send(NetworkMessages.SENDPIZZA, 7, "Pizza Hot", made);
			List<Tuple<Pizza, string>> received = Support.Get<List<Tuple<Pizza, string>>>(manager, "receivedPizzas");
			Support.RunUntil(game, () => received.Count == 1, "the chef's pizza");
			Dictionary<int, Tuple<int, Rectangle>> slots = Support.Get<Dictionary<int, Tuple<int, Rectangle>>>(manager, "pendingOrderRects");
			// Order 42 fills the single slot. The ham is drawn at (244, 159), which is its (4, −6)
			// offset added to a centre at (240, 165).
			Assert.Equal(42, Assert.Single(slots).Value.Item1);
			// Drawn at its offset from the centre of the shown pizza.
			Assert.Equal(new Vector2(244, 159), Support.Get<DrawablePizza>(manager, "currentDrawnPizza").Ingredients.Single().screenPos);

			// What a click on the order's slot does with the pizza shown.
			manager.SubmitOrder(received[0], 42);
			// The delivery carries order id 42, the company from the chef's message, and the made
			// pizza, compared through its ToString.
			NetIncomingMessage delivery = server.Receive(NetworkMessages.SENDPIZZADELIVERY, game.RunOneFrame);
			Assert.Equal(42, delivery.ReadInt32());
			Assert.Equal("Pizza Hot", delivery.ReadString());
			Assert.Equal(made.ToString(), Pizza.DeserializePizza(delivery).ToString());
		}

		[Fact]
		public void EnergyRangesSetTheConveyorSpeedAndABreakdownSwapsTheButtons()
		{
			using Game1 game = new Game1(Role.ASSISTANT, null, 0);
			// With no address given, one frame is enough to reach the assistant screen.
			game.RunOneFrame();
			AssistantState assistant = (AssistantState)game.CurrentGameState;
			EnergyPanel panel = Support.Get<EnergyPanel>(assistant, "energyPanel");
			EnergyMeter meter = Support.Get<EnergyMeter>(panel, "energyMeter");
			Func<float> speed = () => Support.Get<float>(assistant.Tray, "goalConveyorSpeed");

			// With decay at zero, only AddEnergy changes the meter. Each expected speed depends on
			// the total built up from 50 by all the earlier steps, so their order matters.
			meter.DecayPerSecond = 0;
			meter.Energy = 50;
			(float add, float speed)[] steps = { (60, 3), (100, 0), (-160, 1), (-50, 0), (15, 1) };
			foreach ((float add, float expected) in steps)
			{
				meter.AddEnergy(add);
				Assert.Equal(expected, speed());
			}

			// A zero timer makes the next frame break the meter down. That stops the conveyor and
			// swaps the enabled buttons until Fix is called.
			Support.Set(meter, "timeUntilNextBreakDown", 0f);
			game.RunOneFrame();
			Assert.True(meter.IsBrokenDown);
			Assert.Equal(0f, speed());
			Assert.False(Support.Get<bool>(panel, "addButtonEnabled"));
			Assert.True(Support.Get<bool>(panel, "fixButtonEnabled"));
			meter.Fix();
			Assert.False(meter.IsBrokenDown);
		}

		[Fact]
		public void MinigamesCountTheToppingsWon()
		{
			using Game1 game = new Game1(Role.ASSISTANT, null, 0);
			game.RunOneFrame();
			AssistantState assistant = (AssistantState)game.CurrentGameState;
			// Single requires exactly one minigame of each kind.
			TypingMinigame typing = assistant.Minigames.OfType<TypingMinigame>().Single();
			GuitarHeroMinigame rhythm = assistant.Minigames.OfType<GuitarHeroMinigame>().Single();

			// Typing: eight correct letters and a wrong one win five, the whole word six.
			foreach ((int correct, string typed, int won) in new[] { (8, "#", 5), (9, "", 6) })
			{
				typing.Start();
				string goal = Support.Get<string>(typing, "goalWord");
				// The goal word's first correct letters plus typed become the input. A correct
				// count of 9 only works if the word has at least nine letters, since Substring
				// would throw otherwise.
				Support.Set(typing, "wordSoFar", goal.Substring(0, correct) + typed);
				Support.Set(typing, "index", correct);
				// The tray is cleared first, so the count that follows holds only what End adds.
				assistant.Tray.Ingredients.Clear();
				typing.End();
				Assert.Equal(won, assistant.Tray.Ingredients.Count);
			}

			// Rhythm: one topping and one more a note hit, six at most.
			foreach ((int hits, int won) in new[] { (3, 4), (9, 6) })
			{
				rhythm.Start();
				// IngredientCount is set to one plus the hits: 3 hits give 4, and 9 hits would
				// give 10 but are capped at 6.
				Support.Set(rhythm, "IngredientCount", 1 + hits);
				assistant.Tray.Ingredients.Clear();
				rhythm.End();
				Assert.Equal(won, assistant.Tray.Ingredients.Count);
			}
		}
	}
}
