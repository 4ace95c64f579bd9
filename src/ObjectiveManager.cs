/*
 * Runs a sequence of objectives in the order they were added. Each Update first tries to activate
 * the next objective once the player comes within range of its start point. It then checks the
 * active one's completion against valve states and advances the on-screen message animation.
 * Activation adds a compass target for the destination and queues the mission text. Completion
 * removes that target, marks the objective done and queues the completion text. Only objectives at
 * indices 0 and 1 have completion checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Inject
{
    public class ObjectiveManager
    {
        VeinManager m_veinMan;
        SpriteBatch m_spriteBatch;
        SpriteFont m_font;
        List<Objective> m_aObjectives;
        /// <summary>
        /// Index of the last activated objective; -1 means none has been activated yet.
        /// </summary>
        int m_iActiveIndex;
        Vector2 m_vMessagePos;
       
        Entity m_player;
        SpriteInterpolator m_interpolator;

        CompassManager m_compMan;

        public ObjectiveManager(Core core, SpriteBatch spriteBatch, SpriteFont font, Entity player,CompassManager compMan)
        {
            m_veinMan = core.Game.VeinManager;
            m_spriteBatch = spriteBatch;
            m_font = font;
            m_player = player;
            m_aObjectives = new List<Objective>();
            // Messages are centered horizontally, 70 pixels above the bottom of the screen.
            m_vMessagePos = new Vector2(Core.RESX / 2.0f, Core.RESY - 70);
            m_interpolator = new SpriteInterpolator(4, font);
            m_compMan = compMan;
            m_iActiveIndex = -1;
        }

        public void AddObjective(Vector3 vDestination, Vector3 vStart,
            string sMissionText, string sCompleteText,
            float fActivationDistance)
        {
            // The distance argument is stored unchanged and later compared with a squared
            // distance, so callers pass the squared radius, e.g. 25 for a radius of 5.
            m_aObjectives.Add(new Objective()
            {
                Destination = vDestination,
                Start = vStart,
                MissionText = sMissionText,
                CompleteText = sCompleteText,
                ActivationDistanceSqr = fActivationDistance,
                CompassID = -1,
                Activated = false,
                Completed = false
            });
        }

        /// <summary>
        /// Resolves both points to vein centers by looking up vein parts by id and sampling each at
        /// its parameter u.
        /// </summary>
        public void AddObjective(int idDest, float uDest, int idStart, float uStart,
            string sMissionText, string sCompleteText,
            float fActivationDistance)
        {
            Vector3 vDestination = m_veinMan.GetVeinPart(idDest).getCenter(uDest);
            Vector3 vStart = m_veinMan.GetVeinPart(idStart).getCenter(uStart);

            m_aObjectives.Add(new Objective()
            {
                Destination = vDestination,
                Start = vStart,
                MissionText = sMissionText,
                CompleteText = sCompleteText,
                ActivationDistanceSqr = fActivationDistance,
                CompassID = -1,
                Activated = false,
                Completed = false
            });
        }

        /// <summary>
        /// Same as the id overload, but with the vein parts supplied directly.
        /// </summary>
        public void AddObjective(VeinPart pDest, float uDest,VeinPart pStart, float uStart,
            string sMissionText, string sCompleteText,
            float fActivationDistance)
        {
            Vector3 vDestination = pDest.getCenter(uDest);
            Vector3 vStart = pStart.getCenter(uStart);

            m_aObjectives.Add(new Objective()
            {
                Destination = vDestination,
                Start = vStart,
                MissionText = sMissionText,
                CompleteText = sCompleteText,
                ActivationDistanceSqr = fActivationDistance,
                CompassID = -1,
                Activated = false,
                Completed = false
            });
        }

        public void Draw(GameTime gameTime)
        {
            
            m_interpolator.Draw(m_spriteBatch);
        }

        public void Update(GameTime gameTime)
        {          
            //find objective based on range to this station
            //if there is one active and not compeleted skip
            FindObjective(m_iActiveIndex);
            
            //test objectives based on the action we need to perform
            TestObjective(m_iActiveIndex);

            m_interpolator.Update(gameTime);

        }

        private void AddCompleteMsg(int id)
        {
            // Queues a background texture and then the completion text, both at the fixed message
            // position.
            m_interpolator.AddSprite(m_vMessagePos,m_vMessagePos,
                m_vMessagePos, m_vMessagePos,
                Vector4.One, Vector4.One,
                1.0f, 1.0f, 1.1f, 1.1f, 5.0f,
                1.0f, Tex.textbg);

            m_interpolator.AddSprite(m_vMessagePos, m_vMessagePos,
                m_vMessagePos, m_vMessagePos,
                Vector4.One, Vector4.One,
                0.15f, 0.15f, 0.3f, 0.1f, 5.0f,
                1.0f, m_aObjectives[id].CompleteText);
        }
        private void AddMissionMsg(int id)
        {
            // Same sprite pair as the completion message, but showing the mission text.
            m_interpolator.AddSprite(m_vMessagePos, m_vMessagePos,
                m_vMessagePos, m_vMessagePos,
                Vector4.One, Vector4.One,
                1.0f, 1.0f, 1.1f, 1.1f, 5.0f,
                1.0f, Tex.textbg);

            m_interpolator.AddSprite(m_vMessagePos, m_vMessagePos,
                m_vMessagePos, m_vMessagePos,
                Vector4.One, Vector4.One,
                0.15f, 0.15f, 0.3f, 0.1f, 5.0f, 1.0f,
                m_aObjectives[id].MissionText);


        }

        private void CompleteObjective(int id)
        {
            AddCompleteMsg(id);
            // Uses the compass ID stored when the objective was activated.
            m_compMan.RemoveTarget(m_aObjectives[id].CompassID);
            m_aObjectives[id].Completed = true;
        }

        private void FindObjective(int id)
        {
            // While the active objective is incomplete, no later objective can activate.
            if (id >= 0 && !m_aObjectives[id].Completed)
               return;

            // Only the objective directly after the active one is checked, so objectives must be
            // reached in order.
            id++;
          
            if (id == m_aObjectives.Count)
               return;
          
            
            // E.g. start (0,0,0) and player at (3,4,0) give a squared distance of 25, which
            // activates only if the stored value exceeds 25.
            if ( (Vector3.DistanceSquared(m_aObjectives[id].Start, m_player.Pos)
                < m_aObjectives[id].ActivationDistanceSqr) &&
                !m_aObjectives[id].Activated)
            {
                //we have a winner
                m_aObjectives[id].Activated = true;
                m_aObjectives[id].CompassID = m_compMan.AddTarget(m_aObjectives[id].Destination);
                AddMissionMsg(id);
                // Since id is the old index plus one, this leaves m_iActiveIndex equal to id.
                m_iActiveIndex++;
            }
        }

        private void TestObjective(int id)
        {
            if (id == -1 || m_aObjectives[id].Completed)
                return;
            
            // Completion rules are keyed by position in the list; objective 1 needs both valves 1
            // and 2 closed. Any later objective has no check here and so stays active.
            switch (id)
            {
                case 0:
                    if (m_veinMan.IsValveClosed(0))
                        CompleteObjective(0);
                    break;
                case 1:
                    if (m_veinMan.IsValveClosed(1) && m_veinMan.IsValveClosed(2))
                        CompleteObjective(1);
                    break;
            }
        }
    }
}
