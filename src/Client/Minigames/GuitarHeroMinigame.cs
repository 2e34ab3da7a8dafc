/*
 * Runs a rhythm minigame whose score is a number of ingredients. Notes start at the right edge of
 * one of three lanes and move left each Update. Pressing Q, W or E while a note overlaps its
 * lane's hit rectangle removes the note and adds one ingredient, and notes that reach the strip at
 * the left edge are dropped without one. Start queues five notes and sets the ingredient count to
 * 1, so the count ends between 1 and 6; End clamps it to that range and passes it to
 * AssistantState.SpawnIngredients. The game is finished once every note has been spawned and none
 * is left on screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PizzasPlease.Client.Minigames
{
    class GuitarHeroMinigame : Minigame
    {
        AssistantState State;
        
        internal Game1 Game;
        float MaxTime;
        float Time;

        int IngredientCount;
        bool isFinished = false;
        int MinIngredients;
        int MaxIngredients;
        
        float noteTimer = 0f;
        int noteCount = 0;

        /// <summary>
        /// Pixels that each hit rectangle extends past the 12-pixel target on each side.
        /// </summary>
        int noteWindow = 10;

        Rectangle Rect1;
        Rectangle Rect2;
        Rectangle Rect3;

        Rectangle MissRect;

        /// <summary>
        /// Each entry is a lane's start position and its direction of travel.
        /// </summary>
        List<Tuple<Vector2, Vector2>> Spawns;

        List<GuitarHeroNote> Notes;

        KeyboardState oldState;
        KeyboardState newState;

        internal Rectangle Bounds;

        Texture2D background;

        public GuitarHeroMinigame(AssistantState state)
        {
            this.State = state;
            this.Game = state.Game;
            this.Bounds = state.MinigameRectangle;
            Spawns = new List<Tuple<Vector2, Vector2>>();
            // Spawn heights 47, 77 and 107 fall inside the lanes of Rect1, Rect2 and Rect3.
            Spawns.Add(new Tuple<Vector2, Vector2>(new Vector2(Bounds.Left + 386, Bounds.Top + 47), new Vector2(-1, 0)));
            Spawns.Add(new Tuple<Vector2, Vector2>(new Vector2(Bounds.Left + 386, Bounds.Top + 77), new Vector2(-1, 0)));
            Spawns.Add(new Tuple<Vector2, Vector2>(new Vector2(Bounds.Left + 386, Bounds.Top + 107), new Vector2(-1, 0)));
            
            // With noteWindow at 10, each hit rectangle runs from 56 to 88 pixels from the left
            // edge, 32 pixels wide. A note's 16-pixel box overlaps it while the note's centre is
            // between 48 and 96; starting at 386 and moving 4 pixels per Update, that gives 12
            // Updates, with centres from 94 down to 50.
            Rect1 = new Rectangle(Bounds.Left + 66 - noteWindow, Bounds.Top + 33, 12 + noteWindow * 2, 28);
            Rect2 = new Rectangle(Bounds.Left + 66 - noteWindow, Bounds.Top + 63, 12 + noteWindow * 2, 28);
            Rect3 = new Rectangle(Bounds.Left + 66 - noteWindow, Bounds.Top + 93, 12 + noteWindow * 2, 28);

            // Notes that pass every hit rectangle end up touching this 10-pixel strip.
            this.MissRect = new Rectangle(Bounds.Left + 0, Bounds.Top + 0, 10, 170);

            this.background = this.Game.Content.Load<Texture2D>("minigame_gh_background");
        }

        public void Start()
        {
            this.MaxTime = 5f;
            this.Time = 0f;

            this.MinIngredients = 1;
            this.MaxIngredients = 6;
            
            this.Notes = new List<GuitarHeroNote>();

            oldState = Keyboard.GetState();
            // Both states are read now so a key already held at Start is not taken as a fresh
            // press.
            newState = Keyboard.GetState();

            IngredientCount = MinIngredients;
            // 6 - 1 = 5 notes; with the count starting at 1 and each hit adding one, hitting all
            // five gives exactly 6.
            noteCount = MaxIngredients - MinIngredients;
            // The first note appears half a second in.
            noteTimer = 0.5f;
            isFinished = false;
        }
        public void End()
        {
            // The clamp keeps the count in the range 1 to 6.
            IngredientCount = MathHelper.Clamp(IngredientCount, MinIngredients, MaxIngredients);
            Console.WriteLine(IngredientCount);
            State.SpawnIngredients(IngredientCount);
        }

        void SpawnNote()
        {
            var i = Global.RNG.Next(Spawns.Count);
            var pos = Spawns[i].Item1;
            var dir = Spawns[i].Item2;
            GuitarHeroNote gh = new GuitarHeroNote(this, pos, dir);
            Notes.Add(gh);
        }


        public void Update(GameTime gameTime)
        {
            oldState = newState;
            newState = Keyboard.GetState();
            Time += (float)gameTime.ElapsedGameTime.TotalSeconds;

            noteTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Once the last note is spawned, noteTimer is no longer reset, so this branch runs
            // every Update and the finish test repeats until the screen is clear.
            if (noteTimer <= 0)
            {
                if (noteCount <= 0 && Notes.Count == 0)
                {
                    isFinished = true;
                }


                if (noteCount > 0)
                {
                    // NextDouble is in [0, 1), so the next note follows 0.05 to just under 0.85
                    // seconds later.
                    noteTimer = 0.05f + (float)Global.RNG.NextDouble() * 0.8f;

                    SpawnNote();

                    noteCount--;
                }
            }
            Notes.ForEach(note => 
            {
                note.Update(gameTime);
                
                if (note.Bounds.Intersects(MissRect))
                {
                    note.IsDead = true;
                }
                

                // A key press counts only on the frame the key goes down. Every note overlapping
                // that lane's rectangle on that frame is taken, and each adds one.
                if (note.Bounds.Intersects(Rect1) && oldState.IsKeyUp(Keys.Q) && newState.IsKeyDown(Keys.Q))
                {
                    note.IsDead = true;
                    this.IngredientCount++;
                }

                if (note.Bounds.Intersects(Rect2) && oldState.IsKeyUp(Keys.W) && newState.IsKeyDown(Keys.W))
                {
                    note.IsDead = true;
                    this.IngredientCount++;
                }

                if (note.Bounds.Intersects(Rect3) && oldState.IsKeyUp(Keys.E) && newState.IsKeyDown(Keys.E))
                {
                    note.IsDead = true;
                    this.IngredientCount++;
                }
            });

            // Dead notes are removed after the loop, because the list must not change while
            // ForEach walks it.
            Notes.RemoveAll(note => note.IsDead);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(background, Bounds, Color.White);



            Notes.ForEach(note => note.Draw(spriteBatch));
        }

        public bool IsFinished()
        {
            return isFinished;
        }
    }

    /// <summary>
    /// A single note: a 16-pixel square centred on Position that moves by a fixed Velocity each
    /// Update.
    /// </summary>
    class GuitarHeroNote
    {
        GuitarHeroMinigame Minigame;

        public Rectangle Bounds
        {
            get
            {
                return new Rectangle((int)Position.X - 8, (int)Position.Y - 8, 16, 16);
            }
        }

        public Vector2 Velocity;
        public Vector2 Position;
        public bool IsDead = false;

        float speed;

        Texture2D sprite;

        public GuitarHeroNote(GuitarHeroMinigame minigame, Vector2 position, Vector2 direction)
        {
            this.Minigame = minigame;
            Position = position;
            speed = 4f;
            // Moves 4 pixels per Update along the given direction.
            Velocity = direction * speed;
            sprite = minigame.Game.Content.Load<Texture2D>("minigame_gh_note");
        }

        public void Update(GameTime gameTime)
        {
            // gameTime is not used, so the distance moved depends on how often Update runs, not on
            // elapsed time.
            Position += Velocity;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(sprite, Bounds, Color.White);
        }
    }
}
