/*
 * Defines the vertex layout used for vein geometry: five Vector3 fields packed back to back.
 * VertexElements gives the device each field's byte offset and usage. Center is sent as a second
 * texture-coordinate channel, usage index 1.
 */
namespace Inject
{
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework;
    /// <summary>
    /// VeinVertex declaration
    /// </summary>
    struct VeinVertex
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector3 Tangent;
        /// <summary>
        /// Three components, matching the Vector3 format declared for it in the element table.
        /// </summary>
        public Vector3 TexCoord;
        public Vector3 Center;

        /// <summary>
        /// Offsets are 0, 12, 24, 36 and 48 bytes and must follow field order; a new field needs an
        /// entry here and a change to SizeInBytes.
        /// </summary>
        public static readonly VertexElement[] VertexElements =
            new VertexElement[]
            {
                new VertexElement( 0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default ,VertexElementUsage.Position, 0),
                new VertexElement( 0, sizeof(float)*3, VertexElementFormat.Vector3, VertexElementMethod.Default ,VertexElementUsage.Normal, 0),
                new VertexElement( 0, sizeof(float)*6, VertexElementFormat.Vector3, VertexElementMethod.Default ,VertexElementUsage.Tangent,0),
                new VertexElement( 0, sizeof(float)*9, VertexElementFormat.Vector3, VertexElementMethod.Default ,VertexElementUsage.TextureCoordinate,0),
                new VertexElement( 0, sizeof(float)*12, VertexElementFormat.Vector3, VertexElementMethod.Default ,VertexElementUsage.TextureCoordinate,1)
            };
        /// <summary>
        /// Five Vector3 fields of three 4-byte floats each give 60 bytes per vertex.
        /// </summary>
        public const int SizeInBytes = 3*5*sizeof(float);
    };


}
