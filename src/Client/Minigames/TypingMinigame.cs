/*
 * Runs a typing minigame whose score is a number of ingredients. Start picks a random word, and
 * each fresh letter key that matches the next letter advances index. A wrong letter or a finished
 * word ends input, leaves two seconds on the four-second clock and makes the typed letters blink.
 * The game is finished once the clock passes four seconds, and End turns the share of correct
 * letters into 1 to 6 ingredients for AssistantState.SpawnIngredients.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PizzasPlease.Client.Minigames
{
    class TypingMinigame : Minigame
    {
        AssistantState State;
        Game1 Game;

        KeyboardState oldState, newState;

        /// <summary>
        /// Every word is nine lowercase letters, because Draw reads exactly nine characters of the
        /// goal word and typed letters are lowercased before matching.
        /// </summary>
        private List<string> words = new List<string>() {
            "pepperoni", "pineapple", "redpepper", "abcdefghi",
            "hamslices", "mushrooms", "pizzasplz", "pizzaprty",
            "ovenmittz", "dougheyed", "alskdjfhg", "wersdfxcv",
            "pizzzahut", "papajohns", "dominoess", "stuffedcr",
            "calzooone", "qjvyxorjv", "toppingzz"};
        
        string goalWord;
        /// <summary>
        /// Everything typed, including a final wrong letter, shown under the goal word.
        /// </summary>
        string wordSoFar;
        /// <summary>
        /// Count of correct letters, which is also the position of the next letter to match.
        /// </summary>
        int index;

        internal Rectangle Bounds;
        bool isFinished = false;

        SpriteFont font;
        
        float timer, maxTimer;

        /// <summary>
        /// Cleared once the word is completed or the first wrong letter is typed; after that, keys
        /// are ignored.
        /// </summary>
        bool userHasControl;

        /// <summary>
        /// Accumulates time for the blink; textDrawn flips every 0.25 seconds while input is off.
        /// </summary>
        float mistakeTimer;

        bool textDrawn;

        Color textColor;

        Texture2D background;

        public TypingMinigame(AssistantState state)
        {
            this.State = state;
            this.Game = state.Game;
            this.Bounds = state.MinigameRectangle;
            font = this.Game.fontPerfectDOSLarge;

            this.background = this.Game.Content.Load<Texture2D>("minigame_typing_background");
        }

        public void Start()
        {
            oldState = Keyboard.GetState();
            // Both states are read now so a key already held at Start is not a fresh press.
            newState = Keyboard.GetState();
            goalWord = words[Global.RNG.Next(words.Count)];
            wordSoFar = "";
            index = 0;
            timer = 0f;
            maxTimer = 4f;
            userHasControl = true;
            textColor = Color.Green;
            mistakeTimer = 0f;
            textDrawn = true;
            isFinished = false;
        }

        public void End()
        {
            // index counts only the correct letters; a wrong one is in wordSoFar but not here.
            var ratio = (float)index / goalWord.Length;
            // For example, 4 of 9 letters right gives a ratio of 0.44, (int)(2.22) = 2, plus one
            // makes 3 ingredients; a full word gives 6 and none gives 1.
            State.SpawnIngredients((int)(5 * ratio) + 1);
        }

        public bool IsFinished()
        {
            return isFinished;
        }

        public void Update(GameTime gameTime)
        {
            timer += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Ends four seconds after Start unless a finished word or a mistake has moved the
            // clock forward.
            if (timer > maxTimer)
            {
                isFinished = true;
            }

            oldState = newState;
            newState = Keyboard.GetState();
            if (userHasControl)
            {
                // Several keys can go down in one frame, so each is checked in turn.
                newState.GetPressedKeys().ToList().ForEach(key =>
                {
                    // userHasControl is checked again because an earlier key in this same frame
                    // may have ended input.
                    if (userHasControl && oldState.IsKeyUp(key))
                    {
                        var keyName = key.ToString();
                        // Letter keys A to Z have one-character names; digits, space, shift and
                        // the other keys have longer names and are ignored.
                        if (keyName.Length == 1)
                        {
                            var letter = keyName.ToLower()[0];

                            if (letter == goalWord[index])
                            {
                                Console.WriteLine(letter);
                                index++;
                                wordSoFar += letter.ToString();
                                if (wordSoFar == goalWord)
                                {
                                    // maxTimer - 2 means the game finishes two seconds from now,
                                    // with input off and the word blinking.
                                    timer = maxTimer - 2f;
                                    textColor = Color.GreenYellow;
                                    userHasControl = false;
                                }
                            }
                            else
                            {
                                // The wrong letter is kept so it is drawn in red under the letter
                                // it should have been.
                                wordSoFar += letter.ToString();
                                timer = maxTimer - 2f;
                                textColor = Color.Red;
                                userHasControl = false;
                            }


                        }
                    }

                });
            }
            else
            {
                mistakeTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;

                if (mistakeTimer > 0.25f)
                {
                    textDrawn = !textDrawn;
                    mistakeTimer = 0f;
                }

            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(background, Bounds, Color.White);
            // Letters sit in 32-pixel boxes 40 pixels apart, starting 56 pixels in. The goal word
            // is on the row 40 pixels down and typed letters 82 pixels down, each centred by half
            // its measured size.
            var xPos = 40 + 16;
            for (int i = 0; i < 9; i++)
            {
                var s = goalWord[i].ToString();
                var size = font.MeasureString(s);
                var rect = new Rectangle(Bounds.Left + xPos + i * 40, Bounds.Top + 40, 32, 32);

                var pos = new Vector2(rect.Center.X - size.X / 2, rect.Center.Y - size.Y / 2);

                spriteBatch.DrawString(font, s, pos, Color.White);

                if (i < wordSoFar.Length)
                {
                    // While textDrawn is false the typed row is hidden, which makes it blink after
                    // input ends.
                    if (textDrawn)
                    {
                        s = wordSoFar[i].ToString();
                        size = font.MeasureString(s);
                        rect = new Rectangle(Bounds.Left + xPos + i * 40, Bounds.Top + 82, 32, 32);

                        pos = new Vector2(rect.Center.X - size.X / 2, rect.Center.Y - size.Y / 2);
                        

                        spriteBatch.DrawString(font, s, pos, textColor);
                    }
                }
            }
        }
    }
}
