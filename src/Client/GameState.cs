/*
 * Contract for each client screen: Enter and Exit bracket its use, and Update and Draw run in
 * between.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace PizzasPlease.Client
{
    interface GameState
    {
        void Enter();
        void Exit();
        
        void Update(GameTime gameTime);
        void Draw(SpriteBatch spriteBatch);
    }
}
