/*
 * Draws and runs the assistant's energy panel: a background, the energy meter, and Add and Fix
 * buttons. Each Update compares this frame's mouse state with the previous one to detect a fresh
 * click, scales the cursor from screen to render coordinates, and routes clicks to the meter.
 * While the meter is broken only Fix is usable, and a Fix click repairs the meter and re-enables
 * Add. SlideIn and SlideOut set a target X, and Update eases the panel and the meter toward it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Linq;

namespace PizzasPlease.Client
{
    class EnergyPanel
    {
        public Vector2 Position;
        public Rectangle Bounds { get { return new Rectangle((int)Position.X, (int)Position.Y, 240, 170); } }
        Game1 Game;
        AssistantState State;
        Texture2D background;
        int goalX;
        MouseState oldState;
        MouseState newState;
        EnergyMeter energyMeter;
        public bool CanClick;

        /// <summary>
        /// The button rectangles are computed from Position, so they move with the panel as it
        /// slides.
        /// </summary>
        Rectangle addButtonRect { get { return new Rectangle((int)Position.X + 32, (int)Position.Y + 32, 72, 32); } }
        bool addButtonPressed;
        bool addButtonEnabled = true;
        Texture2D add;
        Texture2D addPressed;
        Texture2D addDisabled;

        Rectangle fixButtonRect { get { return new Rectangle((int)Position.X + 120 + 16, (int)Position.Y + 32, 72, 32); } }
        bool fixButtonPressed;
        bool fixButtonEnabled = true;

        Texture2D fix;
        Texture2D fixPressed;
        Texture2D fixDisabled;

        public EnergyPanel(AssistantState state)
        {
            State = state;
            Game = state.Game;
            background = Game.Content.Load<Texture2D>("energy_menu_background");
            add = Game.Content.Load<Texture2D>("energy_menu_add");
            addDisabled = Game.Content.Load<Texture2D>("energy_menu_add_disabled");
            addPressed = Game.Content.Load<Texture2D>("energy_menu_add_pressed");

            fix = Game.Content.Load<Texture2D>("energy_menu_fix");
            fixDisabled = Game.Content.Load<Texture2D>("energy_menu_fix_disabled");
            fixPressed = Game.Content.Load<Texture2D>("energy_menu_fix_pressed");
           
            Position = new Vector2(240, 100);
            // The meter's Y stays at 206; only its X follows the panel during slides.
            energyMeter = new EnergyMeter(state, new Rectangle((int)Position.X + 32, 206, 176, 32));
            CanClick = true;
            goalX = (int)Position.X;

            addButtonEnabled = true;
            // Fix starts disabled and is enabled only when the meter reports a breakdown.
            fixButtonEnabled = false;
        }

        public void Update(GameTime gameTime)
        {
            oldState = newState;
            newState = Mouse.GetState();
            // Scales the window mouse position into render coordinates; with a 960-wide screen and
            // a 480-wide render area, a cursor at x 600 maps to 300.
            Vector2 mousePos = (newState.Position.ToVector2() / Game.ScreenRectangle.Size.ToVector2()) * Game.RenderRectangle.Size.ToVector2();

            // A breakdown only flips the buttons one way; Add comes back only through a Fix click.
            if (energyMeter.IsBrokenDown)
            {
                addButtonEnabled = false;
                fixButtonEnabled = true;
            }

            if (!addButtonEnabled) addButtonPressed = false;
            if (!fixButtonEnabled) fixButtonPressed = false;

            if (addButtonEnabled)
            {
                if (addButtonRect.Contains(mousePos))
                {
                    // A click is a change from released to pressed between the two states, so
                    // holding the button adds energy only once.
                    if (oldState.LeftButton == ButtonState.Released && newState.LeftButton == ButtonState.Pressed)
                    {
                        // From empty, a click adds 15 instead of 5. Energy jumps to 15, and
                        // CheckTransitions restarts the conveyor at speed 1.
                        if (energyMeter.Energy <= 0f)
                            energyMeter.AddEnergy(15);
                        else
                            energyMeter.AddEnergy();

                        addButtonPressed = true;
                        Console.WriteLine(energyMeter.lastEnergy + " -> " + energyMeter.Energy);
                    }
                    else if (newState.LeftButton == ButtonState.Released)
                    {
                        addButtonPressed = false;
                    }
                } else
                {
                    addButtonPressed = false;
                }
            }

            if (fixButtonEnabled)
            {
                if (fixButtonRect.Contains(mousePos))
                {
                    if (oldState.LeftButton == ButtonState.Released && newState.LeftButton == ButtonState.Pressed)
                    {
                        // Fix clears the breakdown and schedules the next one. Energy starts
                        // decaying from 250 on the next Update.
                        energyMeter.Fix();
                        fixButtonEnabled = false;
                        addButtonEnabled = true;
                    } else if (newState.LeftButton == ButtonState.Released)
                    {
                        fixButtonPressed = false;
                    }
                }
                else
                {
                    fixButtonPressed = false;
                }
            }

            if (Position.X != goalX)
            {
                // Lerp covers 20% of the remaining distance each frame; sliding from 240 toward
                // 480, the first frame reaches 288.
                Position.X = MathHelper.Lerp(Position.X, goalX, 0.2f);
                // Keeps the meter at the same +32 offset the constructor used.
                energyMeter.Position.X = Position.X + 32;
            }
            // The meter updates every frame whether the panel is in or out, so energy keeps
            // decaying.
            energyMeter.Update(gameTime);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(background, Position, Color.White);
            energyMeter.Draw(spriteBatch);
            Texture2D addTexture = add;
            // The disabled texture takes priority over the pressed one.
            if (addButtonEnabled)
            {
                if (addButtonPressed)
                {
                    addTexture = addPressed;
                }
            } else
            {
                addTexture = addDisabled;
            }
            Texture2D fixTexture = fix;
            if (fixButtonEnabled)
            {
                if (fixButtonPressed)
                {
                    fixTexture = fixPressed;
                }
            } else
            {
                fixTexture = fixDisabled;
            }
            spriteBatch.Draw(addTexture, addButtonRect, Color.White);
            spriteBatch.Draw(fixTexture, fixButtonRect, Color.White);
        }

        public void SlideOut()
        {
            goalX = 480;
            CanClick = false;
        }

        public void SlideIn()
        {
            goalX = 240;
            CanClick = true;
        }
    }
}
