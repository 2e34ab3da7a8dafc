/*
 * Tests the Pizza model: random orders drawn from the shared Global.RNG, name modifiers that
 * change toppings, the readable name, and the score a pizza gets against a goal. Each test that
 * draws from Global.RNG seeds it first, so its run repeats exactly. The Make helper builds pizzas
 * directly, so most checks do not depend on the random generator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace PizzasPlease.Tests
{
	public class PizzaTests
	{
		/// <summary>
		/// Each (topping, count) pair becomes count copies of position (0, 0), so (HAM, 3) puts
		/// three pieces of ham at the same spot; these tests look only at how many pieces there
		/// are.
		/// </summary>
		static Pizza Make(Pizza.Base crust, Pizza.Size size, string name, params (Pizza.Toppings, int)[] toppings)
		{
			Pizza pizza = new Pizza { PizzaBase = crust, PizzaSize = size, Name = name };
			foreach ((Pizza.Toppings topping, int count) in toppings)
				pizza.PizzaToppings.Add(topping, Enumerable.Repeat(Tuple.Create(0f, 0f), count).ToList());
			return pizza;
		}

		[Fact]
		public void OrdersAreTrueRandomOrPremadeAndSomeCarryAModifier()
		{
			string[] modifiers = { "Vegetarian ", "Meat Lover's ", "Vege Hater's ", "Vegephile ", "Spicy ", "Palm Tree ", "Virgin " };
			int plain = 0, premade = 0, modified = 0;
			// Seed 7 fixes all 2000 draws, and the ranges below still leave room around the
			// expected split.
			Global.RNG = new Random(7);
			for (int i = 0; i < 2000; i++)
			{
				Pizza order = Pizza.GetRandom();
				// An empty name marks a freely built order of one to four toppings. A named order
				// counts as modified when it starts with one of the seven prefixes, each of which
				// ends in a space, and as premade otherwise.
				if (order.Name == "")
				{
					plain++;
					Assert.InRange(order.PizzaToppings.Count, 1, 4);
				}
				else if (modifiers.Any(m => order.Name.StartsWith(m)))
					modified++;
				else
					premade++;
				// Random piece counts are three, six or nine.
				Assert.All(order.PizzaToppings.Values, pieces => Assert.Contains(pieces.Count, new[] { 3, 6, 9 }));
			}
			// Out of 2000 orders, about half are plain (1000 ± 150) and half are named (premade
			// plus modified in the same range), and about a quarter are modified (500 ± 150).
			Assert.InRange(plain, 850, 1150);
			Assert.InRange(modified, 350, 650);
			Assert.InRange(premade + modified, 850, 1150);
		}

		[Fact]
		public void ModifiersAddSixPiecesAndTakeToppingsOff()
		{
			// With seed 3, the 200 draws must reach all seven modifiers, as the final assert
			// checks.
			Global.RNG = new Random(3);
			HashSet<string> seen = new HashSet<string>();
			for (int i = 0; i < 200; i++)
			{
				Pizza pizza = Make(Pizza.Base.PAN, Pizza.Size.LARGE, "Hawaiian", (Pizza.Toppings.HAM, 3), (Pizza.Toppings.PINEAPPLE, 9));
				pizza.AddModifier();
				// Cutting the trailing " Hawaiian" leaves the modifier without its space, e.g.
				// "Spicy Hawaiian" gives "Spicy".
				string modifier = pizza.Name.Substring(0, pizza.Name.Length - " Hawaiian".Length);
				seen.Add(modifier);
				Dictionary<Pizza.Toppings, int> counts = pizza.PizzaToppings.ToDictionary(p => p.Key, p => p.Value.Count);
				switch (modifier)
				{
					case "Vegetarian":
						// Starting from 3 ham and 9 pineapple: Vegetarian drops the ham, Vege
						// Hater's drops the pineapple, Virgin drops both, and Palm Tree leaves
						// both as they were.
						Assert.Equal(new Dictionary<Pizza.Toppings, int> { { Pizza.Toppings.PINEAPPLE, 9 } }, counts);
						break;
					case "Meat Lover's":
						// A topping already on the pizza keeps its count.
						Assert.Equal(new Dictionary<Pizza.Toppings, int> { { Pizza.Toppings.HAM, 3 }, { Pizza.Toppings.PINEAPPLE, 9 }, { Pizza.Toppings.PEPPERONI, 6 } }, counts);
						break;
					case "Vege Hater's":
						Assert.Equal(new Dictionary<Pizza.Toppings, int> { { Pizza.Toppings.HAM, 3 } }, counts);
						break;
					case "Palm Tree":
						Assert.Equal(new Dictionary<Pizza.Toppings, int> { { Pizza.Toppings.HAM, 3 }, { Pizza.Toppings.PINEAPPLE, 9 } }, counts);
						break;
					case "Virgin":
						Assert.Empty(counts);
						break;
					default:
						// Vegephile and Spicy both leave six pepper pieces; the other toppings are
						// not checked in this branch.
						Assert.Contains(modifier, new[] { "Vegephile", "Spicy" });
						Assert.Equal(6, counts[Pizza.Toppings.PEPPER]);
						break;
				}
			}
			Assert.Equal(7, seen.Count);
		}

		[Fact]
		public void PrettyStringNamesAPizzaOrListsItsToppings()
		{
			// A named pizza reads size, crust, name. An unnamed one reads size and crust, then
			// lists its toppings with "and" before the last one. In these cases 3 pieces read
			// "Less", 9 read "Extra", and 4 or 6 have no prefix.
			Assert.Equal("Large Pan Hawaiian", Make(Pizza.Base.PAN, Pizza.Size.LARGE, "Hawaiian", (Pizza.Toppings.HAM, 3)).ToPrettyString());
			Assert.Equal("Medium Stuffed Crust", Make(Pizza.Base.STUFFEDCRUST, Pizza.Size.MEDIUM, "").ToPrettyString());
			Assert.Equal("Small Italian with Ham and Extra Mushroom",
				Make(Pizza.Base.ITALIAN, Pizza.Size.SMALL, "", (Pizza.Toppings.HAM, 6), (Pizza.Toppings.MUSHROOM, 9)).ToPrettyString());
			Assert.Equal("Small Italian with Less Ham, Pepperoni and Extra Peppers",
				Make(Pizza.Base.ITALIAN, Pizza.Size.SMALL, "", (Pizza.Toppings.HAM, 3), (Pizza.Toppings.PEPPERONI, 4), (Pizza.Toppings.PEPPER, 9)).ToPrettyString());
		}

		[Fact]
		public void DistanceFromGoalScoresCrustSizeAndToppings()
		{
			Pizza goal = Make(Pizza.Base.PAN, Pizza.Size.LARGE, "", (Pizza.Toppings.HAM, 6), (Pizza.Toppings.MUSHROOM, 6));
			Assert.Equal(1f, Make(Pizza.Base.PAN, Pizza.Size.LARGE, "", (Pizza.Toppings.HAM, 6), (Pizza.Toppings.MUSHROOM, 6)).GetDistanceFromGoalPizza(goal), 3);
			Assert.Equal(0.5f, Make(Pizza.Base.ITALIAN, Pizza.Size.LARGE, "", (Pizza.Toppings.HAM, 6), (Pizza.Toppings.MUSHROOM, 6)).GetDistanceFromGoalPizza(goal), 3);
			Assert.Equal(0.7f, Make(Pizza.Base.PAN, Pizza.Size.SMALL, "", (Pizza.Toppings.HAM, 6), (Pizza.Toppings.MUSHROOM, 6)).GetDistanceFromGoalPizza(goal), 3);
			// Wrong crust gives 0.5 and wrong size gives 0.7, but both together give 0.2 rather
			// than 0.35, so the penalties fit a subtraction: 1 − 0.5 − 0.3.
			Assert.Equal(0.2f, Make(Pizza.Base.ITALIAN, Pizza.Size.SMALL, "", (Pizza.Toppings.HAM, 6), (Pizza.Toppings.MUSHROOM, 6)).GetDistanceFromGoalPizza(goal), 3);
			// A missing topping and an extra one each multiply by 0.75.
			Assert.Equal(0.75f, Make(Pizza.Base.PAN, Pizza.Size.LARGE, "", (Pizza.Toppings.HAM, 6)).GetDistanceFromGoalPizza(goal), 3);
			// The missing mushroom and the extra pepper each multiply by 0.75, giving 0.5625. In
			// the next case, ham is two pieces short, which costs 10 percent (0.9). Mushroom is
			// seven pieces over but is capped at five, which costs 25 percent (0.75).
			Assert.Equal(0.5625f, Make(Pizza.Base.PAN, Pizza.Size.LARGE, "", (Pizza.Toppings.HAM, 6), (Pizza.Toppings.PEPPER, 6)).GetDistanceFromGoalPizza(goal), 3);
			// Each piece off costs 5 percent, at most five pieces a topping.
			Assert.Equal(0.9f * 0.75f, Make(Pizza.Base.PAN, Pizza.Size.LARGE, "", (Pizza.Toppings.HAM, 4), (Pizza.Toppings.MUSHROOM, 13)).GetDistanceFromGoalPizza(goal), 3);
		}
	}
}
