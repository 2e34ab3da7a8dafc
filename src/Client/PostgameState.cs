/*
 * Waits for the server's final scores and then shows them as word-wrapped text. Each Update takes
 * one message from the network queue. A SCOREDELIVERY message fills the scores dictionary, and any
 * other message is put back at the end of the queue. Once scores have arrived, Update rebuilds the
 * wrapped lines every frame from the whole dictionary, and Draw prints them downward from the
 * top-left border.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace PizzasPlease.Client
{
    class PostgameState : GameState
    {
        SpriteFont font;
        Game1 Game;
        List<string> lines;
        string name;
        string company;
        string countDownText = "";
        int textBorder = 20;
        bool scoresReceived;

        /// <summary>
        /// Keyed by the name the server sends; Dictionary.Add throws if the same name arrives
        /// twice.
        /// </summary>
        Dictionary<string, int> scores = new Dictionary<string, int>();

        public PostgameState(Game1 game)
        {
            Game = game;
            font = Game.fontProggy;
            name = Game.Name;
            company = Game.CompanyName;
            lines = new List<string>();
        }

        public void Enter()
        {

        }

        public void Exit()
        {
            
        }

        public void Update(GameTime gameTime)
        {
            ProcessNetworkMessages();

            if (scoresReceived)
            {
                lines = new List<string>();
                string text = "";
                foreach (var kvp in scores)
                {
                    text += kvp.Key + " scored " + kvp.Value + " points!\n";
                }

                text += "\nPress Esc to exit the game";

                // Splits on spaces only, so each newline stays inside a word token; lines are
                // packed greedily until the measured width would pass 480 - 2*20 = 440 pixels.
                Queue<string> split = new Queue<string>(text.Split(' '));
                string lastLine = "";

                while (split.Count > 0)
                {
                    // The candidate has no separator before the peeked word, while the stored line
                    // gains one on Dequeue, so each finished line starts with a space.
                    string s = lastLine + (split.Peek());

                    var size = font.MeasureString(s);
                    // A single word wider than the limit still goes on an empty line, or it would
                    // never be placed.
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
                lines.Add(lastLine);
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                // Line i is drawn at y = 20 + i times that line's own measured height.
                spriteBatch.DrawString(font, lines[i],
                    new Vector2(textBorder,
                                textBorder + (i*(font.MeasureString(lines[i])).Y)),
                                Color.White);
            }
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
                    // Peeks instead of reading, so a message that is put back still starts with
                    // its type field.
                    NetworkMessages type = (NetworkMessages)message.PeekInt32();
                    if (type == NetworkMessages.SCOREDELIVERY)
                    {
                        // After the type int comes an int count, then that many pairs of a name
                        // string and a score int.
                        message.ReadInt32();
                        int scoreCount = message.ReadInt32();
                        for (int i = 0; i < scoreCount; i++)
                        {
                            scores.Add(message.ReadString(), message.ReadInt32());
                        }
                        scoresReceived = true;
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
                    // Requeued at the back, so unrelated messages rotate through the queue, one
                    // per Update.
                    Game.NetworkClient.Messages.Enqueue(nonProcessed.Dequeue());
                }
            }
        }
    }
}
