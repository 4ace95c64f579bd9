using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Inject.Particles.Framework
{
    /// <summary>
    /// Vertex layout: 12 bytes for position, 12 for velocity in the Normal slot, 4 for colour and 4
    /// for life as a texture coordinate, adding up to SizeInBytes 32. The fields must stay in this
    /// order to match the offsets; life is kept as a float, the format the element reads.
    /// </summary>
    struct CartesianParticle
    {
        public const int SizeInBytes = 32;

        Vector3 m_vPos;
        Vector3 m_vVel;
        Color m_cCol;
        float m_fLife;

        public Vector3 Position
        {
            get { return m_vPos; }
            set { m_vPos = value; }
        }

        public Vector3 Velocity
        {
            get { return m_vVel; }
            set { m_vVel = value; }
        }

        public Color Color
        {
            get { return m_cCol; }
            set { m_cCol = value; }
        }

        public int Life
        {
            get { return (int)m_fLife; }
            set { m_fLife = value; }
        }

        public static readonly VertexElement[] vertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            new VertexElement(0, 24, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VertexElement(0, 28, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        };
    }
}
