/*
 * Defines the 36-byte point-sprite vertex used by InterpolationParticleSystem. It holds a start
 * position, an end position and a timer vector, which reach the shader as position, normal and
 * texture coordinate.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Inject
{
    public struct InterpolationParticle
    {
        public Vector3 StartPosition;
        public Vector3 EndPosition;
        public Vector3 Timer; // x = timer, y = lifetime, z = modificator

        public static VertexElement[] vertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            new VertexElement(0, 24, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        };
        /// <summary>
        /// Three Vector3 fields of 12 bytes each, matching the offsets 0, 12 and 24.
        /// </summary>
        public static int SizeInBytes = 36;
    }
}
