/*
 * Provides a free-flying camera driven by keyboard and mouse. Arrow keys move along the heading
 * and sideways at a rate scaled by frame time. Mouse movement changes yaw and pitch angles, and
 * pitch is clamped just short of straight up or down. The heading is then rebuilt from the two
 * angles, and a look-at view matrix is written into the game each frame. Initialize sets the
 * starting position and resets the angles and stored mouse coordinates.
 */
namespace Inject
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Inject;
    
    public class FreeRoamCamera : Camera
    {

        private GSGame m_game;

        private float m_fRotY,m_fRotX,m_fLastX,m_fLastY;

      public FreeRoamCamera(Core core)
            : base(core)
        {
            m_core = core;
            m_game = core.Game;
            m_fLastX = Mouse.GetState().X;
            m_fLastY = Mouse.GetState().Y;
        }


        public override void Initialize()
        {
            m_vPos = new Vector3(0, 4, 10);
            m_vDir = Vector3.Forward;
            // Overwrites the mouse coordinates captured in the constructor, so rotation is
            // measured against zero afterwards.
            m_fRotX = m_fRotY = m_fLastX = m_fLastY = 0;
            
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {

            KeyboardState ks = Keyboard.GetState();
            MouseState ms = Mouse.GetState();
            // Side is not normalized: its length is the cosine of the pitch, so strafing slows as
            // the camera looks further up or down.
            Vector3 side = Vector3.Cross(m_vDir, Vector3.Up);
            
                if(ks.IsKeyDown(Keys.Up))
                    m_vPos += 0.01f * m_vDir * gameTime.ElapsedGameTime.Milliseconds;
                else if ( ks.IsKeyDown(Keys.Down))
                    m_vPos -= 0.01f * m_vDir * gameTime.ElapsedGameTime.Milliseconds;

                if ( ks.IsKeyDown(Keys.Right))
                    m_vPos += 0.01f * side * gameTime.ElapsedGameTime.Milliseconds;
                else if (ks.IsKeyDown(Keys.Left))
                    m_vPos -= 0.01f * side * gameTime.ElapsedGameTime.Milliseconds;
              
                // Angle change is the mouse offset from the stored coordinate times frame seconds,
                // so a larger offset turns faster.
                m_fRotX += (ms.X - m_fLastX)* (float)gameTime.ElapsedGameTime.TotalSeconds;
              
                m_fRotY -= (ms.Y - m_fLastY)*(float)gameTime.ElapsedGameTime.TotalSeconds;     

                // Keeping pitch 0.001 rad short of ±π/2 stops the heading from becoming parallel
                // to world up, where the cross products below would collapse to zero.
                if (m_fRotY > Math.PI / 2.0f -0.001f)
                  m_fRotY = (float)(Math.PI / 2.0f - 0.001f);
              
                if (m_fRotY < -(Math.PI / 2.0f - 0.001f))
                    m_fRotY = -(float)(Math.PI / 2.0f - 0.001f);

                // Spherical to Cartesian: yaw 0 and pitch 0 give (0,0,-1), the forward vector, and
                // yaw π/2 turns it to (1,0,0).
                m_vDir.X = (float)(Math.Cos(m_fRotY) * Math.Sin(m_fRotX));
                m_vDir.Y = (float)(Math.Sin(m_fRotY));
                m_vDir.Z = -(float)(Math.Cos(m_fRotY) * Math.Cos(m_fRotX));

                // The double cross product yields an up vector perpendicular to the heading and
                // tilted toward world up.
                m_game.ViewMatrix = Matrix.CreateLookAt(m_vPos,
                                                    (m_vPos) +m_vDir,
                                                    Vector3.Cross(
                                                    Vector3.Cross(m_vDir,
                                                    Vector3.Up), m_vDir));
          

            base.Update(gameTime);
        }

        
    }

}
