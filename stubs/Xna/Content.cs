// Stand-in for XNA 3.1, which no registry serves: content loading from blank placeholder files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
        public ContentLoadException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Finds Content/&lt;asset&gt;.xnb under the program's folder and returns a blank asset of the
    /// asked type. A model's placeholder may carry its Tag: the type's name on the first line, the
    /// object as JSON after it.
    /// </summary>
    public class ContentManager : IDisposable
    {
        public const int TextureSize = 64;

        private readonly Game m_game;
        private readonly Dictionary<string, object> m_loaded = new Dictionary<string, object>();

        public ContentManager(Game game)
        {
            m_game = game;
            RootDirectory = "";
        }

        public string RootDirectory { get; set; }

        public T Load<T>(string assetName)
        {
            object asset;
            if (m_loaded.TryGetValue(assetName, out asset))
                return (T)asset;

            string path = Path.Combine(AppContext.BaseDirectory, RootDirectory, assetName.Replace('\\', '/') + ".xnb");
            if (!File.Exists(path))
                throw new ContentLoadException("File not found: " + path);

            asset = Create(typeof(T), assetName, File.ReadAllText(path));
            if (asset == null)
                throw new ContentLoadException("No placeholder of type " + typeof(T).Name + " for " + assetName);
            m_loaded[assetName] = asset;
            return (T)asset;
        }

        private object Create(Type type, string name, string text)
        {
            GraphicsDevice device = m_game.GraphicsDevice;
            // Every texture comes back 64 by 64 with no pixels, and every effect is blank,
            // whatever the .xnb file holds. XNA reads them from the file.
            if (type == typeof(Texture) || type == typeof(Texture2D))
                return new Texture2D(device, TextureSize, TextureSize) { Name = name };
            if (type == typeof(Texture3D))
                return new Texture3D { Name = name };
            if (type == typeof(SpriteFont))
                return new SpriteFont();
            if (type == typeof(Effect))
                return new Effect(device) { Name = name };
            if (type == typeof(SoundEffect))
                return new SoundEffect { Name = name };
            if (type == typeof(Model))
                return CreateModel(device, name, text);
            // A type with no branch above gives null, so Load throws ContentLoadException even for
            // types that XNA can load.
            return null;
        }

        /// <summary>One mesh with one part: a small quad of VertexPositionNormalTexture and 16-bit indices.</summary>
        private static Model CreateModel(GraphicsDevice device, string name, string text)
        {
            // The mesh is always the same unit quad, whatever the asset is. XNA builds the meshes,
            // bones and Tag from the compiled file.
            Model model = new Model { Name = name };
            ModelMesh mesh = new ModelMesh(model) { ParentBone = new ModelBone() };
            mesh.MeshParts.Add(new ModelMeshPart());

            VertexPositionNormalTexture[] vertices =
            {
                new VertexPositionNormalTexture(new Vector3(-0.5f, -0.5f, 0), Vector3.Backward, new Vector2(0, 1)),
                new VertexPositionNormalTexture(new Vector3(0.5f, -0.5f, 0), Vector3.Backward, new Vector2(1, 1)),
                new VertexPositionNormalTexture(new Vector3(0.5f, 0.5f, 0), Vector3.Backward, new Vector2(1, 0)),
                new VertexPositionNormalTexture(new Vector3(-0.5f, 0.5f, 0), Vector3.Backward, new Vector2(0, 0))
            };
            short[] indices = { 0, 1, 2, 0, 2, 3 };
            mesh.VertexBuffer = new VertexBuffer(device, vertices.Length * VertexPositionNormalTexture.SizeInBytes, BufferUsage.WriteOnly);
            mesh.VertexBuffer.SetData(vertices);
            mesh.IndexBuffer = new IndexBuffer(device, typeof(short), indices.Length, BufferUsage.WriteOnly);
            mesh.IndexBuffer.SetData(indices);
            model.Meshes.Add(mesh);

            text = text.Trim();
            if (text.Length > 0)
            {
                int end = text.IndexOf('\n');
                string typeName = (end < 0 ? text : text.Substring(0, end)).Trim();
                Type tagType = FindType(typeName);
                if (tagType == null)
                    throw new ContentLoadException("Unknown Tag type " + typeName + " in " + name);
                JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
                model.Tag = JsonSerializer.Deserialize(end < 0 ? "null" : text.Substring(end + 1), tagType, options);
            }
            return model;
        }

        private static Type FindType(string name)
        {
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = assembly.GetType(name);
                if (t != null)
                    return t;
            }
            return null;
        }

        public void Unload()
        {
            // This only forgets the cached assets, whereas XNA's Unload also disposes the loaded
            // assets that are disposable.
            m_loaded.Clear();
        }

        public void Dispose()
        {
            Unload();
        }
    }
}
