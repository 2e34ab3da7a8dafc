/*
 * Holds one draggable topping sprite with its type, texture, screen position and a small random
 * rotation. Update rebuilds a hit rectangle from the position and, while dragged, moves the sprite
 * to the cursor. Draw renders the sprite rotated about its texture center.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Linq;

namespace PizzasPlease.Client
{
    class DrawableIngredient
    {
        #region Fields

        internal Game1 Game;

        internal Pizza.Toppings type;
        internal string typeText;
        internal Texture2D pic;
        internal bool dragged;

        internal Rectangle Bounds;
        internal Vector2 screenPos;
        internal Vector2 origin;

        internal double randRot;
        #endregion

        #region Constructors

        /// <summary>
        /// Chains to the random constructor, which sets a random type, position and rotation, then
        /// replaces the type, texture and origin with those for the given topping.
        /// </summary>
        public DrawableIngredient(Game1 game, Pizza.Toppings type) : this(game)
        {
            this.type = type;
            pic = Game.GetTextureFromTopping(type);

            origin = new Vector2(pic.Width / 2, pic.Height / 2);
        }

        public DrawableIngredient(Game1 game)
        {
            Game = game;

            type = (Pizza.Toppings)Global.RNG.Next(5); //get random number from 0-4

            typeText = Pizza.ToppingToString(type);
            pic = Game.GetTextureFromTopping(type);

            //get random position within (480, 270)

            screenPos = new Vector2((float)Global.RNG.NextDouble() * 480, (float)Global.RNG.NextDouble() * 270);

            origin = new Vector2(pic.Width / 2, pic.Height / 2);

            // Rotation in radians, uniform in [-2, 2).
            randRot = Global.RNG.NextDouble() * 4 - 2;
        }
        #endregion

        public void UpdatePos(Vector2 loc)
        {
            screenPos = loc;
        }

        public void Update(GameTime gameTime)
        {
            // The 20x20 rectangle's top-left is the position minus the texture center, so it
            // matches the drawn sprite exactly only for a 20x20 texture. Bounds is rebuilt before
            // the drag move, so it trails the sprite by one update.
            Bounds = new Rectangle((int)screenPos.X - (int)origin.X, (int)screenPos.Y - (int)origin.Y, 20, 20);
            if (dragged)
            {
                UpdatePos(Game.GetCursorVector());
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(pic, screenPos, null, Color.White, (float)randRot, origin, 1, SpriteEffects.None, 0f);
        }

        public void SetDragged(bool dragged)
        {
            this.dragged = dragged;
        }

        public Rectangle getRect()
        {
            return Bounds;
        }

    }
}
