/*
 * Shows the player their name, role and employer before the round, and counts down toward the
 * expected start. Enter composes the intro text for the assigned role and wraps it into lines at
 * most 440 render pixels wide. Update advances a 10-second timer and refreshes the countdown text,
 * while checking one network message per frame. A STARTGAME message hands control to
 * Game1.ChangeGameStateToRole with the role given to the constructor. Draw prints the wrapped
 * lines and, below them, the countdown.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace PizzasPlease.Client
{
    class PregameState : GameState
    {
        /// <summary>
        /// Role passed in by the constructor; it picks the intro text and is the role switched to
        /// on STARTGAME.
        /// </summary>
        Role roleAssigned;
        float timer;
        float maxTime;

        SpriteFont font;
        Game1 Game;
        List<string> lines;

        string name;
        string company;
        string countDownText = "";
        int textBorder = 20;

        public PregameState(Game1 game, Role role)
        {
            roleAssigned = role;
            Game = game;
            font = Game.fontProggy;
            name = Game.Name;
            company = Game.CompanyName;
        }

        public void Enter()
        {
            timer = 0;
            maxTime = 10;

            lines = new List<string>();


            // Display names for each role; the assistant is shown as Trainee Chef.
            Dictionary<Role, string> assignedRole = new Dictionary<Role, string>()
            {
                {Role.ASSISTANT, "Trainee Chef"},
                {Role.CHEF, "Chef"},
                {Role.MANAGER, "Manager"}
            };

            string text = "";
            // The manager text leaves out the company name; other roles get their display name and
            // CompanyName.
            if (roleAssigned == Role.MANAGER)
            {
                text = "Your name is " + name +
                    " and you've just started your new job as a Manager at a pizza logistics company. Your job is to pass orders onto the pizza companies and assure that the resulting pizzas meet quality standards. Now it's your first shift and it's time for the rush hour...";
            }
            else
            {
                text = "Your name is " + name +
                    " and you've just started your new job as a " + assignedRole[roleAssigned] +
                    " at the new local pizza place, " + company +
                    ". Now it's your first shift and it's time for the rush hour...";
            }

            Queue<string> split = new Queue<string>(text.Split(' '));
            string lastLine = "";

            while (split.Count > 0)
            {
                // The candidate includes the space that Dequeue adds, so the measured width
                // matches the line that would be stored.
                string s = lastLine + ' ' + (split.Peek());

                var size = font.MeasureString(s);
                // Width limit is 480 - 2*20 = 440 render pixels; a single word wider than that
                // still goes on an empty line, or it would never be placed.
                if (size.X > Game.RenderRectangle.Width - (textBorder * 2) && lastLine != "")
                {
                    lines.Add(lastLine);
                    lastLine = "";
                }
                else
                {
                    lastLine = lastLine + ' ' + split.Dequeue();
                }
            }
            // The last partial line is added after the loop; each stored line starts with the
            // space from its first append.
            lines.Add(lastLine);
        }

        public void Exit()
        {

        }

        public void Update(GameTime gameTime)
        {
            ProcessNetworkMessages();

            timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // After 10 seconds the countdown is replaced with a warning, but messages are still
            // processed, so a late STARTGAME still starts the game.
            if (timer >= maxTime)
            {
                countDownText = "Game should have started by now! Something probably went wrong...";
                return;
            }
            // Rounds the remaining time up: at timer 3.2 it shows 7 seconds, and at 9.5 it shows
            // 1.
            countDownText = "Your shift will begin in " + (int)Math.Ceiling(maxTime - timer) + " seconds.";
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                spriteBatch.DrawString(font, lines[i],
                    new Vector2(textBorder,
                                textBorder + (i*(font.MeasureString(lines[i])).Y)),
                                Color.White);
            }
            // Two line positions stay empty between the text and the countdown, measured by the
            // countdown's own height.
            int combineIndex = lines.Count + 2;
            spriteBatch.DrawString(font, countDownText,
                new Vector2(textBorder,
                            textBorder + (combineIndex * (font.MeasureString(countDownText)).Y)),
                            Color.DeepPink);
                
        }

        void ProcessNetworkMessages()
        {
            if (Game.NetworkClient.Messages.TryDequeue(out NetIncomingMessage message))
            {
                Queue<NetIncomingMessage> nonProcessed = new Queue<NetIncomingMessage>();

                if (message.MessageType == NetIncomingMessageType.Data)
                {
                    // Peeks at the type without consuming it, so a message that is put back can
                    // still be read from the start.
                    NetworkMessages type = (NetworkMessages)message.PeekInt32();
                    if (type == NetworkMessages.STARTGAME)
                    {
                        // The STARTGAME message is consumed here and not requeued, and this state
                        // exits inside this call.
                        Game.ChangeGameStateToRole(roleAssigned);
                    }
                    else
                    {
                        nonProcessed.Enqueue(message);
                    }
                }
                else
                {
                    nonProcessed.Enqueue(message);
                }

                while (nonProcessed.Count > 0)
                {
                    // Other messages go to the back of the queue, so with one message checked per
                    // Update they rotate until something takes them.
                    Game.NetworkClient.Messages.Enqueue(nonProcessed.Dequeue());
                }
            }
        }
    }
}
