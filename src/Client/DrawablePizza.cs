/*
 * Represents a pizza on screen: a base texture chosen by crust type, a square size chosen by pizza
 * size, and a list of topping sprites drawn on top, all placed horizontally centered near the
 * bottom of the render area. One constructor makes an empty pizza; the other rebuilds a received
 * Pizza, placing each topping at its stored offset from the pizza center. ToPizza does the
 * reverse, turning each sprite's position into a center-relative offset grouped by topping type.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace PizzasPlease.Client
{
    class DrawablePizza
    {
        #region Fields

        internal Game1 Game;

        internal Rectangle Bounds;
        public List<DrawableIngredient> Ingredients;

        /// <summary>
        /// All three crust textures are loaded in both constructors before GetTexture runs, since
        /// GetTexture only chooses among these fields.
        /// </summary>
        Texture2D pan, stuffed, italian;
        public Pizza.Size pizzaSize;
        public Pizza.Base pizzaBase;
        internal Vector2 size;
        internal Vector2 origin;

        Texture2D baseTexture;
        #endregion

        #region Constructors

        public DrawablePizza(Game1 game, Pizza.Base pizzaBase, Pizza.Size pizzaSize)
        {
            Game = game;

            this.pizzaBase = pizzaBase;
            this.pizzaSize = pizzaSize;

            pan = Game.Content.Load<Texture2D>("pizza_pan");
            stuffed = Game.Content.Load<Texture2D>("pizza_stuffed");
            italian = Game.Content.Load<Texture2D>("pizza_italian");

            size = GetDimensions(pizzaSize);
            origin = size / 2;

            // The top edge sits margin pixels above the bottom of the render area. For MEDIUM,
            // size 100 and margin 140 put the bottom edge 40 pixels above the bottom; SMALL ends
            // 45 above it and LARGE 10.
            int margin = 140;

            switch (pizzaSize)
            {
                case Pizza.Size.SMALL:
                    margin = 120;
                    break;
                case Pizza.Size.MEDIUM:
                    margin = 140;
                    break;
                case Pizza.Size.LARGE:
                    margin = 160;
                    break;
            }

            // Subtracting half the width from the render center centers the pizza horizontally.
            Bounds = new Rectangle(Game.RenderRectangle.Center.X - (int)origin.X, Game.RenderRectangle.Height - margin, (int)size.X, (int)size.Y);

            baseTexture = GetTexture(pizzaBase);

            Ingredients = new List<DrawableIngredient>();
        }

        public DrawablePizza(Game1 game, Pizza pizza)
        {
            Game = game;

            pizzaBase = pizza.PizzaBase;
            pizzaSize = pizza.PizzaSize;

            pan = Game.Content.Load<Texture2D>("pizza_pan");
            stuffed = Game.Content.Load<Texture2D>("pizza_stuffed");
            italian = Game.Content.Load<Texture2D>("pizza_italian");

            size = GetDimensions(pizzaSize);
            origin = size / 2;

            // This constructor puts the bottom edge 30 pixels above the bottom for every size,
            // instead of using the margin table of the other constructor.
            Bounds = new Rectangle(Game.RenderRectangle.Center.X - (int)origin.X, Game.RenderRectangle.Height - (int)size.Y - 30, (int)size.X, (int)size.Y);

            baseTexture = GetTexture(pizzaBase);

            Ingredients = new List<DrawableIngredient>();

            foreach (Pizza.Toppings toppingType in pizza.PizzaToppings.Keys)
            {
                foreach(Tuple<float, float> offsets in pizza.PizzaToppings[toppingType])
                {
                    // Adding Bounds.Center turns offsets back into screen positions; an offset of
                    // (-10, 5) on a pizza centered at (240, 200) lands at (230, 205).
                    float x = offsets.Item1 + Bounds.Center.X;
                    float y = offsets.Item2 + Bounds.Center.Y;

                    Console.WriteLine(offsets);
                    Console.WriteLine(Bounds.Location);
                    Console.WriteLine(x + ", " + y);

                    // The type constructor also gives each topping a new random rotation.
                    DrawableIngredient ingredient = new DrawableIngredient(game, toppingType);
                    ingredient.screenPos = new Vector2(x, y);

                    Ingredients.Add(ingredient);
                }
            }
        }
        #endregion

        public void Update(GameTime gameTime)
        {
            Ingredients.ForEach(i => i.Update(gameTime));
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(baseTexture, Bounds, Color.White);
            Ingredients.ForEach(i => i.Draw(spriteBatch));
        }

        public Rectangle GetBounds()
        {
            return Bounds;
        }

        Vector2 GetDimensions(Pizza.Size pizzaSize)
        {
            // Unknown sizes fall back to 100, the same as MEDIUM.
            int length = 100;

            switch (pizzaSize)
            {
                case Pizza.Size.SMALL:
                    length = 75;
                    break;
                case Pizza.Size.MEDIUM:
                    length = 100;
                    break;
                case Pizza.Size.LARGE:
                    length = 150;
                    break;
            }

            return new Vector2(length, length);
        }

        Texture2D GetTexture(Pizza.Base pizzaBase)
        {
            // Unknown bases fall back to the pan texture.
            Texture2D textureToUse = pan;

            switch (pizzaBase)
            {
                case Pizza.Base.ITALIAN:
                    textureToUse = italian;
                    break;
                case Pizza.Base.PAN:
                    textureToUse = pan;
                    break;
                case Pizza.Base.STUFFEDCRUST:
                    textureToUse = stuffed;
                    break;
            }

            return textureToUse;
        }

        public Pizza ToPizza()
        {
            Pizza pizza = new Pizza();

            pizza.PizzaSize = this.pizzaSize;
            pizza.PizzaBase = this.pizzaBase;

            foreach (DrawableIngredient ing in Ingredients)
            {
                // Uses ing.Bounds, which only DrawableIngredient.Update refreshes, so the offset
                // reflects the ingredient's position at its last Update.
                Point offsetFromPizza = ing.Bounds.Center - Bounds.Center;
                // Toppings are grouped by type, and the first topping of a type creates its list.
                if (pizza.PizzaToppings.ContainsKey(ing.type))
                {
                    pizza.PizzaToppings[ing.type].Add(new Tuple<float, float>(offsetFromPizza.X, offsetFromPizza.Y));
                } else
                {
                    List<Tuple<float, float>> list = new List<Tuple<float, float>>();
                    list.Add(new Tuple<float, float>(offsetFromPizza.X, offsetFromPizza.Y));
                    pizza.PizzaToppings.Add(ing.type, list);
                }
            }

            return pizza;
        }
    }
}
