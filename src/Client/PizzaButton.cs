/*
 * Builds the size and base picker, drawn as an 80x75 panel at the bottom-left of the render area,
 * with a top row of SM, MD and LG buttons and a bottom row of PN, SC and IT. Each row acts as a
 * radio group: it holds down only the last chosen button and records PizzaSize or PizzaBase.
 * Activate returns true once both a size and a base have been chosen, then clears both choices and
 * releases all six buttons. PizzaSize and PizzaBase keep the chosen values for the caller to read.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PizzasPlease.Client
{
    class PizzaButton
    {
        internal Game1 Game;

        internal Rectangle Bounds;
        internal List<Button> buttons;

        internal Button smB, mdB, lgB, itB, pnB, scB;
        internal Color colorMain;
        internal Button.TextureColor textureTop, textureBot;

        public Pizza.Base PizzaBase;
        public Pizza.Size PizzaSize;

        bool baseAssigned;
        bool sizeAssigned;


        public PizzaButton(Game1 game)
        {
            Game = game;

            textureTop = Button.TextureColor.GREEN;
            textureBot = Button.TextureColor.BLUE;
            colorMain = Color.Bisque;

            int width = 80;
            int height = 75;
            // The panel sits 5 pixels from the left and bottom edges: y = 270 - 75 - 5 = 190 at
            // the 480x270 render size.
            Bounds = new Rectangle(5, Game.RenderRectangle.Height - height - 5, width, height);
            smB = new Button(Game, new Rectangle(Bounds.X + 5, Bounds.Y + 5, 20, 30), textureTop, "SM");
            mdB = new Button(Game, new Rectangle(Bounds.X + 30, Bounds.Y + 5, 20, 30), textureTop, "MD");
            lgB = new Button(Game, new Rectangle(Bounds.X + 55, Bounds.Y + 5, 20, 30), textureTop, "LG");
            // The bottom row reads PN, SC, IT from left to right, so IT is placed at the right
            // end.
            itB = new Button(Game, new Rectangle(Bounds.X + 55, Bounds.Y + 40, 20, 30), textureBot, "IT");
            pnB = new Button(Game, new Rectangle(Bounds.X + 5, Bounds.Y + 40, 20, 30), textureBot, "PN");
            scB = new Button(Game, new Rectangle(Bounds.X + 30, Bounds.Y + 40, 20, 30), textureBot, "SC");

            buttons = new List<Button>();
            buttons.Add(smB);
            buttons.Add(mdB);
            buttons.Add(lgB);
            buttons.Add(itB);
            buttons.Add(pnB);
            buttons.Add(scB);

            ResetAssigned();
        }

        public void Update(GameTime gameTime)
        {
            foreach (Button b in buttons)
            {
                b.Update(gameTime);
            }

            // Choices are checked only after every button has updated for this frame.
            ButtonCheck();
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(Game.onepix, Bounds, colorMain);

            foreach (Button b in buttons)
            {
                b.Draw(spriteBatch);
            }
        }

        private void ButtonCheck()
        {
            if (smB.Activate())
            {
                PizzaSize = Pizza.Size.SMALL;
                sizeAssigned = true;
                // Releasing the whole row before HoldDown leaves only the chosen size held; the
                // else-if chain takes at most one size button per call.
                ReleaseTopButtons();
                smB.HoldDown();
            }
            else if (mdB.Activate())
            {
                PizzaSize = Pizza.Size.MEDIUM;
                sizeAssigned = true;
                ReleaseTopButtons();
                mdB.HoldDown();
            }
            else if (lgB.Activate())
            {
                PizzaSize = Pizza.Size.LARGE;
                sizeAssigned = true;
                ReleaseTopButtons();
                lgB.HoldDown();
            }

            // This is a separate chain from the size row, so a size and a base can both be picked
            // in the same call.
            if (itB.Activate())
            {
                PizzaBase = Pizza.Base.ITALIAN;
                baseAssigned = true;
                ReleaseBotButtons();
                itB.HoldDown();
            }
            else if (pnB.Activate())
            {
                PizzaBase = Pizza.Base.PAN;
                baseAssigned = true;
                ReleaseBotButtons();
                pnB.HoldDown();
            }
            else if (scB.Activate())
            {
                PizzaBase = Pizza.Base.STUFFEDCRUST;
                baseAssigned = true;
                ReleaseBotButtons();
                scB.HoldDown();
            }
        }

        private void ResetAssigned()
        {
            baseAssigned = false;
            sizeAssigned = false;

            ReleaseBotButtons();
            ReleaseTopButtons();
        }

        private void ReleaseTopButtons()
        {
            smB.Release();
            mdB.Release();
            lgB.Release();
        }

        private void ReleaseBotButtons()
        {
            itB.Release();
            pnB.Release();
            scB.Release();
        }

        public bool Activate()
        {
            if (baseAssigned && sizeAssigned)
            {
                // For example, after MD and then PN, this returns true once with PizzaSize MEDIUM
                // and PizzaBase PAN; later calls return false until both rows are chosen again.
                ResetAssigned();
                return true;
            }
            return false;
        }
    }
}
