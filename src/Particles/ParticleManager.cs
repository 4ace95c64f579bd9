using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework.Content;
using Inject.Particles.Framework;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace Inject.Particles
{
    /// <summary>
    /// DrawableGameComponent: IGameComponent, IUpdateable, IDisposable, IDrawable.
    /// </summary>
    public class ParticleManager : DrawableGameComponent
    {
        #region Constructor and Initializers
        /// <summary>
        /// Creates a new ParticleManager.
        /// </summary>
        /// <param name="core">Game class that establishes the board initilization environment.</param>
        public ParticleManager(Core core)
            : base(core)
        {
            m_cCore = core;
            // The lists are created empty in the constructor and nothing in this class adds to
            // them.
            m_lCartSys = new List<CartesianSystem>();
            m_lSpliSys = new List<SplineSystem>();
        }
        #endregion





        #region Fields
        Core m_cCore;
        IList<CartesianSystem> m_lCartSys;
        IList<SplineSystem> m_lSpliSys;
        #endregion

        #region Properties

        /// <summary>Core</summary>
        public Core Core
        {
            get { return m_cCore; }
            
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Draw method that is called once per frame.
        /// </summary>
        /// <param name="gameTime">Time elapsed since the last frame.</param>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }

        /// <summary>
        /// Update method that is called once per frame.
        /// </summary>
        /// <param name="gameTime">Time elapsed since the last frame.</param>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
        #endregion
    }



    
}
