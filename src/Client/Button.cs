using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace PizzasPlease.Client
{
    /// <summary>
    /// Clickable rectangle with a normal and a pressed texture and optional centred text.
    /// </summary>
    class Button
    {
        internal Game1 Game;

        internal Rectangle rect;
        internal Texture2D texture;
        internal Texture2D texturePressed;
        internal Vector2 screenPos;
        internal bool pressed;
        internal bool firstPress;
        internal bool textFlag;
        internal string text;
        internal bool holdDown;

        public enum TextureColor
        {
            RED,
            BLUE,
            GREEN
        }

        public Button(Game1 game, Rectangle rect, TextureColor textureColor)
        {
            Game = game;
            this.rect = rect;
            switch (textureColor)
            {
                case TextureColor.RED:
                    texture = Game.redButton;
                    texturePressed = Game.redPressedButton;
                    break;
                case TextureColor.BLUE:
                    texture = Game.blueButton;
                    texturePressed = Game.bluePressedButton;
                    break;
                case TextureColor.GREEN:
                    texture = Game.greenButton;
                    texturePressed = Game.greenPressedButton;
                    break;
            }
            text = null;
            textFlag = false;
        }

        /// <summary>
        /// Chains to the RED constructor for shared setup; the given textures then replace the red
        /// ones.
        /// </summary>
        public Button(Game1 game, Rectangle rect, Texture2D texture, Texture2D texturePressed) : this(game, rect, TextureColor.RED)
        {
            this.texture = texture;
            this.texturePressed = texturePressed;
        }

        public Button(Game1 game, Rectangle rect, TextureColor textureColor, string text) : this(game, rect, textureColor)
        {
            this.text = text;
            textFlag = true;
        }

        /// <summary>
        /// Chains through the text constructor so text and textFlag are set, then replaces the
        /// textures.
        /// </summary>
        public Button(Game1 game, Rectangle rect, Texture2D texture, Texture2D texturePressed, string text) : this(game, rect, TextureColor.RED, text)
        {
            this.texture = texture;
            this.texturePressed = texturePressed;
        }

        /// <summary>
        /// pressed follows the live mouse each frame: true only while the left button is down over
        /// rect.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            Vector2 cursorPos = Game.GetCursorVector();
            // Zero-size rectangle as a point test; with strict comparisons a cursor on the edge of
            // rect does not count.
            if (rect.Intersects(new Rectangle((int)cursorPos.X, (int)cursorPos.Y, 0, 0)))
            {
                if (Mouse.GetState().LeftButton == ButtonState.Pressed)
                {
                    pressed = true;
                    // Returning early leaves firstPress untouched while held, which limits
                    // Activate to one true per press.
                    return;
                }
            }
            pressed = false;
            firstPress = true;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // holdDown shows the pressed texture even when the mouse is elsewhere.
            if (pressed || holdDown)
            {
                spriteBatch.Draw(texturePressed, rect, Color.White);
            }
            else
            {
                spriteBatch.Draw(texture, rect, Color.White);
            }

            // Draw text after button so its always on top
            if (textFlag)
            {
                // Half the text size taken from the button centre centres the text: 60x12 text on
                // a (0, 0, 100, 40) button is drawn at (20, 14).
                Vector2 textOffset = Game.fontProggy.MeasureString(text) / 2; // Middle
                Vector2 buttonMiddle = new Vector2(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
                // The int casts keep the text on whole pixels.
                spriteBatch.DrawString(Game.fontProggy, text, new Vector2((int)(buttonMiddle.X - textOffset.X), (int)(buttonMiddle.Y - textOffset.Y)), Color.White);
            }
        }

        public void SetPosition(Vector2 pos)
        {
            // Stores screenPos only; Update and Draw use rect, so the button does not move.
            screenPos = pos;
        }

        //this is called whenever we need to check whether or not something happens as a result of a button click.
        //Because this is called in the clients update call in the respective minigame, the return variable is checked every frame.
        //However, although the user inputs will pass through this ascertaining the state of the button, it must pass through the firstpress
        //method which will ensure that the button only returns true once until it has been released and pressed again, in short we return
        //pressed once until it is released, this allows us to have a check returning true once for entire actions per minigame per button click
        //rather than an entire batch.
        public bool Activate()
        {
            // Both operands are bool, so & gives the same result as &&.
            if (pressed & firstPress)
            {
                firstPress = false;
                return true;
            }
            else
            {
                return false;
            }
        }

        //called to hold down a button after being pressed, geared at the heat states which get called every time whiole the button is held down.
        public void HoldDown()
        {
            // Affects drawing only; pressed and Activate are unchanged.
            holdDown = true;
        }

        //this is the converse to the hold down method, it essentially puts back the button to a normal state by returning the buffer flag.
        public void Release()
        {
            holdDown = false;
        }
    }
}
