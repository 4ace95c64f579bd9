/*
 * Holds a camera that looks from a position toward a fixed look-at point, plus an event-args type
 * that carries a player index. SetStartPosition copies position, up, direction and look-at from
 * another camera and records that position as the path start. Update then rebuilds the direction
 * and the game's view matrix from those values each frame. A private path routine can blend the
 * position along a three-slot waypoint array with smooth-step interpolation.
 */
namespace Inject
{
    using System;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Inject;
    
    internal class IndexEventArgs : EventArgs
    {
        public IndexEventArgs(PlayerIndex playerIndex)
        {
            this.PlayerIndex = playerIndex;
        }

        /// <summary>
        /// The getter is private, so outside code can set the index but only this class can read
        /// it.
        /// </summary>
        internal PlayerIndex PlayerIndex { private get; set; }
    }

    public class CinematicCamera : Camera
    {
        GSGame m_game;
        private VeinManager m_veinMan;
        
        /// <summary>
        /// Stays at its default zero vector until SetStartPosition copies a camera's position into
        /// it.
        /// </summary>
        private Vector3 m_vStart;///<starting position of path
        private bool m_bAtStart;

        CamPoint[] m_avPath;//array of points along the path
        int m_iPathIndex;//the index of the waypoint along the path
        //between 0 and 1 this is useful to interpolate
        float m_fSmoothMovePosition; 
        float m_fSmoothMoveTimer;
        int m_iPathLength;

        public CinematicCamera(Core core):base(core)
        {
            m_core = core;
            m_game = core.Game;
            m_veinMan = core.Game.VeinManager;
            // At this point m_vStart still has its default value, so the position starts at the
            // origin.
            m_vPos = m_vStart;
            m_iPathLength = 3;
            // Three waypoint slots; the path routine indexes them as legs start→0, 0→1, 1→2 and
            // then 2→start.
            m_avPath = new CamPoint[m_iPathLength];
            m_iPathIndex = 0;
            m_fSmoothMovePosition = 0;
            m_fSmoothMoveTimer = 0;
        }

        

        //deprecated 
        private void ExecutePath(GameTime gameTime)
        {
            // Each frame adds the fraction of the current leg covered; e.g. 0.5 s elapsed on a leg
            // with InterpolationTime 2 adds 0.25.
            m_fSmoothMoveTimer += (float)( gameTime.ElapsedGameTime.TotalSeconds)
                / m_avPath[m_iPathIndex].InterpolationTime;

            if (m_fSmoothMoveTimer >= 1)
            {
                //can go slightly over for smooth transition
                m_fSmoothMoveTimer--; 
                // The overshoot kept in the timer carries into the next leg, so the move does not
                // stall at a waypoint.
                m_iPathIndex++;
            }

            //moving from start to new spot
            if (m_iPathIndex == 0) 
                m_vPos = Vector3.SmoothStep(m_vStart, 
                    m_avPath[0].Position, m_fSmoothMoveTimer);
            //from one position to the next one
            else if (m_iPathIndex < m_iPathLength)
                m_vPos = Vector3.SmoothStep(m_avPath[m_iPathIndex - 1].Position,
                    m_avPath[m_iPathIndex].Position, m_fSmoothMoveTimer);
            else //from last position back to the start
                m_vPos = Vector3.SmoothStep(m_avPath[m_iPathIndex - 1].Position,
                    m_vStart, m_fSmoothMoveTimer);

        }

        public override void Update(GameTime gameTime)
        {
            // Direction is derived from look-at minus position, so it follows whatever
            // SetStartPosition copied.
            m_vDir = m_vLookAt - m_vPos;
            m_vDir.Normalize();
            m_game.ViewMatrix = Matrix.CreateLookAt(m_vPos,
                                           m_vLookAt, m_vUp);
        }

        /// <summary>
        /// Copies the other camera's full pose so the switch to this camera shows no jump in the
        /// view.
        /// </summary>
        public void SetStartPosition(Camera cam)
        {
            m_vStart = cam.Position;
            m_vPos = m_vStart;
            m_vUp = cam.Up;
            m_vDir = cam.Direction;
            m_vLookAt = cam.LookAt;
        }
    }
}
