/*
 * Defines a 16-byte vertex holding a position and one per-particle float, with its matching vertex
 * declaration.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Inject
{
    public struct SplineParticle
    {
        public Vector3 Position;
        public float RndModifier;

        /// <summary>
        /// RndModifier reaches shaders as texture coordinate 0 at byte offset 12, right after the
        /// three position floats.
        /// </summary>
        public static VertexElement[] vertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, sizeof(float) * 3, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        };

        /// <summary>
        /// Must match the field layout: 4 floats of 4 bytes give 16.
        /// </summary>
        public static int SizeInBytes = (3 + 1) * sizeof(float);
    }
}
