/*
 * Places the view just behind an entity that moves along a vein. Each Update reads the entity's
 * spline and parameter u and builds a local frame from the path gradient and the vector toward the
 * vein center. It mixes the entity's 2D direction into a 3D heading, lifts the eye one unit toward
 * the center and writes the game's view matrix.
 */
namespace Inject
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Inject;
    
    public class CloseCamera : Camera
    {

        private GSGame m_game;
        private Entity m_entity;

        public CloseCamera(Core core, Entity entity)
            : base(core)
        {
            m_core = core;
            this.m_game = core.Game;
            m_entity = entity;

            m_vPos = Vector3.Zero;
            m_vDir = Vector3.Forward;
            m_vUp = Vector3.Up;

        }


        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            m_vPos = m_game.m_veinMan.getCenter(m_entity.getSpline(), m_entity.getU());
            m_vPos = m_entity.getPos();

            Vector3 vGradAlongPath = m_game.m_veinMan.GetGradient(m_entity.getSpline(), m_entity.getU());

            Vector3 vCenter = m_game.m_veinMan.getCenter(m_entity.getSpline(), m_entity.getU());
            Vector3 vFromCenterToPos = vCenter - m_entity.getPos();
            // The cross product is perpendicular to both the path tangent and the radial vector,
            // giving the sideways axis across the tube.
            Vector3 vGradInsideTorus = Vector3.Cross(vFromCenterToPos, vGradAlongPath);

            //new Heading
            vGradAlongPath.Normalize();
            vGradInsideTorus.Normalize();

            // The entity's Y weights the along-path axis and X the sideways axis; e.g. a direction
            // of (0,1) looks straight down the vein.
            m_vDir = m_entity.getDir().Y * vGradAlongPath + m_entity.getDir().X * vGradInsideTorus;
            
            m_vDir.Normalize();

            
            // Up points from the eye toward the vein center, so the view stays upright relative to
            // the tube wall beneath the entity.
            m_vUp = (m_game.m_veinMan.getCenter(m_entity.getSpline(), m_entity.getU()) - m_vPos);
            m_vUp.Normalize();

            // Moves the eye one unit toward the center, off the wall the entity rides on.
            m_vPos += m_vUp *1.0f;

            m_game.ViewMatrix = Matrix.CreateLookAt(m_vPos,
                                           m_vPos + m_vDir, m_vUp);

            base.Update(gameTime);
        }
    }
}
