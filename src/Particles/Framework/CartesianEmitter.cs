/*
 * Stores the settings for emitting particles into a CartesianSystem: a position, how many
 * particles each emission adds, the time between emissions, and one bounding shape, either a box
 * or a sphere. Both public constructors chain to the private one for the shared values and then
 * set exactly one shape, leaving the other null.
 */
namespace Inject.Particles.Framework
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Content;
  
    class CartesianEmitter
    {
        #region Private Fields (7) 

        private CartesianSystem m_csSystem;
        private Vector3 m_vPosition;
        /// <summary>
        /// These are readonly, so only the constructors can set them; because the types are
        /// nullable, callers can check HasValue on the BoundingBox and BoundingSphere properties to
        /// tell which shape was given.
        /// </summary>
        private readonly BoundingBox? m_bouBox;
        private readonly BoundingSphere? m_bouSphere;
        private int m_iParPerEm;
        private float m_fTimeBetwEm;
        private float m_fTimeSinceLastEm;

        #endregion Private Fields 

        #region Constructors (2) 

        public CartesianEmitter(CartesianSystem system, Vector3 position, int particlesPerEmission, float timeBetweenEmission,
            BoundingSphere boundingSphere)
            : this(system, position, particlesPerEmission, timeBetweenEmission)
        {
            m_bouBox = null;
            m_bouSphere = boundingSphere;
        }

        public CartesianEmitter(CartesianSystem system, Vector3 position, int particlesPerEmission, float timeBetweenEmission,
            BoundingBox boundingBox)
            : this(system, position, particlesPerEmission, timeBetweenEmission)
        {
            m_bouBox = boundingBox;
            m_bouSphere = null;
        }

        private CartesianEmitter(CartesianSystem system, Vector3 position, int particlesPerEmission, float timeBetweenEmissions)
        {
            m_csSystem = system;
            m_vPosition = position;
            m_iParPerEm = particlesPerEmission;
            m_fTimeBetwEm = timeBetweenEmissions;
        }

        #endregion Constructors 

        #region Public Properties (4) 

        public CartesianSystem CartesianSystem
        {
            get { return m_csSystem; }
        }

        public Vector3 Position
        {
            get { return m_vPosition; }
        }

        public BoundingBox? BoundingBox
        {
            get { return m_bouBox; }
        }

        public BoundingSphere? BoundingSphere
        {
            get { return m_bouSphere; }
        }

        #endregion Public Properties 

        #region Public Methods (1) 

        /// <summary>
        /// The body is empty, so a call leaves m_fTimeSinceLastEm and the system untouched.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            
        }

        #endregion Public Methods 

    }
}
