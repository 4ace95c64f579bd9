/*
 * Abstract game component that stores a camera's position, view direction, up vector and look-at
 * point behind plain read/write properties. Initialize and Update only pass through to the base
 * component, so whatever a derived camera does with these vectors has to happen in its own
 * overrides.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Inject
{
    public abstract class Camera : GameComponent
    {
        protected Core m_core;
        protected Vector3 m_vPos;
        protected Vector3 m_vDir;
        protected Vector3 m_vUp;
        protected Vector3 m_vLookAt;

        /// <summary>
        /// The core object is registered with the base component as its game and is also kept in
        /// m_core for derived cameras to use.
        /// </summary>
        public Camera(Core core) : base ((Game)core)
        {
            m_core = core;
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public Vector3 Position
        {
            get { return m_vPos; }
            set { m_vPos = value; }
        }

        public Vector3 Direction
        {
            get { return m_vDir; }
            set { m_vDir = value; }
        }

        public Vector3 Up
        {
            get { return m_vUp; }
            set { m_vUp = value; }
        }

        public Vector3 LookAt
        {
            get { return m_vLookAt; }
            set { m_vLookAt = value; }
        }
    }
}
