/*
 * Runs the assistant's screen. Each frame it first drains the network messages meant for it. It
 * then either advances a running minigame, or reads the mouse to drag tray ingredients and waits
 * for a topping pick from the ingredient menu. The tray is updated in both cases. Picking a
 * topping starts a randomly chosen minigame and slides the menu and energy panel out, and they
 * slide back in when the minigame reports it is finished. A won minigame calls SpawnIngredients to
 * add pieces of the picked topping. Enter must run before Update or Draw, because it creates the
 * tray and panels they use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Lidgren.Network;
using PizzasPlease;
using PizzasPlease.Client.Minigames;

namespace PizzasPlease.Client
{
    class AssistantState : GameState
    {
        // House keeping variables
        internal Game1 Game;
        /// <summary>
        /// A 1x1 white texture made in the constructor; Draw stretches it over the render rectangle
        /// and tints it to paint a solid background.
        /// </summary>
        Texture2D onepix;

        // Game specific assests
        public IngredientTray Tray;

        // Cursor variables
        internal Vector2 cursorPos;
        internal MouseState newState;
        internal MouseState oldState;
        internal bool mouseDrag;

        /// <summary>
        /// IsInMinigame and CurrentMinigame change together: StartMinigame sets both, and Update
        /// clears both when the minigame finishes.
        /// </summary>
        internal bool IsInMinigame;
        internal List<Minigame> Minigames;
        internal Minigame CurrentMinigame;

        // Minigame offset stuff
        internal Rectangle MinigameWithBorderRectangle;
        /// <summary>
        /// The play area is inset by BorderSize on every side: with 8, the 480x170 frame at (0,100)
        /// gives an inner area at (8,108) of 464x154.
        /// </summary>
        internal Rectangle MinigameRectangle;
        internal int BorderSize;

        // Rendering internals
        Texture2D border;
        IngredientSelector ingredientMenu;
        EnergyPanel energyPanel;

        /// <summary>
        /// Kept after the minigame starts, so that SpawnIngredients knows which topping to create
        /// when that minigame is won.
        /// </summary>
        Pizza.Toppings currentTopping;

        public AssistantState(Game1 game)
        {
            Game = game;
            onepix = new Texture2D(Game.GraphicsDevice, 1, 1);
            onepix.SetData(new Color[] { Color.White });

            border = Game.Content.Load<Texture2D>("minigame_border");

            BorderSize = 8;
            MinigameWithBorderRectangle = new Rectangle(0, 100, 480, 170);
            MinigameRectangle = new Rectangle(0 + BorderSize, 100 + BorderSize, 480 - 2 * BorderSize, 170 - 2 * BorderSize);

            // Each minigame is built once here and reused; StartMinigame calls Start on an
            // existing one rather than making a new one.
            Minigames = new List<Minigame>();
            Minigames.Add(new GuitarHeroMinigame(this));
            Minigames.Add(new TypingMinigame(this));
        }

        public void Enter()
        {
            mouseDrag = false;
            // A new tray is made on every entry, so ingredients from an earlier visit are not
            // kept.
            Tray = new IngredientTray(Game);

            // GUI stuff
            ingredientMenu = new IngredientSelector(this);
            energyPanel = new EnergyPanel(this);
        }

        public void Exit()
        {
        }

        public void Update(GameTime gameTime)
        {
            // Messages are handled first, so received toppings and the end-game switch take effect
            // before this frame's logic.
            UpdateClient();

            // Update Logic
            if (IsInMinigame)
            {
                // Mouse input is not read while a minigame runs, so tray dragging pauses and the
                // cursor sprite is not drawn.
                CurrentMinigame.Update(gameTime);
                if (CurrentMinigame.IsFinished())
                {
                    CurrentMinigame.End();
                    IsInMinigame = false;
                    CurrentMinigame = null;

                    // GUI stuff
                    ingredientMenu.SlideIn();
                    energyPanel.SlideIn();
                }
            }
            else
            {
                UpdateMouse();

                // If we are not in the game sutates update the menu
                if (ingredientMenu.HasClickedTopping)
                {
                    // The topping is captured before StartMinigame, so it is the one
                    // SpawnIngredients uses for this round.
                    currentTopping = ingredientMenu.ClickedTopping;
                    StartMinigame();
                    ingredientMenu.SlideOut();
                    energyPanel.SlideOut();
                }
            }

            // The panels update in both modes so their slide animations keep running.
            ingredientMenu.Update(gameTime);
            energyPanel.Update(gameTime);

            // Always update the tray
            Tray.Update(gameTime);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(onepix, Game.RenderRectangle, Color.Gold);
            Tray.Draw(spriteBatch);
            // The minigame frame is drawn in both modes, over the tray.
            spriteBatch.Draw(border, MinigameWithBorderRectangle, Color.White);

            if (IsInMinigame)
            {
                CurrentMinigame.Draw(spriteBatch);

                //drawing the GUI in the minigame state will potentially allow us to quit out while in a minigame
                ingredientMenu.Draw(spriteBatch); // Draw the GUI
                energyPanel.Draw(spriteBatch);
            }
            else
            {
                ingredientMenu.Draw(spriteBatch); // Draw the GUI
                energyPanel.Draw(spriteBatch);
                // The cursor is drawn last so it sits above the tray and the GUI.
                spriteBatch.Draw(Game.cursorTex, cursorPos, Color.White);
            }
        }

        void UpdateMouse()
        {
            // check state
            oldState = newState;
            // oldState keeps the previous frame's mouse; the cursor position below maps window
            // pixels to render pixels, so with a 1920-wide window and a 480-wide render area a
            // mouse X of 960 becomes 240.
            newState = Mouse.GetState();

            // The cursor pos is a vector2 scaled by the ratio between render/real window sizes (for hd effect)
            cursorPos = new Vector2(newState.X, newState.Y) / Game.ScreenRectangle.Size.ToVector2() * Game.RenderRectangle.Size.ToVector2();

            // Mouse down and not dragging, check for valid pick up targets
            if (newState.LeftButton == ButtonState.Pressed && !mouseDrag)
            {
                // Walks backward because the last ingredient is drawn on top, so the topmost
                // ingredient under the cursor is the one picked.
                for (int i = Tray.Ingredients.Count - 1; i >= 0; i--)
                {
                    DrawableIngredient ingredient = Tray.Ingredients[i];
                    // A zero-size rectangle at the cursor serves as a point test against the
                    // ingredient's bounds.
                    if (ingredient.getRect().Intersects(new Rectangle((int)cursorPos.X, (int)cursorPos.Y, 0, 0)))
                    {
                        // While mouseDrag is true a held button picks up nothing new; only a
                        // release clears it.
                        mouseDrag = true;

                        // Pull ingredient to front of list (end of list is drawn last)
                        Tray.Ingredients.Remove(ingredient);
                        Tray.Ingredients.Add(ingredient);
                        ingredient.SetDragged(true);
                        break;
                    }
                }
            }
            else if (newState.LeftButton == ButtonState.Released)
            {
                // Release clears the dragged flag on every ingredient, not just the one that was
                // held.
                mouseDrag = false;
                foreach (DrawableIngredient ingredient in Tray.Ingredients)
                {
                    ingredient.dragged = false;
                }
            }
        }

        void UpdateClient()
        {
            // Parse messages that are pertinent to internal state
            Queue<NetIncomingMessage> requeueQueue = new Queue<NetIncomingMessage>();
            // The shared queue is emptied; data messages this state does not handle are held in
            // requeueQueue and put back afterwards, while non-data messages are dequeued and not
            // put back.
            while (Game.NetworkClient.Messages.TryDequeue(out NetIncomingMessage message))
            {
                if (message.MessageType == NetIncomingMessageType.Data)
                {
                    // PeekInt32 reads the type without moving the read position, so a requeued
                    // message still starts with its type.
                    if (message.PeekInt32() == (int)NetworkMessages.SENDTOPPING)
                    {
                        message.ReadInt32(); // we don't need the messagetype, skip this
                        message.ReadInt32(); // client id
                        // Fields are read in the order the server writes them: type, client id,
                        // topping, then y.
                        Pizza.Toppings topping = (Pizza.Toppings)message.ReadInt32();
                        int y = message.ReadInt32();

                        DrawableIngredient spawnIngredient = new DrawableIngredient(Game, topping);
                        // Only the vertical position comes from the message.
                        spawnIngredient.screenPos.Y = y;
                        Tray.ReceiveIngredient(spawnIngredient);
                    }
                    else if (message.PeekInt32() == (int)NetworkMessages.ENDGAME)
                    {
                        Game.ChangeGameStateToPostgame();
                    }
                    else
                    {
                        requeueQueue.Enqueue(message);
                    }
                }
            }

            // restore messages that are not
            while (requeueQueue.Count > 0)
            {
                // Held messages go back on the end of the queue in the order they were taken off.
                Game.NetworkClient.Messages.Enqueue(requeueQueue.Dequeue());
            }
        }

        void StartMinigame()
        {
            IsInMinigame = true;
            // Next(Count) returns 0 to Count-1, so with two minigames each has an even chance and
            // the same one may come up twice in a row.
            int miniGameID = Global.RNG.Next(Minigames.Count);
            CurrentMinigame = Minigames[miniGameID];
            CurrentMinigame.Start();
        }

        // Called by minigame on win condition
        public void SpawnIngredients(int count)
        {
            for (int i = 0; i < count; i++)
            {
                DrawableIngredient ingredient = new DrawableIngredient(Game, currentTopping);
                // Each piece lands at a random point in the tray's non-conveyor area;
                // Random.Next's upper bound is exclusive, so Right and Bottom themselves are never
                // chosen.
                ingredient.screenPos = new Vector2(Global.RNG.Next(Tray.NonConveyorRect.Left, Tray.NonConveyorRect.Right), Global.RNG.Next(Tray.NonConveyorRect.Top, Tray.NonConveyorRect.Bottom));
                Console.WriteLine(ingredient.screenPos);
                // Added at the end of the list, so new pieces draw above the ones already there.
                Tray.Ingredients.Add(ingredient);
            }
        }
    }
}
