/*
 * Models the assistant's energy as a value from 0 to 250 that decays over time, and maps it to a
 * conveyor speed that is applied to the local tray and sent to the server. A breakdown timer
 * counts down; when it runs out, the meter is marked broken and energy is set to 250 on each
 * update until Fix resets the timer. CheckTransitions compares the previous and current energy, so
 * a speed is applied and sent only when energy crosses a band boundary. Draw shows the bands as
 * stacked green, orange and red bars.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Linq;

namespace PizzasPlease.Client
{
    class EnergyMeter
    {
        Color bgcolor = new Color(25, 25, 25);
        Color green = new Color(128, 255, 0);
        Color orange = new Color(255, 150, 0);
        Color red = new Color(255, 0, 0);
        /// <summary>
        /// Update clamps this to 0..250. AddEnergy can push it above 250 until the next Update
        /// clamps it again.
        /// </summary>
        public float Energy;
        /// <summary>
        /// Energy before the latest change; CheckTransitions compares the two values to detect band
        /// crossings.
        /// </summary>
        public float lastEnergy;
        public Rectangle Bounds { get { return new Rectangle((int)Position.X, (int)Position.Y, width, height); } }
        public Vector2 Position;
        int width;
        int height;
        Texture2D overlay;
        float timeUntilNextBreakDown;
        public bool IsBrokenDown;
        float flashTimer;
        bool flashBool;

        public float DecayPerSecond;
        AssistantState State;
        Game1 Game;

        public EnergyMeter(AssistantState state, Rectangle rect)
        {
            State = state;
            Game = state.Game;
            overlay = Game.Content.Load<Texture2D>("energy_meter_overlay");
            Energy = 100;
            DecayPerSecond = 7.5f; 
            
            Position = rect.Location.ToVector2();
            width = rect.Width;
            height = rect.Height;

            // The first breakdown comes 20 seconds after creation; Fix schedules later ones.
            timeUntilNextBreakDown = 20;

            state.Tray.ChangeConveyorSpeed(1);

            flashTimer = 0;
            
        }

        public void Update(GameTime gameTime)
        {
            // lastEnergy is taken before decay. On the first frame energy drops from 100 to just
            // under 100, which enters the 0–100 band and sends speed 1.
            lastEnergy = Energy;
            timeUntilNextBreakDown -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            
            if (timeUntilNextBreakDown <= 0)
            {
                IsBrokenDown = true;
            }

            flashTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Toggles flashBool about every 0.3 seconds for the empty-meter flash in Draw.
            if (flashTimer > 0.3f)
            {
                flashTimer = 0;
                flashBool = !flashBool;
            }

            // At 7.5 per second, a value of 100 drains to 0 in about 13.3 seconds.
            Energy -= DecayPerSecond * (float)gameTime.ElapsedGameTime.TotalSeconds;
            Energy = Math.Min(Energy, 250f);
            Energy = Math.Max(Energy, 0f);
            
            // This runs after clamping, so a broken meter reads 250 each frame. Rising past 200
            // this way triggers the stop transition.
            if (IsBrokenDown)
            {
                Energy = 250f;
            }

            CheckTransitions();
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(Game.onepix, Bounds, bgcolor);

            float basePer = Math.Min(Energy, 100f);
            // Green fills in proportion up to 100; energy 60 on a 176-wide meter gives a 105 pixel
            // bar.
            float baseBarLength = width * (basePer / 100);
            spriteBatch.Draw(Game.onepix, new Rectangle(Bounds.Left, (int)Position.Y, (int)baseBarLength, height), green);

            if (Energy > 100f)
            {
                float boostedEnergy = Math.Min(Energy - 100f, 100f);
                float boostedBarLength = (width * (boostedEnergy / 100f));
                // Orange is drawn over the green from the same left edge and fills for energy 100
                // to 200.
                spriteBatch.Draw(Game.onepix, new Rectangle(Bounds.Left, (int)Position.Y, (int)boostedBarLength, height), orange);
            }

            if (Energy > 200f)
            {
                float breakingEnergy = Math.Min(Energy - 200f, 100f);
                // Dividing by 50 makes red fill the full width at 250; at 225 it is half width.
                float breakingBarLength = width * (breakingEnergy / 50);
                spriteBatch.Draw(Game.onepix, new Rectangle(Bounds.Left, (int)Position.Y, (int)breakingBarLength, height), red);
            }

            if (Energy <= 0 && flashBool)
            {
                spriteBatch.Draw(Game.onepix, Bounds, Color.Red * 0.3f);
            }

            spriteBatch.Draw(overlay, Bounds, Color.White);
        }

        public void AddEnergy()
        {
            AddEnergy(5f);
        }

        public void AddEnergy(float add)
        {
            lastEnergy = Energy;
            Energy += add;
            // Checking at once means a click that crosses a boundary changes the conveyor
            // immediately rather than at the next Update.
            CheckTransitions();
        }

        public void Fix()
        {
            // The next breakdown comes 30 to 60 seconds later.
            timeUntilNextBreakDown = 30 + (float)(Global.RNG.NextDouble() * 30);
            IsBrokenDown = false;
        }

        void CheckTransitions()
        {
            // Each check fires only on entering a band, so repeated calls with energy inside one
            // band send nothing.
            if (Energy <= 0 && lastEnergy > 0) //stop
            {
                State.Tray.ChangeConveyorSpeed(0);
                SendConveyorUpdate(0);
            }

            if (Energy > 0 && Energy < 100)
            {
                // Entering the 0–100 band from empty or from above restores speed 1.
                if (lastEnergy <= 0 || lastEnergy >= 100)
                {
                    State.Tray.ChangeConveyorSpeed(1);
                    SendConveyorUpdate(1);
                }
            }

            if (Energy >= 100 && Energy < 200)
            {
                if (lastEnergy < 100 || lastEnergy >= 200)
                {
                    State.Tray.ChangeConveyorSpeed(3);
                    SendConveyorUpdate(3);
                }
            }

            // Reaching 200 stops the conveyor. Decaying back below 200 re-enters the 100–200 band
            // and restores speed 3.
            if (lastEnergy < 200 && Energy >= 200)
            {
                State.Tray.ChangeConveyorSpeed(0);
                SendConveyorUpdate(0);
            }
        }

        /// <summary>
        /// Sent as SETCONVEYORSPEED with player id and speed; the chef's client handles it by changing
        /// its conveyor.
        /// </summary>
        void SendConveyorUpdate(float speed)
        {
           
            NetOutgoingMessage outMessage = Game.NetworkClient.Client.CreateMessage();
            outMessage.Write((int)NetworkMessages.SETCONVEYORSPEED);
            outMessage.Write(Game.ID);
            outMessage.Write(speed);

            Game.NetworkClient.SendMessage(outMessage);



        }

    }
}
