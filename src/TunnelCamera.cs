/*
 * A game component with no behaviour of its own: Initialize and Update only pass through to
 * GameComponent.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Inject
{
    public class TunnelCamera : GameComponent
    {
        public TunnelCamera(Game game)
            : base(game)
        {

        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

    }
}
