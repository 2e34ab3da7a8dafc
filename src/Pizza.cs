/*
 * Models one pizza order as a crust, a size, a piece count per topping and a doneness value, and
 * builds orders at random from the shared generator in Global. GetRandom picks between a fully
 * random pizza and a named premade from GetIngredientsFromPremade, which AddModifier may then
 * rename and retop. AddTopping is the only builder of topping lists, and the piece count it picks
 * is what ToPrettyString and GetDistanceFromGoalPizza read back. SerializePizza and
 * DeserializePizza write and read the same field order over Lidgren messages, so a pizza built on
 * one peer can be rebuilt on another.
 */
using Lidgren.Network;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PizzasPlease
{
	// Represents a pizza we can pass around.
	class Pizza
	{
		// To tell us what kind of pizza we're making.
		// FUN FACT: One time I went into Pizza Hut and they had
		// stuffed crust, pan crust, and Italian crust pizzas!
		public enum Base
		{
			/// <summary>
			/// Values are cast from random ints and written to the network as ints, so declaration
			/// order is part of the wire format here and in Size and Toppings.
			/// </summary>
			ITALIAN,
			PAN,
			STUFFEDCRUST
		};

		// To tell us how big we should make the pizza.
		public enum Size
		{
			SMALL,
			MEDIUM,
			LARGE
		};

		// To tell us what toppings to put on the pizza.
		public enum Toppings
		{
			PEPPERONI,
			PINEAPPLE,
			HAM, // or bacon
			MUSHROOM,
			PEPPER // or capsicum (optional)
		};


		// misc names for pizza toppings
		private static Dictionary<Toppings, string> ToppingStrings = new Dictionary<Toppings, string>
		{
			{ Toppings.PEPPERONI, "Pepperoni" },
			{ Toppings.PEPPER, "Peppers" },
			{ Toppings.MUSHROOM, "Mushroom" },
			{ Toppings.HAM, "Ham" },
			{ Toppings.PINEAPPLE, "Pineapple" }
		};

		// Everything we need to know about a pizza.
		public Base PizzaBase;
		public Size PizzaSize;
		/// <summary>
		/// Each topping maps to one (x, y) pair per piece on the pizza; the list length is the
		/// piece count that comparisons and descriptions use.
		/// </summary>
		public Dictionary<Toppings,List<Tuple<float,float>>> PizzaToppings;
		/// <summary>
		/// Defaults to 100 and is always the last field serialized.
		/// </summary>
		public float PercentCooked;
		public string Name;

		public Pizza()
		{
			PizzaBase = Base.ITALIAN;
			PizzaSize = Size.MEDIUM;
			PizzaToppings = new Dictionary<Toppings, List<Tuple<float, float>>>();
			PercentCooked = 100.0f;
			Name = "";
		}

		// Add a topping to the pizza.
		// random tells us whether or not to vary
		// how many pieces of the topping go on
		public void AddTopping(Toppings topping, bool random)
		{
			// With random set, r in 0–4 gives 3 pieces (5%), 81–99 gives 9 (19%), and anything
			// else keeps the default 6.
			int max = 6;
			if (random)
			{
				int r = Global.RNG.Next(100);
				if (r < 5)
					max = 3;
				else if (r > 80)
					max = 9;
			}

			List<Tuple<float, float>> positions = new List<Tuple<float, float>>();
			for (int i = 0; i < max; ++i)
			{
				positions.Add(new Tuple<float, float>(0,0));
			}
			// Dictionary.Add throws if the topping is already present, so callers check
			// ContainsKey before calling this.
			PizzaToppings.Add(topping, positions);
		}

		public static Pizza GetRandom()
		{
			// r 0–49 gives a fully random pizza; 50–99 gives a premade, and 76–99 of those also
			// get a modifier, so about a quarter of all pizzas are modified.
			int r = Global.RNG.Next(100);
			if (r < 50)
				return GetTrueRandom();
			else
			{
				Pizza rnd = GetRandomPremade();
				if (r > 75)
					rnd.AddModifier();

				return rnd;
			}
		}

		public static Pizza GetTrueRandom()
		{
			Pizza rnd = new Pizza();
			// Next(n) returns 0 to n-1, so every enum value can be chosen.
			rnd.PizzaBase = (Pizza.Base)Global.RNG.Next(Enum.GetNames(typeof(Pizza.Base)).Length);
			rnd.PizzaSize = (Pizza.Size)Global.RNG.Next(Enum.GetNames(typeof(Pizza.Size)).Length);
			// Picks 1 to 4 distinct toppings out of five, so the retry loop below always has an
			// unused topping left to find.
			int r = 1 + Global.RNG.Next(4);
			for (int i = 0; i < r; ++i)
			{
				Toppings t = (Pizza.Toppings)Global.RNG.Next(Enum.GetNames(typeof(Pizza.Toppings)).Length);
				while (rnd.PizzaToppings.ContainsKey(t))
				{
					t = (Pizza.Toppings)Global.RNG.Next(Enum.GetNames(typeof(Pizza.Toppings)).Length);
				}
				rnd.AddTopping(t, true);
			}
			rnd.PercentCooked = 100.0f;
			return rnd;
		}

		public static Pizza GetRandomPremade()
		{
			Pizza rnd = new Pizza();
			rnd.PizzaBase = (Pizza.Base)Global.RNG.Next(Enum.GetNames(typeof(Pizza.Base)).Length);
			rnd.PizzaSize = (Pizza.Size)Global.RNG.Next(Enum.GetNames(typeof(Pizza.Size)).Length);
			// Item1 is the premade name and Item2 its topping list, which holds no duplicates, so
			// AddTopping cannot throw here.
			Tuple<string, List<Pizza.Toppings>> output = GetIngredientsFromPremade();
			string name = output.Item1;
			var list = output.Item2;
			foreach (Toppings t in list)
			{
				rnd.AddTopping(t, true);
			}
			rnd.Name = name;
			return rnd;
		}

		// For modifying pizzas to be of the 
		// 'vegetarian style' or 'meat lover's style'
		// they can take toppings off, or leave them off
		public void AddModifier()
		{
			// Each of the seven cases is equally likely; the chosen word is prefixed to the
			// existing name, turning "Hawaiian" into "Vegetarian Hawaiian" for example.
			string modifier = "";
			int total = 7;
			int r = Global.RNG.Next(total);
			List<Toppings> addToppings = new List<Toppings>();
			List<Toppings> subtractToppings = new List<Toppings>();
			switch (r)
			{
				case 0:
					modifier = "Vegetarian";
					subtractToppings.Add(Toppings.PEPPERONI);
					subtractToppings.Add(Toppings.HAM);
					break;
				case 1:
					modifier = "Meat Lover's";
					addToppings.Add(Toppings.PEPPERONI);
					addToppings.Add(Toppings.HAM);
					break;
				case 2:
					modifier = "Vege Hater's";
					subtractToppings.Add(Toppings.MUSHROOM);
					subtractToppings.Add(Toppings.PEPPER);
					subtractToppings.Add(Toppings.PINEAPPLE);
					break;
				case 3:
					modifier = "Vegephile";
					addToppings.Add(Toppings.MUSHROOM);
					addToppings.Add(Toppings.PEPPER);
					addToppings.Add(Toppings.PINEAPPLE);
					break;
				case 4:
					modifier = "Spicy";
					addToppings.Add(Toppings.PEPPER);
					break;
				case 5:
					modifier = "Palm Tree";
					addToppings.Add(Toppings.PINEAPPLE);
					subtractToppings.Add(Toppings.PEPPERONI);
					break;
				case 6:
					modifier = "Virgin";
					subtractToppings.Add(Toppings.MUSHROOM);
					subtractToppings.Add(Toppings.PEPPER);
					subtractToppings.Add(Toppings.PINEAPPLE);
					subtractToppings.Add(Toppings.HAM);
					subtractToppings.Add(Toppings.PEPPERONI);
					break;
			}
			Name = modifier + " " + Name;
			// Added toppings always get the fixed 6 pieces, and toppings already present are left
			// alone to avoid a duplicate-key throw.
			addToppings.ForEach((topping) => { if(!PizzaToppings.ContainsKey(topping)) { AddTopping(topping, false); } });
			subtractToppings.ForEach((topping) => { if (PizzaToppings.ContainsKey(topping)) { PizzaToppings.Remove(topping); } });
		}

		private static Tuple<string, List<Pizza.Toppings>> GetIngredientsFromPremade()
		{
			// r ranges over 0–13, matching the fourteen cases; default shares the Hawaiian case.
			int num = 14;
			int r = Global.RNG.Next(num);
			List<Pizza.Toppings> ingredients = new List<Pizza.Toppings>();
			string name = "";
			switch (r)
			{
				default:
				case 0:
					name = "Hawaiian";
					ingredients.Add(Toppings.HAM);
					ingredients.Add(Toppings.PINEAPPLE);
					break;
				case 1:
					name = "American Hot";
					ingredients.Add(Toppings.PEPPERONI);
					ingredients.Add(Toppings.PEPPER);
					break;
				case 2:
					name = "Meat Feast";
					ingredients.Add(Toppings.HAM);
					ingredients.Add(Toppings.PEPPERONI);
					break;
				case 3:
					name = "Vegetarian";
					ingredients.Add(Toppings.MUSHROOM);
					ingredients.Add(Toppings.PEPPER);
					ingredients.Add(Toppings.PINEAPPLE);
					break;
				case 4:
					name = "Pepperonly";
					ingredients.Add(Toppings.PEPPER);
					ingredients.Add(Toppings.PEPPERONI);
					break;
				case 5:
					name = "The Three Ps";
					ingredients.Add(Toppings.PEPPER);
					ingredients.Add(Toppings.PEPPERONI);
					ingredients.Add(Toppings.PINEAPPLE);
					break;
				case 6:
					name = "Tropical";
					ingredients.Add(Toppings.PEPPER);
					ingredients.Add(Toppings.PINEAPPLE);
					break;
				case 7:
					name = "Manager's Special";
					ingredients.Add(Toppings.MUSHROOM);
					ingredients.Add(Toppings.PEPPER);
					ingredients.Add(Toppings.PINEAPPLE);
					ingredients.Add(Toppings.HAM);
					break;
				case 8:
					name = "Funghi";
					ingredients.Add(Toppings.MUSHROOM);
					break;
				case 9:
					name = "The Big One";
					ingredients.Add(Toppings.HAM);
					ingredients.Add(Toppings.MUSHROOM);
					ingredients.Add(Toppings.PEPPER);
					ingredients.Add(Toppings.PEPPERONI);
					ingredients.Add(Toppings.PINEAPPLE);
					break;
				case 10:
					// Leaves the ingredient list empty, giving a pizza with no toppings.
					name = "Margherita";
					break;
				case 11:
					name = "The Large Ham";
					ingredients.Add(Toppings.HAM);
					break;
				case 12:
					name = "Funghi Prosciutto";
					ingredients.Add(Toppings.HAM);
					ingredients.Add(Toppings.MUSHROOM);
					break;
				case 13:
					name = "Funghi Peperoni";
					ingredients.Add(Toppings.MUSHROOM);
					ingredients.Add(Toppings.PEPPER);
					break;
			}
			return new Tuple<string, List<Toppings>>(name, ingredients);
		}

		// Make a string that has all the deets about the pizza.
		public string ToPrettyString()
		{
			// Named pizzas are described by name only, so piece counts and any toppings a modifier
			// changed do not appear.
			if(Name != "")
			{
				return SizeToString(PizzaSize) + " " + BaseToString(PizzaBase) + " " + Name;
			}
			else
			{
				string prettyString = "";

				prettyString +=  SizeToString(PizzaSize) + " " + BaseToString(PizzaBase);
				if (PizzaToppings.Count > 0)
				{
					prettyString += " with ";
					int count = 0;
					int max = PizzaToppings.Count;
					foreach (Toppings t in PizzaToppings.Keys)
					{
						var pos = PizzaToppings[t];
						string name = ToppingToString(t);
						// Counts come from AddTopping: 3 pieces reads as "Less Ham", 9 as "Extra
						// Ham", and 6 plain.
						if (pos.Count < 4)
							name = "Less " + name;
						else if (pos.Count > 8)
							name = "Extra " + name;

						// Joins names as "A, B and C"; a single topping is added with no
						// separator.
						if (count == 0)
							prettyString += name;
						else if (count == max - 1)
							prettyString += " and " + name;
						else
							prettyString += ", " + name;
						count++;
					}
				}


				return prettyString;

			}
		}

		/// <summary>
		/// Writes name, base, size, topping count, then per topping its id, piece count and
		/// coordinate pairs, then PercentCooked; DeserializePizza must read in exactly this order.
		/// </summary>
		public static NetOutgoingMessage SerializePizza(NetOutgoingMessage message, Pizza pizza)
		{
			// Name of pizza
			message.Write(pizza.Name);
			// Base of pizza
			message.Write((int)pizza.PizzaBase);
			// Size of pizza
			message.Write((int)pizza.PizzaSize);
			// Toppings
			int toppingCount = pizza.PizzaToppings.Count;
			message.Write(toppingCount);
			for (int i = 0; i < toppingCount; ++i)
			{
				// ElementAt enumerates the dictionary each time, giving the same order a foreach
				// would.
				Pizza.Toppings curTopping = pizza.PizzaToppings.ElementAt(i).Key;
				message.Write((int)curTopping);
				message.Write(pizza.PizzaToppings[curTopping].Count);
				foreach (Tuple<float, float> b in pizza.PizzaToppings[curTopping])
				{
					message.Write(b.Item1);
					message.Write(b.Item2);
				}
			}
			// Percent Cooked
			message.Write(pizza.PercentCooked);
			return message;
		}

		/// <summary>
		/// Reads fields in the order SerializePizza writes them and builds a new Pizza from them.
		/// </summary>
		public static Pizza DeserializePizza(NetIncomingMessage message)
		{
			Pizza pizza = new Pizza();
			pizza.Name = message.ReadString();
			pizza.PizzaBase = (Pizza.Base)message.ReadInt32();
			pizza.PizzaSize = (Pizza.Size)message.ReadInt32();
			int toppingCount = message.ReadInt32();
			for (int i = 0; i < toppingCount; ++i)
			{
				Pizza.Toppings curTopping = (Pizza.Toppings)message.ReadInt32();
				int count = message.ReadInt32();
				List<Tuple<float, float>> positions = new List<Tuple<float, float>>();
				for (int a = 0; a < count; ++a)
				{
					float x = message.ReadFloat();
					float y = message.ReadFloat();
					positions.Add(new Tuple<float, float>(x, y));
				}
				// A repeated topping id in the message makes Add throw.
				pizza.PizzaToppings.Add(curTopping, positions);
			}
			// Percent Cooked
			pizza.PercentCooked = message.ReadFloat();
			return pizza;
		}

		// Basic dump to string
		public override string ToString()
		{
			// Lists raw enum names and piece counts, unlike ToPrettyString's friendly wording.
			string result = "";
			result += "Pizza:" + Environment.NewLine;
			result += "  " + PizzaSize.ToString() + Environment.NewLine;
			result += "  " + PizzaBase.ToString() + Environment.NewLine;
			result += "  Toppings:" + Environment.NewLine;
			foreach (Toppings t in PizzaToppings.Keys)
			{
				result += "    " + t + " : " + PizzaToppings[t].Count + " counts" + Environment.NewLine;
			}
			result += "  Percent cooked: " + PercentCooked;
			return result;
		}

		// This compares a pizza to a goal and returns a
		// percentage saying how closely they match eachother.
		public float GetDistanceFromGoalPizza(Pizza goal)
		{
			// Example: same base, different size gives 0.7; Ham at 9 pieces against 6 multiplies
			// by 0.85 to 0.595; a goal Mushroom missing here multiplies by 0.75 to about 0.446.
			float distance = 1.0f;

			if (this.PizzaBase != goal.PizzaBase)
				distance -= 0.5f;
			if (this.PizzaSize != goal.PizzaSize)
				distance -= 0.3f;

			// Each topping misplaced by one worth 5%
			// each topping missing is worth 25%
			this.PizzaToppings.Keys.ToList().ForEach((topping) =>
			{
				if (!goal.PizzaToppings.ContainsKey(topping))
				{
					distance *= 0.75f;
					return;
				}
				int toppingDist = Math.Abs(this.PizzaToppings[topping].Count - goal.PizzaToppings[topping].Count);
				// Caps the piece difference at 5, so a present topping never costs more than a
				// factor of 0.75.
				toppingDist = Math.Min(toppingDist, 5);
				toppingDist = Math.Max(toppingDist, 0);
				float goodness = 1 - (0.05f * toppingDist);
				distance *= goodness;
			});
			// Toppings the goal has but this pizza lacks cost the same 0.75 factor as extras in
			// the first pass.
			goal.PizzaToppings.Keys.ToList().ForEach((topping) => { if (!this.PizzaToppings.ContainsKey(topping)) distance *= 0.75f; });

			return distance;
		}

		public static string BaseToString(Base b)
		{
			switch(b)
			{
				case Base.ITALIAN:
					return "Italian";
				case Base.PAN:
					return "Pan";
				case Base.STUFFEDCRUST:
					return "Stuffed Crust";
				// Reached for out-of-range ints, such as a cast from a deserialized value.
				default:
					return "Unknown Crust?";
			}
		}

		public static string SizeToString(Size s)
		{
			switch(s)
			{
				case Size.SMALL:
					return "Small";
				case Size.MEDIUM:
					return "Medium";
				case Size.LARGE:
					return "Large";
				default:
					return "Unknown Size?";
			}
		}

		public static string ToppingToString(Toppings topping)
		{
			// The dictionary indexer throws KeyNotFoundException for a value missing from
			// ToppingStrings.
			return ToppingStrings[topping];
		}
	}
}
