/*
 * Contract for a minigame: Start resets it, Update and Draw run it, IsFinished reports completion,
 * and End applies the result.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PizzasPlease.Client.Minigames
{
    interface Minigame
    {
        void Start();

        void Draw(SpriteBatch spriteBatch);
        void Update(GameTime gameTime);

        void End();

        bool IsFinished();
    }
}
