/*
 * Runs the chef's screen: each frame it reads the mouse to drag ingredients from the conveyor tray
 * onto the current pizza, handles the pizza and send buttons, and drains network messages. An
 * ingredient dropped close enough to the pizza's center moves from the tray's list into the
 * pizza's list. Sending serializes the pizza and clears it until a new base is picked. Server
 * messages add toppings to the tray, change the conveyor speed or end the game, and other data
 * messages go back on the shared queue for the next game state.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PizzasPlease.Client
{
    class ChefState : GameState
    {
        #region Fields

        internal Game1 Game;
        #endregion

        internal Vector2 cursorPos;
        internal MouseState mouseState;
        /// <summary>
        /// True from the press that picks up an ingredient until the button is released, so a held
        /// button cannot grab a second ingredient on later frames.
        /// </summary>
        internal bool mouseDrag;

        /// <summary>
        /// Null after a send until the pizza button creates a new one; Draw, CheckDrag and the send
        /// check all test for null.
        /// </summary>
        internal DrawablePizza pizza;
        internal IngredientTray tray;

        internal Button moreButton, sendButton;
        internal PizzaButton pizzaButton;

        #region Constructors

        public ChefState(Game1 game)
        {
            Game = game;
            // Enter builds all the state, so a new ChefState starts with a medium stuffed-crust
            // pizza, a fresh tray and conveyor speed 1.
            Enter();
        }
        #endregion

        public void Enter()
        {
            mouseDrag = false;

            pizza = new DrawablePizza(Game, Pizza.Base.STUFFEDCRUST, Pizza.Size.MEDIUM);
            tray = new IngredientTray(Game);

            moreButton = new Button(Game, new Rectangle(Game.RenderRectangle.Width - 35, Game.RenderRectangle.Height - 35, 30, 30), Button.TextureColor.GREEN, "More");
            sendButton = new Button(Game, new Rectangle(Game.RenderRectangle.Width - 35, Game.RenderRectangle.Height - 35, 30, 30), Button.TextureColor.RED, "Send");

            pizzaButton = new PizzaButton(Game);

            tray.ChangeConveyorSpeed(1);
        }

        public void Exit()
        {

        }

        public void Update(GameTime gameTime)
        {
            CheckDrag();
            tray.Update(gameTime);
            sendButton.Update(gameTime);

            pizzaButton.Update(gameTime);

            // Choosing a base and size replaces the pizza, which discards any toppings already on
            // it.
            if (pizzaButton.Activate())
            {
                pizza = new DrawablePizza(Game, pizzaButton.PizzaBase, pizzaButton.PizzaSize);
            }

            if (moreButton.Activate())
            {
                // Each press appends ten ingredients, each with a random topping, position and
                // rotation.
                for (int i = 0; i < 10; i++)
                {
                    tray.Ingredients.Add(new DrawableIngredient(Game));
                }
            }
            if (sendButton.Activate())
            {
                // SendPizza sets pizza to null, so this check blocks a second send until a new
                // pizza is chosen.
                if (pizza != null)
                {
                    SendPizza();
                }
            }
            UpdateClient();
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(Game.onepix, Game.RenderRectangle, Color.WhiteSmoke);
            if (pizza != null)
            {
                pizza.Draw(spriteBatch);
            }
            tray.Draw(spriteBatch);
            sendButton.Draw(spriteBatch);
            pizzaButton.Draw(spriteBatch);

            spriteBatch.Draw(Game.cursorTex, cursorPos, Color.White);
        }

        private void CheckDrag()
        {
            mouseState = Mouse.GetState();
            cursorPos = Game.GetCursorVector();

            // A press starts a drag only when no drag is in progress, so holding the button does
            // not keep grabbing items.
            if (mouseState.LeftButton == ButtonState.Pressed && !mouseDrag)
            {
                // Scanning from the end picks the last-added ingredient under the cursor. Moving
                // it to the end of the list keeps it last, so the next press finds it first.
                for (int i = tray.Ingredients.Count - 1; i >= 0; i--)
                {
                    DrawableIngredient ing = tray.Ingredients[i];
                    // A zero-size rectangle at the cursor stands for a point. With
                    // Rectangle.Intersects, such a point counts as a hit only when it lies
                    // strictly inside the ingredient's bounds.
                    if (ing.getRect().Intersects(new Rectangle((int)cursorPos.X, (int)cursorPos.Y, 0, 0)))
                    {
                        mouseDrag = true;
                        tray.Ingredients.Remove(ing);
                        tray.Ingredients.Add(ing);
                        ing.SetDragged(true);
                        // Only one ingredient can be picked per press.
                        break;
                    }
                }
            }
            else if (mouseState.LeftButton == ButtonState.Released)
            {
                mouseDrag = false;

                foreach (DrawableIngredient ing in tray.Ingredients)
                {
                    if (pizza != null && ing.dragged)
                    {
                        if (ing.getRect().Intersects(pizza.GetBounds()))
                        {
                            // The ingredient must both overlap the pizza and have its center
                            // closer than half the pizza width to the pizza center. For a medium
                            // pizza, 100 wide, that is a 50 pixel radius. Otherwise it stays in
                            // the tray at the point where it was dropped.
                            if ((ing.getRect().Center.ToVector2() - pizza.GetBounds().Center.ToVector2()).Length() < pizza.size.X / 2)
                            {
                                pizza.Ingredients.Add(ing);
                            }
                        }
                    }
                    // Every ingredient is un-dragged on release, including the ones that just
                    // moved to the pizza.
                    ing.dragged = false;
                }

                // Removal runs after the first loop because removing from tray.Ingredients inside
                // its own foreach would throw InvalidOperationException.
                if (pizza != null)
                {
                    foreach (DrawableIngredient ing in pizza.Ingredients)
                    {
                        if (tray.Ingredients.Contains(ing))
                            tray.Ingredients.Remove(ing);
                    }
                }
            }
        }

        private void UpdateClient()
        {
            Queue<NetIncomingMessage> messagesToKeep = new Queue<NetIncomingMessage>();
            // Drains the whole queue this frame. Unhandled data messages are collected and
            // re-enqueued afterwards, because enqueuing them at once would make this loop dequeue
            // them again and again. Messages that are not Data are consumed and dropped.
            while (Game.NetworkClient.Messages.TryDequeue(out NetIncomingMessage message))
            {
                if (message.MessageType == NetIncomingMessageType.Data)
                {
                    // PeekInt32 reads the type without advancing, so a re-queued message is still
                    // unread.
                    int messageType = message.PeekInt32();


                    if (messageType == (int)NetworkMessages.SENDTOPPING) //server sent an ingredient!
                    {
                        // Skips the two leading ints before the topping payload.
                        message.ReadInt32();
                        message.ReadInt32();

                        Pizza.Toppings toppingType = (Pizza.Toppings)message.ReadInt32();
                        int yPos = message.ReadInt32();

                        DrawableIngredient ingredient = new DrawableIngredient(Game, toppingType);
                        // The server supplies only the Y position; X keeps the random value from
                        // the constructor.
                        ingredient.screenPos.Y = yPos;

                        tray.ReceiveIngredient(ingredient);
                    }
                    else if (messageType == (int)NetworkMessages.SETCONVEYORSPEED) //server sent a conveyor update!
                    {
                        Console.WriteLine("changing conveyor speed! got message");
                        // These reads match the layout EnergyMeter.SendConveyorUpdate writes:
                        // type, player id, then the speed as a float.
                        message.ReadInt32();
                        message.ReadInt32();

                        float conveyorSpeed = message.ReadFloat();

                        tray.ChangeConveyorSpeed(conveyorSpeed);
                    }
                    else if (messageType == (int)NetworkMessages.ENDGAME) //We've loaded the postgame!
                    {
                        // The state switch does not stop this drain, so later messages in the
                        // queue are still handled by this loop.
                        Game.ChangeGameStateToPostgame();
                    }
                    else
                    {
                        messagesToKeep.Enqueue(message);
                    }
                }
            }

            //re-add previously dequeued messages for the next gamestate
            while (messagesToKeep.Count > 0)
            {
                NetIncomingMessage message = messagesToKeep.Dequeue();
                Game.NetworkClient.Messages.Enqueue(message);
            }
        }

        /// <summary>
        /// Sends the pizza as SENDPIZZA with player id and company name, then clears it so it cannot
        /// be sent twice.
        /// </summary>
        void SendPizza()
        {
            // ToPizza stores each topping as an offset from the pizza center, so the receiver can
            // place it on a pizza drawn at a different position.
            Pizza sendingPizza = pizza.ToPizza();

            NetOutgoingMessage pizzaMessage = Game.NetworkClient.Client.CreateMessage();

            pizzaMessage.Write((int)NetworkMessages.SENDPIZZA);
            pizzaMessage.Write(Game.ID);
            pizzaMessage.Write(Game.CompanyName);

            // SerializePizza appends the pizza after the header, and the message it returns is the
            // one that is sent.
            pizzaMessage = Pizza.SerializePizza(pizzaMessage, sendingPizza);
            Game.NetworkClient.SendMessage(pizzaMessage);

            Console.WriteLine("Send pizza to server");
            pizza = null;
        }
    }
}
