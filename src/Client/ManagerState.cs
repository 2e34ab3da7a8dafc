/*
 * Runs the manager's screen, where pizza orders and finished pizzas arrive as network messages and
 * the player delivers a pizza by clicking the slot of the order it is meant for. Each Update reads
 * the mouse and takes at most one message from the shared client queue. It then handles a fresh
 * left click on the menu toggle, an order slot or the next/previous buttons. Orders live in
 * orderDict and, up to three at a time, in pendingOrderRects slots; pizzas live in receivedPizzas,
 * and index chooses the one shown. Enter must run before the first Update, because it creates
 * pendingOrderRects, and it also clears every list and resets the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lidgren.Network;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PizzasPlease.Client
{
    class ManagerState : GameState
    {
        internal Game1 Game;
        /// <summary>
        /// Keyed by order ID; each value pairs the ordered pizza with the order's name, and Draw
        /// lists these pizzas on the right-hand panel.
        /// </summary>
        private Dictionary<int, Tuple<Pizza, string>> orderDict = new Dictionary<int, Tuple<Pizza, string>>();
        /// <summary>
        /// Pizzas sent to the manager, in arrival order, each with the name it came with.
        /// </summary>
        private List<Tuple<Pizza, string>> receivedPizzas = new List<Tuple<Pizza, string>>();

        private Rectangle nextPizzaButton = new Rectangle(176, 0, 128, 16);
        private Rectangle prevPizzaButton = new Rectangle(176, 254, 128, 16);

        /// <summary>
        /// Keyed by slot number 0, 1 or 2; each value holds the order ID shown in that slot and the
        /// slot's clickable rectangle.
        /// </summary>
        private Dictionary<int, Tuple<int, Rectangle>> pendingOrderRects;

        DrawablePizza currentDrawnPizza;
        /// <summary>
        /// Position in receivedPizzas of the pizza currently shown, which is also the one delivered
        /// on a slot click.
        /// </summary>
        int index;

        private Rectangle toggleMenuRect = new Rectangle(0, 238, 64, 32);
        /// <summary>
        /// The hit area for the toggle click: the small corner rectangle while the menu is hidden,
        /// and the whole render rectangle while it is shown.
        /// </summary>
        private Rectangle currentToggleMenuRect;
        
        /// <summary>
        /// Kept across frames so a click is detected on the frame the button goes down.
        /// </summary>
        MouseState oldState, newState;
        Vector2 cursorPos;

        private Texture2D cursor;
        private Texture2D background;
        private Texture2D menu;
        
        private bool showMenu;

        public ManagerState(Game1 game)
        {
            this.Game = game;
            this.cursor = Game.Content.Load<Texture2D>("cursor");
            this.background = Game.Content.Load<Texture2D>("manager_background");
            this.menu = Game.Content.Load<Texture2D>("manager_menu");
            
        }

        public void Enter()
        {
            this.orderDict = new Dictionary<int, Tuple<Pizza, string>>();
            this.receivedPizzas = new List<Tuple<Pizza, string>>();
            this.pendingOrderRects = new Dictionary<int, Tuple<int, Rectangle>>();
            this.index = 0;
            // Not drawn while receivedPizzas is empty; the first pizza to arrive replaces it.
            this.currentDrawnPizza = new DrawablePizza(Game, Pizza.Base.ITALIAN, Pizza.Size.MEDIUM);

            this.currentToggleMenuRect = this.toggleMenuRect;
            this.showMenu = false;
        }
        public void Exit()
        {
        }
        public void Update(GameTime gameTime)
        {
            oldState = newState;
            newState = Mouse.GetState();
            // Scales the window position into render coordinates; for example, if the screen is
            // 1280x720 and the render area 480x270, a mouse at (640, 360) gives (240, 135).
            cursorPos = (newState.Position.ToVector2() / Game.ScreenRectangle.Size.ToVector2()) * Game.RenderRectangle.Size.ToVector2();
            
            // Handles at most one message per frame.
            HandleNetworkMessages();

            // Pressed now and released last frame, so a held button counts only once.
            if (newState.LeftButton == ButtonState.Pressed && oldState.LeftButton == ButtonState.Released)
            {
                if (currentToggleMenuRect.Contains(cursorPos))
                {
                    if (showMenu)
                    {
                        currentToggleMenuRect = toggleMenuRect;
                    }
                    else
                    {
                        // With the menu open the whole render area is the target, so a click
                        // anywhere closes it.
                        currentToggleMenuRect = Game.RenderRectangle;
                    }
                    showMenu = !showMenu;
                }

                // Slots to clear are collected here and removed after the loop, because removing
                // from pendingOrderRects while enumerating it would throw.
                List<int> usedSlots = new List<int>();

                foreach(KeyValuePair<int,Tuple<int, Rectangle>> kvp in pendingOrderRects)
                {
                    if (pendingOrderRects[kvp.Key].Item2.Contains(cursorPos))
                    {
                        int rectIndex = kvp.Key;
                        int orderID = kvp.Value.Item1;

                        // With no pizza on hand the click does nothing and the order stays in its
                        // slot.
                        if (receivedPizzas.Count > 0)
                        {
                            // The pizza delivered is the one on screen, not one chosen by the
                            // order.
                            this.SubmitOrder(receivedPizzas[index], orderID);
                            this.receivedPizzas.RemoveAt(index);

                            usedSlots.Add(rectIndex);
                            orderDict.Remove(orderID);

                            // After a removal the old index may be past the end, so it is reset to
                            // the first pizza, which is then the one shown.
                            this.index = 0;
                            // When the last pizza is gone, currentDrawnPizza keeps the old one,
                            // but Draw skips it while the list is empty.
                            if (receivedPizzas.Count > 0)
                            {
                                this.UpdateDrawnPizza();
                            }
                        }
                        
                    }
                }

                usedSlots.ForEach(i=> pendingOrderRects.Remove(i));

                if (receivedPizzas.Count > 0)
                {
                    if (nextPizzaButton.Contains(cursorPos))
                    {
                        index = index + 1;
                        // Wraps past the end; for example, index 2 with 3 pizzas becomes 3 % 3 =
                        // 0.
                        index = index % receivedPizzas.Count;
                        this.UpdateDrawnPizza();
                        
                    }
                    if (prevPizzaButton.Contains(cursorPos))
                    {
                        index = index - 1;
                        if (index < 0)
                        {
                            // Wraps before the start; for example, index 0 with 3 pizzas goes to
                            // -1 and then to 2.
                            index = index + receivedPizzas.Count;
                        }
                        this.UpdateDrawnPizza();

                    }
                }
            }

        }
        
        /// <summary>
        /// Rebuilds the shown pizza from receivedPizzas[index]; callers call it only when the list
        /// is non-empty and index is in range.
        /// </summary>
        void UpdateDrawnPizza()
        {
            this.currentDrawnPizza = new DrawablePizza(Game, receivedPizzas[index].Item1);
        }

        /// <summary>
        /// Takes one message off the queue that the network thread fills. Order and pizza messages
        /// update this screen's lists, ENDGAME leaves the state, and any other message is put back
        /// for another reader.
        /// </summary>
        private void HandleNetworkMessages()
        {
            if (Game.NetworkClient.Messages.TryDequeue(out NetIncomingMessage msg))
            {
                Queue<NetIncomingMessage> remainingMessages = new Queue<NetIncomingMessage>();

                if (msg.MessageType == NetIncomingMessageType.Data)
                {
                    // PeekInt32 reads the type without moving the read position, so a message that
                    // is put back is still whole.
                    var msgType = (NetworkMessages)msg.PeekInt32();
                    switch (msgType)
                    {
                        case NetworkMessages.SENDPIZZAORDER:
                            // Skips the type that was already peeked.
                            msg.ReadInt32();
                            int orderID = msg.ReadInt32();
                            string orderName = msg.ReadString();
                            
                            var orderedPizza = Pizza.DeserializePizza(msg);
                            // Dictionary.Add throws if this order ID is already present.
                            orderDict.Add(orderID, new Tuple<Pizza, string>(orderedPizza, orderName));
                            int newIndex = 0;
                            do
                            {
                                // Next(0, 3) gives 0, 1 or 2, and draws repeat until a slot not
                                // already in use comes up.
                                newIndex = Global.RNG.Next(0, 3);
                            }
                            while (pendingOrderRects.ContainsKey(newIndex));
                            // Slots stack 36 pixels apart from the top: slot 0 at y 0, slot 1 at y
                            // 36 and slot 2 at y 72, each 32 pixels high with a 4-pixel gap.
                            pendingOrderRects[newIndex] = new Tuple<int, Rectangle>(orderID, new Rectangle(0, 4 * newIndex + 32 * newIndex, 96, 32));

                            Console.WriteLine("Received pizza order: " + orderedPizza.ToPrettyString() + " for " + orderName);

                            
                            break;
                        case NetworkMessages.SENDPIZZA:
                            msg.ReadInt32();
                            // This int is read past and not kept.
                            msg.ReadInt32();
                            string receivedPizzaOrderName = msg.ReadString();
                            
                            var receivedPizza = Pizza.DeserializePizza(msg);
                            receivedPizzas.Add(new Tuple<Pizza, string>(receivedPizza, receivedPizzaOrderName));
                            // index is 0 whenever the list is empty, because Enter and each
                            // delivery reset it, so the first pizza to arrive is the one shown.
                            if (receivedPizzas.Count == 1)
                            {
                                this.UpdateDrawnPizza();
                            }

                            Console.WriteLine(
                            "Received Pizza from " + receivedPizzaOrderName +
                                    "\n Pizza : " + receivedPizza);
                            break;
                        case NetworkMessages.ENDGAME:
                            Game.ChangeGameStateToPostgame();

                            break;
                        default:
                            // Unknown data messages go back to the queue.
                            remainingMessages.Enqueue(msg);
                            break;
                    }
                }
                else
                    remainingMessages.Enqueue(msg);

                // Put-back messages go to the tail, behind anything the network thread queued in
                // the meantime.
                while (remainingMessages.Count > 0)
                    Game.NetworkClient.Messages.Enqueue(remainingMessages.Dequeue());
            }
        }
        /// <summary>
        /// Drawn back to front: background, order list, slots, buttons, current pizza, menu
        /// overlay, and then the cursor on top.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(background, Vector2.Zero, Color.White);

            Rectangle backgroundBounds = new Rectangle(320, 16, 144, 238);

            // A translucent black panel behind the order list.
            spriteBatch.Draw(Game.onepix, backgroundBounds, Color.Black * 0.7f);

            Rectangle orderBounds = new Rectangle(328, 24, 128, 222);
            int orderYStart = orderBounds.Top;

            // Only each order's pizza text is shown, not its name.
            for (int i = 0; i < orderDict.Count; i++)
            {
                string wrappedText = "";
                foreach (var word in orderDict.ElementAt(i).Value.Item1.ToPrettyString().Split(' '))
                {
                    // Words are added one by one with a leading space. A word that would make the
                    // line wider than 128 pixels starts a new line instead, and a word wider than
                    // that still gets a line of its own.
                    string candidate = wrappedText + " " + word;
                    if (Game.fontProggy.MeasureString(candidate).X > orderBounds.Width)
                    {
                        wrappedText += "\n" + word;
                    }
                    else
                    {
                        wrappedText = candidate;
                    }
                }

                spriteBatch.DrawString(Game.fontProggy, wrappedText, new Vector2(orderBounds.Left, orderYStart), Color.White);

                // The next order starts below this one's measured height plus a 16-pixel gap.
                orderYStart += (int)Game.fontProggy.MeasureString(wrappedText).Y + 16;
            }
            

            for (int i = 0; i < pendingOrderRects.Count; i++)
            {
                var entry = pendingOrderRects.ElementAt(i);
                var orderID = entry.Value.Item1;
                var orderRect = entry.Value.Item2;
                var textSize = Game.fontPerfectDOSLarge.MeasureString(orderID.ToString());

                spriteBatch.Draw(Game.onepix, orderRect, Color.White);
                // Centres the order ID in its slot by offsetting the slot's centre by half the
                // text size.
                spriteBatch.DrawString(Game.fontPerfectDOSLarge, orderID.ToString(), orderRect.Center.ToVector2() - textSize / 2, Color.Black);
            }

            // Green next button at the top of the pizza area, red previous button at the bottom.
            spriteBatch.Draw(Game.onepix, nextPizzaButton, Color.Green);
            spriteBatch.Draw(Game.onepix, prevPizzaButton, Color.Red);
            
            if (receivedPizzas.Count > 0)
            {
                currentDrawnPizza.Draw(spriteBatch);
            }

            if (showMenu)
            {
                spriteBatch.Draw(menu, Game.RenderRectangle, Color.White);
            }

            spriteBatch.Draw(cursor, cursorPos, Color.White);

        }

        /// <summary>
        /// Sends a delivery message with the order ID, the name the pizza arrived with and the
        /// serialized pizza, then drops the order from orderDict. Clearing its slot and removing
        /// the pizza from receivedPizzas is left to the caller.
        /// </summary>
        public void SubmitOrder(Tuple<Pizza, string> receivedPizza, int orderID)
        {
            // Submit the order
            
            var msg = Game.NetworkClient.Client.CreateMessage();
            msg.Write((int)NetworkMessages.SENDPIZZADELIVERY);

            msg.Write(orderID);
            
            msg.Write(receivedPizza.Item2);
            
            msg = Pizza.SerializePizza(msg, receivedPizza.Item1);

            Game.NetworkClient.SendMessage(msg);

            Console.WriteLine("Fufilled order #" + orderID);
            orderDict.Remove(orderID);

        }
    }

}
