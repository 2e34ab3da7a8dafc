/*
 * Hosts the game loop: every frame the current GameState draws into a fixed 480x270 render target,
 * which is then stretched onto the larger back buffer with point sampling so the low-resolution
 * art scales up without smoothing. One GameState at a time lives in CurrentGameState.
 * ChangeGameStateToRole and ChangeGameStateToPostgame call Exit on the old state and Enter on the
 * new one, and Update and Draw forward to whichever state is current. States and widgets reach the
 * shared fonts, button and topping textures, the one-pixel texture, the NetworkClient and
 * GetCursorVector through this object. LoadContent starts at ConnectingGameState, or directly in a
 * role's state when a Role was given to the constructor.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PizzasPlease.Client
{
    public class Game1 : Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        /// <summary>
        /// Resolution every state draws in; layout coordinates in the states and widgets below are
        /// in this 480x270 space.
        /// </summary>
        internal Rectangle RenderRectangle = new Rectangle(0, 0, 480, 270);
        /// <summary>
        /// Window size the render target is stretched to; 1440x810 is three times RenderRectangle,
        /// so each render pixel becomes a 3x3 block. GetCursorVector divides by this size, so it
        /// has to match the real back buffer.
        /// </summary>
        internal Rectangle ScreenRectangle = new Rectangle(0, 0, 1440, 810);

        Dictionary<Pizza.Toppings, Texture2D> toppingTextures;

        RenderTarget2D renderTarget;

        /// <summary>
        /// Random value in 0..99999, written into outgoing topping messages to identify this
        /// client.
        /// </summary>
        public int ID;
        public string Name;
        public string CompanyName;
        Random random = new Random();
        /// <summary>
        /// When true, LoadContent skips connecting and enters the state for GameRole, which then
        /// has to hold a value.
        /// </summary>
        public bool localOnlyDebug = false;
        private Role? GameRole = null;

        // Game States
        internal GameState CurrentGameState;

        internal NetworkClient NetworkClient;

        internal SpriteFont fontProggy, fontPerfectDOS, fontPerfectDOSLarge;
        internal Texture2D onepix;
        internal Texture2D cursorTex;
        internal Texture2D redButton, redPressedButton, blueButton, bluePressedButton, greenButton, greenPressedButton;

        /// <summary>
        /// An ip of null or a port of 0 falls back to NetworkClient(null, 0), so NetworkClient is
        /// assigned in every case.
        /// </summary>
        public Game1(string ip = null, int port = 0)
        {
            graphics = new GraphicsDeviceManager(this);

            graphics.PreferredBackBufferWidth = ScreenRectangle.Width;
            graphics.PreferredBackBufferHeight = ScreenRectangle.Height;
            Content.RootDirectory = "Content";
            ID = random.Next(100000);

            if (ip != null && port != 0)
            {
                NetworkClient = new NetworkClient(ip, port);
            }
            else
            {
                NetworkClient = new NetworkClient(null, 0);
            }
        }

        /// <summary>
        /// Sizes the back buffer, the scaling target and the cursor mapping at 960x540.
        /// </summary>
        public Game1(bool small, string ip = null, int port = 0) : this(ip, port)
        {
            // Runs after the chained constructor, so it overrides the 1440x810 size set there;
            // 960x540 is twice RenderRectangle.
            ScreenRectangle = new Rectangle(0, 0, 960, 540);
            graphics.PreferredBackBufferWidth = ScreenRectangle.Width;
            graphics.PreferredBackBufferHeight = ScreenRectangle.Height;
        }

        public Game1(Role role, string ip = null, int port = 0) : this(ip, port)
        {
            // Setting the role and the debug flag together lets LoadContent read GameRole.Value
            // knowing it has a value.
            GameRole = role;
            localOnlyDebug = true;
        }

        protected override void Initialize()
        {
            // Created before base.Initialize, which in XNA and MonoGame calls LoadContent, so the
            // target exists before the first state is entered and drawn.
            renderTarget = new RenderTarget2D(GraphicsDevice, RenderRectangle.Width, RenderRectangle.Height);

            base.Initialize();
        }

        protected override void LoadContent()
        {
            toppingTextures = new Dictionary<Pizza.Toppings, Texture2D>()
            {
                { Pizza.Toppings.HAM, Content.Load<Texture2D>("topping_ham")},
                { Pizza.Toppings.MUSHROOM, Content.Load<Texture2D>("topping_mushroom")},
                { Pizza.Toppings.PEPPER, Content.Load<Texture2D>("topping_pepper")},
                { Pizza.Toppings.PEPPERONI, Content.Load<Texture2D>("topping_pepperoni")},
                { Pizza.Toppings.PINEAPPLE, Content.Load<Texture2D>("topping_pineapple")}
            };

            cursorTex = Content.Load<Texture2D>("cursor");
            fontProggy = Content.Load<SpriteFont>("Proggy");
            fontPerfectDOS = Content.Load<SpriteFont>("PerfectDOS");
            fontPerfectDOSLarge = Content.Load<SpriteFont>("PerfectDOSlarge");
            redButton = Content.Load<Texture2D>("button_red");
            redPressedButton = Content.Load<Texture2D>("button_red_pressed");
            blueButton = Content.Load<Texture2D>("button_blue");
            bluePressedButton = Content.Load<Texture2D>("button_blue_pressed");
            greenButton = Content.Load<Texture2D>("button_green");
            greenPressedButton = Content.Load<Texture2D>("button_green_pressed");

            // A 1x1 white texture; stretched over a rectangle and tinted, it draws solid colored
            // boxes such as the PizzaButton panel.
            onepix = new Texture2D(GraphicsDevice, 1, 1);
            onepix.SetData(new[] { Color.White });
            spriteBatch = new SpriteBatch(GraphicsDevice);

            if (localOnlyDebug)
            {
                ChangeGameStateToRole(GameRole.Value);
            }
            else
            {
                CurrentGameState = new ConnectingGameState(this);
                CurrentGameState.Enter();
            }
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            // Back on the first gamepad or Escape disconnects from the server before closing the
            // game.
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed || Keyboard.GetState().IsKeyDown(Keys.Escape))
            {
                NetworkClient.Client.Disconnect("I'm off");
                Exit();
            }

            CurrentGameState.Update(gameTime);

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            // Clears the back buffer; the scene itself is rendered off-screen first and then drawn
            // over the whole ScreenRectangle.
            GraphicsDevice.Clear(Color.CornflowerBlue);
            DrawToRenderTarget();

            // PointClamp keeps nearest-neighbor sampling when the 480x270 target is scaled up, so
            // pixels stay sharp.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, null);
            spriteBatch.Draw(renderTarget, ScreenRectangle, Color.White);
            spriteBatch.End();

            base.Draw(gameTime);
        }

        protected void DrawToRenderTarget()
        {
            GraphicsDevice.SetRenderTarget(renderTarget);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, null);
            CurrentGameState.Draw(spriteBatch);
            spriteBatch.End();
            // Switching back to the back buffer has to come after End, because a Deferred batch
            // only submits its draws at End.
            GraphicsDevice.SetRenderTarget(null);
        }

        public void ChangeGameStateToRole(Role r)
        {
            // Any Role value not handled in the switch keeps this ChefState.
            GameState newGameState = new ChefState(this);

            switch (r)
            {
                case Role.ASSISTANT:
                    newGameState = new AssistantState(this);
                    break;
                case Role.CHEF:
                    newGameState = new ChefState(this);
                    break;
                case Role.MANAGER:
                    newGameState = new ManagerState(this);
                    break;
            }
            // The new state is built before the old one exits; on the very first change there is
            // no old state to exit.
            if (CurrentGameState != null)
            {
                CurrentGameState.Exit();
            }
            CurrentGameState = newGameState;
            CurrentGameState.Enter();
        }

        public void ChangeGameStateToPostgame()
        {
            if (CurrentGameState != null)
            {
                CurrentGameState.Exit();
            }
            CurrentGameState = new PostgameState(this);
            CurrentGameState.Enter();
        }

        internal Texture2D GetTextureFromTopping(Pizza.Toppings topping)
        {
            // Throws KeyNotFoundException for a topping outside the five loaded in LoadContent.
            return toppingTextures[topping];
        }

        internal Vector2 GetCursorVector()
        {
            // Maps the mouse from window pixels to render pixels: at 1440x810, a mouse at (720,
            // 405) gives (720/1440*480, 405/810*270) = (240, 135).
            return new Vector2(Mouse.GetState().X, Mouse.GetState().Y) / ScreenRectangle.Size.ToVector2() * RenderRectangle.Size.ToVector2();
        }
    }
}
