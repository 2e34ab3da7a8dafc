using System;

namespace PizzasPlease
{
	// So that no matter what, everyone shared the same
	// exact rng for random chances.  I don't want to be
	// creating an RNG in an update loop but that 
	// shouldn't actually lead to other problems.
	static class Global 
	{
		/// <summary>
		/// One shared instance, so every caller draws from the same random sequence instead of
		/// making new ones.
		/// </summary>
		public static Random RNG = new Random();
	}
}
