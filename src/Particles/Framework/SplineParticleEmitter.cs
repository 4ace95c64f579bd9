/*
 * Declares SplineEmitter and CartesianSettings, each with only an empty parameterless constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;



namespace Inject.Particles.Framework
{
    class SplineEmitter
    {
        public SplineEmitter()
        {}
    }

    public class CartesianSettings
    {
        public CartesianSettings()
        {}
    }
}
