/*
 * Runs the assistant's ingredient tray: a 480x100 area whose top 50-pixel strip is a moving
 * conveyor that carries ingredients rightward until they leave the screen and are sent to the
 * server. Update eases the belt speed toward the goal set by ChangeConveyorSpeed and scrolls the
 * belt graphic. It then moves ingredients lying on the belt, ships those reaching ShipRect,
 * updates each ingredient and keeps undragged ones vertically inside the tray. ReceiveIngredient
 * places an incoming ingredient at the left, off-screen, where the belt picks it up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PizzasPlease.Client
{
    class IngredientTray
    {
        public Rectangle Bounds;
        public Rectangle NonConveyorRect;
        public List<DrawableIngredient> Ingredients;

        public Rectangle ConveyorRect;    // 580 long
        Rectangle ShipRect;      // 50  long
        Rectangle ReceiveRect;   // 50  long

        float conveyorOffset;
        Texture2D background;
        Texture2D conveyor;

        Game1 Game;

        float conveyorSpeed;
        float goalConveyorSpeed;

        public IngredientTray(Game1 game)
        {
            Game = game;
            background = Game.Content.Load<Texture2D>("tray_background");
            conveyor = Game.Content.Load<Texture2D>("tray_conveyor");

            Bounds = new Rectangle(0, 0, 480, 100);
            Ingredients = new List<DrawableIngredient>();

            // The belt extends 50 pixels past both screen edges, so it covers ReceiveRect (x -50
            // to 0) and ShipRect (x 480 to 530); incoming items start on it, and outgoing items
            // are still carried when they reach the ship zone.
            ConveyorRect = new Rectangle(-50, 0, 580, 50);
            ShipRect = new Rectangle(480, 0, 50, 50);
            ReceiveRect = new Rectangle(-50, 0, 50, 50);

            NonConveyorRect = new Rectangle(0, 50, 480, 50);
        }

        public void Update(GameTime gameTime)
        {
            if (conveyorSpeed != goalConveyorSpeed)
            {
                // Closes 5% of the gap per Update, so speed changes ramp up or down instead of
                // jumping.
                conveyorSpeed = MathHelper.Lerp(conveyorSpeed, goalConveyorSpeed, 0.05f);
            }

            // Speed is in units of 50 pixels per second: at speed 1 and 1/60 s per frame, the belt
            // advances about 0.83 pixels.
            conveyorOffset += (conveyorSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds) * 50;
            if (conveyorOffset >= 480)
            {
                // The belt texture is drawn twice, 480 pixels apart, so resetting at 480 keeps the
                // scroll seamless.
                conveyorOffset = 0;
            }

            // Iterates backward because ShipIngredient removes items from the list during the
            // loop.
            for (int i = Ingredients.Count - 1; i >= 0; i--)
            {
                DrawableIngredient ingredient = Ingredients[i];
                if (ConveyorRect.Contains(ingredient.screenPos))
                {
                    ingredient.screenPos += new Vector2(conveyorSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds * 50, 0);
                }
                if (ShipRect.Contains(ingredient.screenPos))
                {
                    ShipIngredient(ingredient);
                }
            }

            Ingredients.ForEach((DrawableIngredient i) =>
            {
                i.Update(gameTime);
            });

            Ingredients.ForEach(
                (DrawableIngredient ingredient) =>
                {
                    if (!ingredient.dragged)
                    {
                        // Keeps the ingredient's Y between 10 and 90, inside the tray; items being
                        // dragged are left alone.
                        float pos = MathHelper.Clamp(ingredient.screenPos.Y, Bounds.Top + 10, Bounds.Bottom - 10);
                        ingredient.screenPos = new Vector2(ingredient.screenPos.X, pos);
                    }
                }
                );

        }
        public void ShipIngredient(DrawableIngredient ingredient)
        {
            Ingredients.Remove(ingredient);

            var message = Game.NetworkClient.Client.CreateMessage();

            message.Write((int)NetworkMessages.SENDTOPPING);
            message.Write(Game.ID);
            message.Write((int)ingredient.type);
            // Message layout: message type, client ID, topping type, then Y relative to the tray
            // top, all as ints.
            message.Write((int)(ingredient.screenPos.Y - Bounds.Top));
            Game.NetworkClient.SendMessage(message);
        }

        public void ReceiveIngredient(DrawableIngredient ingredient)
        {
            // Places the item at x -50, on the belt, so it moves in once the belt runs forward;
            // the received Y is turned back into tray coordinates.
            ingredient.screenPos = new Vector2(ReceiveRect.Left, ingredient.screenPos.Y + Bounds.Top);
            Ingredients.Add(ingredient);
        }



        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(background, Bounds, Color.White);
            spriteBatch.Draw(conveyor, new Vector2(conveyorOffset, 0), Color.White);
            spriteBatch.Draw(conveyor, new Vector2(conveyorOffset - 480, 0), Color.White);

            Ingredients.ForEach(
                (DrawableIngredient ingredient) =>
                {
                    ingredient.Draw(spriteBatch);
                }
            );
        }

        public void ChangeConveyorSpeed(float f)
        {
            goalConveyorSpeed = f;
            Console.WriteLine("changing conveyor speed to " + f);
        }

    }
}
