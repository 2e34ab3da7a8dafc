/*
 * Shows a sliding panel of topping tiles for the assistant and reports which topping the player
 * clicks. The constructor lays out one 34-pixel-high tile per Pizza.Toppings value. Update detects
 * a fresh left click, maps the cursor into render coordinates and tests it against the tiles,
 * while also easing the panel toward its goal X. SlideOut and SlideIn set that goal and switch
 * clicking off and on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PizzasPlease.Client
{
    class IngredientSelector
    {
        AssistantState State;
        Game1 Game;

        public Vector2 Position;

        public Dictionary<Pizza.Toppings, Rectangle> Tiles;
        MouseState oldState;
        MouseState newState;

        int goalX;

        public Pizza.Toppings ClickedTopping;
        public bool HasClickedTopping;

        /// <summary>
        /// Panel area in render coordinates; tiles are stored relative to its top-left corner, so
        /// moving Position moves every tile with it.
        /// </summary>
        public Rectangle Bounds {
            get { return new Rectangle((int)Position.X, (int)Position.Y, 240, 170); }
        }

        Texture2D background;

        public bool CanClick;

        public IngredientSelector(AssistantState state)
        {
            State = state;

            Game = state.Game;
            background = Game.Content.Load<Texture2D>("ingredient_menu_background");

            List<Pizza.Toppings> toppings = new List<Pizza.Toppings>();
            toppings.AddRange((Pizza.Toppings[])Enum.GetValues(typeof(Pizza.Toppings)));

            Position = new Vector2(0, 100);
            Tiles = new Dictionary<Pizza.Toppings, Rectangle>();
            int y = 0;
            toppings.ForEach(
                (Pizza.Toppings topping) =>
                {
                    // Tiles stack downward in enum order: the first value gets y 0, the second 34,
                    // the third 68.
                    Rectangle rect = new Rectangle(0, y, 240, 34);
                    Tiles.Add(topping, rect);

                    y += 34;
                });

            oldState = Mouse.GetState();
            newState = Mouse.GetState();
            CanClick = true;

            goalX = (int)Position.X;
        }

        public void Update(GameTime gameTime)
        {
            oldState = newState;
            newState = Mouse.GetState();

            var cursorVector = (newState.Position.ToVector2() / Game.ScreenRectangle.Size.ToVector2()) * Game.RenderRectangle.Size.ToVector2();

            // A click is reported for only one Update, because this clears the flag at the start
            // of the next call, so the owner has to read it right after Update.
            if (HasClickedTopping)
            {
                HasClickedTopping = false;
            }

            // Only the released-to-pressed transition counts, so holding the button down does not
            // repeat the click.
            if (CanClick && oldState.LeftButton == ButtonState.Released && newState.LeftButton == ButtonState.Pressed)
            {
                foreach (var key in Tiles.Keys)
                {
                    Rectangle rect = Tiles[key];
                    // Only the left 120 pixels of each 240-pixel tile respond to clicks.
                    var drawBounds = new Rectangle(Bounds.Left + rect.Left, Bounds.Top + rect.Top, 120, 34);

                    if (drawBounds.Contains(cursorVector))
                    {
                        HasClickedTopping = true;
                        ClickedTopping = key;
                    }
                }
            }
            if (Position.X != goalX)
            {
                // Moves 20% of the remaining distance each Update, so the slide starts fast and
                // slows near the goal.
                Position.X = MathHelper.Lerp(Position.X, goalX, 0.2f);
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(background, Position, Color.White);

            Tiles.Keys.ToList().ForEach((Pizza.Toppings topping) =>
            {
                Rectangle rect = Tiles[topping];
                // The icon sits at x offset 93 (120 - 27) and 7 pixels below the tile top, inside
                // the clickable left half; only the location is used, and the texture keeps its
                // own size.
                var drawRect = new Rectangle(Bounds.Left + rect.Left + 120 - 27, Bounds.Top + rect.Top + 7, 20, 20);

                Texture2D texture = Game.GetTextureFromTopping(topping);
                spriteBatch.Draw(texture, drawRect.Location.ToVector2(), Color.White);
            });
        }

        public void SlideOut()
        {
            // A goal of minus the panel width moves the panel fully past the left edge.
            goalX = -Bounds.Width;
            CanClick = false;
        }

        public void SlideIn()
        {
            goalX = 0;
            CanClick = true;
        }
    }
}
