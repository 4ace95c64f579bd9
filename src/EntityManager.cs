/*
 * Holds every live entity in a fixed array of slots, where null marks a free slot, and also files
 * spawned entities into render groups that each pair an effect, a texture, a normal technique and
 * a shadow technique. Initialize fills the groups, and Spawn depends on them because it picks a
 * group by the numeric value of the entity type. Each Update first updates entities and frees the
 * slots of those whose State is Off, then runs collision tests on the rest. Draw walks the groups
 * for either the normal or the shadow pass, and the query methods scan the slot array or a vein
 * part's entity list by squared distance.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Inject.Entities;

// the EntityManager keeps track of and manages all important
// entities of the game. 
// Updating and drawing all entities is done here
// plus a bunch of various functions to do various other
// things with the entities (collision detection, target searching, etc)
namespace Inject
{
    public class EntityManager : DrawableGameComponent
    {
        private Core        m_core;
        private VeinManager m_veinMan;
        /// <summary>
        /// Slot array sized by iMaxEntities; a null entry is free, and the index of a filled slot
        /// is what Spawn, AddEntity and AddPlayer return.
        /// </summary>
        private Entity[]    m_aEntities;
        /// <summary>
        /// Render groups; only the first m_iActiveGroups entries are filled, by AddGroup, and Draw
        /// loops over no more than those.
        /// </summary>
        private EntityGroup[] m_aEntityGroups;
        /// <summary>
        /// Set only by AddPlayer, and used by Draw, HitDetection and the vein-part queries to
        /// single out the player.
        /// </summary>
        private Player      m_player;
        /// <summary>
        /// Cleared to null at the start of each group in Draw and exposed through LastHigh, so
        /// whatever entities store in it while drawing one group does not carry into the next.
        /// </summary>
        private bool?       m_bLastHigh;
        /// <summary>
        /// Records which pass the latest Draw call is for, so entities can read it through
        /// ShadowMapping while they draw.
        /// </summary>
        private bool        m_bShadowMapping;
        private VertexDeclaration m_vertexDeclaration;

        private int         m_iActiveGroups;

        public EntityManager(Core core, int iMaxEntities, int iMaxGroups)
            : base(core)
        {
            m_core = core;
            m_veinMan = core.Game.m_veinMan;
            m_aEntities = new Entity[iMaxEntities];
            m_aEntityGroups = new EntityGroup[iMaxGroups];
            m_iActiveGroups = 0;
            m_bShadowMapping = false;
            // Built once here and bound at the start of every Draw call, so the group loops draw
            // with position, normal and texture vertices.
            m_vertexDeclaration = new VertexDeclaration(core.GraphicsDevice, VertexPositionNormalTexture.VertexElements);
        }

        public override void Initialize()
        {
            // The order of these calls fixes each group's index, and Spawn looks a group up by
            // (int)EntityType, so group i serves the entity type whose value is i. Reordering
            // these calls or the enum changes which technique and texture each type gets, and
            // iMaxGroups must be at least 10 for all of them to fit.
            AddGroup(Eff.perPixelSpotFX, Tex.immune, "ShadowPerPixelSpecFlinging", "ShadowMappingFlinging");
            AddGroup(Eff.perPixelSpotFX, Tex.testTexture, "ShadowPerPixelSpec", "ShadowMapping");
            AddGroup(Eff.perPixelSpotFX, Tex.superSlime, "ShadowPerPixelSpec", "ShadowMapping");
            AddGroup(Eff.perPixelSpotFX, Tex.blueSlime, "ShadowPerPixelSpecFlinging", "ShadowMappingFlinging");
            AddGroup(Eff.perPixelSpotFX, Tex.blueSlime, "ShadowPerPixelSpecFlinging", "ShadowMappingFlinging");
            AddGroup(Eff.perPixelSpotFX, Tex.greenSlime, "ShadowPerPixelSpecTentacle", "ShadowMappingTentacle");
            AddGroup(Eff.perPixelSpotFX, Tex.blueSlime, "ShadowPerPixelSpecFlinging", "ShadowMappingFlinging");
            AddGroup(Eff.perPixelSpotFX, Tex.redCaustics, "ShadowPerPixelSpecFlinging","ShadowMappingFlinging");
            AddGroup(Eff.perPixelSpotFX, Tex.redCaustics, "ShadowPerPixelSpec", "ShadowMapping");
            AddGroup(Eff.perPixelSpotFX,Tex.redCaustics,"ShadowPerPixelSpecTentacle","ShadowMappingTentacle");

            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            // First pass: live entities update, and an entity whose State is Off loses its slot
            // here, which makes the slot free for the next Spawn or AddEntity.
            for (int i = 0; i < m_aEntities.Length; i++)
            {
                if (m_aEntities[i] != null) 
                {
                    if (m_aEntities[i].State != EntityState.Off)
                    {
                        m_aEntities[i].Update(gameTime);
                    }
                    else
                    {
                        m_aEntities[i] = null;
                    }
                }
            }
            // The second pass runs only after every update, so each collision test sees all
            // positions for this frame rather than a mix of old and new.
            for (int i = 0; i < m_aEntities.Length; i++)
            {
                if (m_aEntities[i] != null)
                {
                    m_aEntities[i].TestCollision();
                }
            }
            base.Update(gameTime);
        }

        public void Draw(GameTime gameTime,bool bShadow)
        {
            // Stored before any entity draws, so entity Draw methods called below can ask
            // ShadowMapping which pass they are in.
            m_bShadowMapping = bShadow;
            GraphicsDevice.VertexDeclaration = m_vertexDeclaration;
            Effect myEff;
            


            if (!bShadow)
            {
                // Set once for the whole normal pass, while xTexture below changes per group.
                Eff.perPixelSpotFX.Parameters["xTexture2"].SetValue(Tex.redCaustics);
                for (int i = 0; i < m_iActiveGroups; i++)
                {
                    m_bLastHigh = null;
                    myEff = m_aEntityGroups[i].Effect;
                    myEff.CurrentTechnique = m_aEntityGroups[i].EffectTechnique;
                    myEff.Parameters["xTexture"].SetValue(m_aEntityGroups[i].Texture);
                    for (int j = 0; j < m_aEntityGroups[i].Entities.Count; j++)
                    {
                        m_aEntityGroups[i].Entities[j].Draw(gameTime);
                    }
                }
                // The dot product is positive when the vector to the player's target points the
                // same way as the camera; the two branches differ only in whether the laser
                // pointer or the player is drawn first. The pointer is drawn only while there is a
                // target and FiringAll is false.
                if (Vector3.Dot(Player.Cam.Direction, Player.VecToTarget) > 0f)
                {
                    if (Player.Target != null && !Player.FiringAll)
                    {
                        m_player.LaserPointerSource.Draw(false);
                    }
                    m_player.Draw(gameTime);
                }
                else
                {
                    m_player.Draw(gameTime);
                    if (Player.Target != null && !Player.FiringAll)
                    {
                        m_player.LaserPointerSource.Draw(false);
                    }
                }
                

                
                // The weapon is drawn after the player and only in the normal pass.
                m_player.Weapon.Draw(gameTime);
            }
            else
            {
                // The shadow pass only switches each group to its shadow technique and sets no
                // textures; the player, laser pointer and weapon are not drawn here.
                for (int i = 0; i < m_iActiveGroups; i++)
                {
                    m_bLastHigh = null;
                    myEff = m_aEntityGroups[i].Effect;
                    myEff.CurrentTechnique = m_aEntityGroups[i].ShadowEffectTechnique;
                    for (int j = 0; j < m_aEntityGroups[i].Entities.Count; j++)
                    {
                        m_aEntityGroups[i].Entities[j].Draw(gameTime);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the next unused group entry and advances the count, looking both techniques up by
        /// name on the given effect. There is no bound check, so a call after iMaxGroups groups
        /// throws IndexOutOfRangeException.
        /// </summary>
        public void AddGroup(Effect eff, Texture tex, string technique, string shadowTechnique)
        {
            m_aEntityGroups[m_iActiveGroups].Effect = eff;
            m_aEntityGroups[m_iActiveGroups].EffectTechnique = eff.Techniques[technique];
            m_aEntityGroups[m_iActiveGroups].Texture = tex;
            m_aEntityGroups[m_iActiveGroups].ShadowEffectTechnique = eff.Techniques[shadowTechnique];
            m_aEntityGroups[m_iActiveGroups].Entities = new List<Entity>();
            m_iActiveGroups++;
        }

        public int Spawn(EntityType eType, VeinPart p, float u, float a, bool bHappy)
        {
            // The vein part's ID serves as the spline index.
            return Spawn(eType, p.getID(), u, a, bHappy);
        }

        public int Spawn(EntityType eType, int iSpline, float u, float a, bool bHappy)
        {
            // Takes the first free slot, so spawns reuse the lowest slots freed in Update; -1 is
            // returned when every slot is full.
            for (int i = 0; i < m_aEntities.Length; i++)
            {
                if (m_aEntities[i] == null)
                {
                    switch (eType)
                    {
                        case EntityType.ImmuneCell:
                            m_aEntities[i] = new ImmuneCell(m_core, iSpline, u, a);
                            break;
                        case EntityType.Bacterium:
                            m_aEntities[i] = new Bacterium(m_core, iSpline, u, a);
                            break;
                        case EntityType.RedBloodCell:
                            // The extra argument is NextDouble() + 0.3, so it falls in [0.3, 1.3).
                            m_aEntities[i] = new RedBloodCell(m_core, iSpline, u, a, (float)MathHelper.Rnd.NextDouble() + 0.3f);
                            break;
                        case EntityType.Reproducer:
                            m_aEntities[i] = new Reproducer(m_core, iSpline, u, a);
                            break;
                        case EntityType.Tentacle:
                            m_aEntities[i] = new Tentacle(m_core, iSpline, u, a);
                            break;
                        case EntityType.SmallReproducer:
                            m_aEntities[i] = new SmallReproducer(m_core, iSpline, u, a);
                            break;
                        case EntityType.MirrorImage:
                            m_aEntities[i] = new MirrorImage(m_core, iSpline, u, a);
                            break;
                        case EntityType.GiantImmuneCell:
                           m_aEntities[i] = new GiantImmuneCell(m_core, iSpline, u, a);
                           break;
                        case EntityType.TCell:
                            // TCell takes NextDouble() + 0.4, in [0.4, 1.4), and uses it as the
                            // fraction of vein height it flies at.
                            m_aEntities[i] = new TCell(m_core,iSpline,u,a,(float)MathHelper.Rnd.NextDouble() + 0.4f);
                            break;
                        case EntityType.ColumnThingy:
                            m_aEntities[i] = new ColumnThingy(m_core, iSpline, u, a);
                            break;
                    }
                    // The entity joins the group whose index equals its numeric type and takes
                    // that group's effect, so Draw can set technique and texture once per group.
                    m_aEntityGroups[(int)eType].Entities.Add(m_aEntities[i]);
                    m_aEntities[i].Effect = m_aEntityGroups[(int)eType].Effect;
                    // A happy spawn overrides whatever state the constructor set and zeroes
                    // Offset.
                    if (bHappy)
                    {
                        m_aEntities[i].State = EntityState.Happy;
                        m_aEntities[i].Offset = 0f;
                    }
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Puts an existing entity in the first free slot without adding it to any group, so Update
        /// and the collision pass reach it but Draw's group loops do not; -1 when full.
        /// </summary>
        public int AddEntity(Entity e)
        {
            for (int i = 0; i < m_aEntities.Length; i++)
            {
                if (m_aEntities[i] == null)
                {
                    m_aEntities[i] = e;
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Works like AddEntity but also records the player; when no slot is free, m_player keeps
        /// its previous value.
        /// </summary>
        public int AddPlayer(Player p)
        {
            for (int i = 0; i < m_aEntities.Length; i++)
            {
                if (m_aEntities[i] == null)
                {
                    this.m_player = p;
                    m_aEntities[i] = p;
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Pushes other entities out of e's way instead of reporting a hit: it returns null on
        /// every path, and only the other entities are moved, never e.
        /// </summary>
        public Entity HitDetection(Entity e)
        {
            if (!e.CollisionDetection)
            {
                return null;
            }
            float h = e.getVeinPart().getHeight(e.getU());
            float height = h;

            float angle = e.getAngle();
            float u = e.getU();
            float addA = 0f;
            float addU = 0f;
            for (int i = 0; i < m_aEntities.Length; i++)
            {
                // Candidates must be other, movable entities with collision on, on e's spline and
                // lower than half of e's size. When either side is the player, the other side must
                // have CollisionDetectionPlayer set.
                if (m_aEntities[i] != null && m_aEntities[i] != e && !m_aEntities[i].IsUnmovable)
                {
                    if (e != m_player || m_aEntities[i].CollisionDetectionPlayer)
                    {
                        if (m_aEntities[i] != m_player || e.CollisionDetectionPlayer)
                        {
                            if (m_aEntities[i].CollisionDetection && m_aEntities[i].getSpline() == e.getSpline())
                            {

                                if (m_aEntities[i].getH() < e.getSize() / 2f)
                                {
                                    // The angle gap is scaled by the vein height at e, which turns
                                    // it into a distance around the wall, and the u gap is scaled
                                    // by 15, so dist is a squared distance on a shared scale with
                                    // 1 as the contact radius.
                                    float collA = (e.getAngle() - m_aEntities[i].getAngle()) * height;
                                    float collU = (e.getU() - m_aEntities[i].getU()) * 15f;
                                    float dist = collA * collA + collU * collU;
                                    // Two entities at exactly the same spot have no direction
                                    // to be pushed along (len 0), so they are left as they are.
                                    if (dist < 1f && dist > 0f)
                                    {
                                        float len = (float)Math.Sqrt(dist);
                                        collA /= len;
                                        collU /= len;

                                        // Example: height 2, angle gap 0.1 and u gap 0.02 give
                                        // collA 0.2, collU 0.3, dist 0.13 and len about 0.361.
                                        // After normalising, addA is about 0.555 * 0.639 / 2 =
                                        // 0.177 and addU about 0.832 * 0.639 / 20 = 0.027, and the
                                        // other entity is moved by minus these values, away from
                                        // e.
                                        addA = collA * (1f - len) / height;
                                        addU = collU * (1f - len) / 20f;

                                        m_aEntities[i].addA(-addA);
                                        m_aEntities[i].addU(-addU);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Picks the best-scoring targetable entity inside a box ahead of the reference, excluding
        /// the current target, the reference, and dying or eaten entities. The box faces toward the
        /// target, or along the camera direction when there is no target.
        /// </summary>
        public Entity getNextEntity(Entity reference,Entity target, float fLeftPlane, float fRightPlane, float fFarPlane, float fTopBottomPlane, float fFarWorth, float fSideWorth)
        {
            Vector3 fwd;
            if (target != null)
            {
                fwd = target.getHighPos() - reference.getHighPos();
                fwd.Normalize();
            }
            else
            {
                fwd  = reference.getCam().Direction;
            }
            // side and mUp form an orthonormal frame with fwd, and each candidate is measured
            // along these axes relative to the reference's high position.
            Vector3 side = Vector3.Cross(fwd,reference.getCam().Up);
            side.Normalize();
            Vector3 mFwd = fwd;
            Vector3 mSide = side;
            Vector3 mUp = Vector3.Cross(mFwd,mSide);

            float insideFwd = Vector3.Dot(mFwd,reference.getHighPos());
            float insideSide = Vector3.Dot(mSide,reference.getHighPos());
            float insideUp = Vector3.Dot(mUp,reference.getHighPos());
            Vector2 fSide = Vector2.Zero;
            float fFar;

            float fL = 0;
            int iNearest = -1;

            for(int i = 0; i< m_aEntities.Length; i++)
            {
                if(m_aEntities[i] != null && m_aEntities[i].Targetable && m_aEntities[i] != target && m_aEntities[i] != reference && m_aEntities[i].State != EntityState.Dying && m_aEntities[i].State != EntityState.Eaten)
                {
                    fFar = Vector3.Dot(mFwd,m_aEntities[i].getHighPos()) - insideFwd;
                    fSide.X = Vector3.Dot(mSide,m_aEntities[i].getHighPos()) - insideSide;
                    fSide.Y = Vector3.Dot(mUp,m_aEntities[i].getHighPos()) - insideUp;
                    // Lower scores win. With fFarWorth 1 and fSideWorth 2, a candidate 10 ahead
                    // and 3 off-axis scores 10 + 6 = 16, or 3.2 if its role is ImmuneSystem, since
                    // those scores are cut to a fifth.
                    float l = fFar * fFarWorth + fSide.Length() * fSideWorth;
                    if(m_aEntities[i].Role == EntityRole.ImmuneSystem)
                    {
                        l *= 0.2f;
                    }
                    // Only entities inside the box are ever stored, so the result is the lowest
                    // score among in-box candidates, with the earliest slot winning a tie; null
                    // when none lies inside.
                    if(iNearest == -1 || l < fL)
                    {
                        if(fSide.X > fLeftPlane && fSide.X < fRightPlane && fSide.Y > -fTopBottomPlane && fSide.Y < fTopBottomPlane && fFar > 0 && fFar < fFarPlane)
                        {
                            iNearest = i;
                            fL = l;
                        }
                    }
                }
            }
            if(iNearest == -1)
            {
                return null;
            }
            return m_aEntities[iNearest];
        }

        /// <summary>
        /// Returns the closest entity of a different, non-neutral role within the squared range.
        /// Because the best distance starts at 99999.9, a candidate that far or farther is never
        /// picked, even when fRangeSqr is larger.
        /// </summary>
        public Entity FetchNearestEnemy(Entity entity,float fRangeSqr)
        {
            Entity nearest = null;
            Entity potential;

            EntityRole role = entity.Role;
            Vector3 pos = entity.getPos();

            float l;
            float nearst = 99999.9f;

            for (int i = 0; i < m_aEntities.Length;i++ )
            {
                potential = m_aEntities[i];
                if (potential != null && potential.Role != role && potential.Role != EntityRole.Neutral)
                {
                    l = (Vector3.DistanceSquared(potential.getPos(), pos));
                    if(l < nearst && l < fRangeSqr)
                    {
                        nearst = l;
                        nearest = potential;
                    }
                }
            }
            return nearest;
        }

        /// <summary>
        /// The same search, for the closest other entity that shares the entity's role.
        /// </summary>
        public Entity FetchNearestFriend(Entity entity, float fRangeSqr)
        {
            Entity nearest = null;
            Entity potential;

            EntityRole role = entity.Role;
            Vector3 pos = entity.getPos();

            float l;
            float nearst = 99999.9f;

            for (int i = 0; i < m_aEntities.Length; i++)
            {
                potential = m_aEntities[i];
                if (potential != null && potential.Role == role && potential != entity)
                {
                    l = (Vector3.DistanceSquared(potential.getPos(), pos));
                    if (l < nearst && l < fRangeSqr)
                    {
                        nearst = l;
                        nearest = potential;
                    }
                }
            }
            return nearest;
        }

        /// <summary>
        /// Calls Alert with this entity's Hunter on every same-role entity in the squared range;
        /// the entity itself is included whenever fRangeSqr is above zero, because its own distance
        /// is zero.
        /// </summary>
        public void AlertFriends(Entity entity, float fRangeSqr)
        {
            Entity potential;
            Entity hunter = entity.Hunter;

            EntityRole role = entity.Role;
            Vector3 pos = entity.getPos();

            float l;

            for (int i = 0; i < m_aEntities.Length; i++)
            {
                potential = m_aEntities[i];
                if (potential != null && potential.Role == role)
                {
                    l = (Vector3.DistanceSquared(potential.getPos(), pos));
                    if (l < fRangeSqr)
                    {
                        potential.Alert(hunter);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first entity in the vein part's list whose hit radius contains vPos, so list
        /// order decides between overlapping entities; unlike GetNearestEntity, it does not skip
        /// the player.
        /// </summary>
        public Entity TestForCollision(VeinPart p, ref Vector3 vPos)
        {
            for (int i = 0; i < p.Entities.Count; i++)
            {
                // A squared distance is compared with the squared hit radius, SizeSqr, as in the
                // other hit tests.
                if (Vector3.DistanceSquared(p.Entities[i].Pos,vPos) < p.Entities[i].SizeSqr)
                {
                    return p.Entities[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the closest non-player entity in the vein part. Because the best value starts at
        /// 9999.9, entities at that squared distance or more are never returned, and null comes
        /// back when none is closer.
        /// </summary>
        public Entity GetNearestEntity(VeinPart p, ref Vector3 vPos)
        {
            float fDistSqr = 9999.9f;
            float fI;
            Entity nearest = null;
            for (int i = 0; i < p.Entities.Count; i++)
            {
                if (p.Entities[i] != m_player)
                {
                    fI = Vector3.DistanceSquared(p.Entities[i].Pos, vPos);
                    if (fI < fDistSqr)
                    {
                        fDistSqr = fI;
                        nearest = p.Entities[i];
                    }
                }
            }
            return nearest;
        }

        public void DamageGroup(VeinPart p, Vector3 vDamagePos, float fRange, float fDamage)
        {
            float fDist;
            for (int i = 0; i < p.Entities.Count; i++)
            {
                if (p.Entities[i] != m_player)
                {
                    // fRange is compared with the squared distance minus SizeSqr, so it is in
                    // squared units: a centre 3 away with SizeSqr 0.16 gives 9 - 0.16 = 8.84 and
                    // takes damage only when fRange exceeds 8.84.
                    fDist = Vector3.DistanceSquared(p.Entities[i].HighPos, vDamagePos) - p.Entities[i].SizeSqr;
                    if (fDist < fRange)
                    {
                        p.Entities[i].Damage(fDamage);
                    }
                }
            }
        }

        /// <summary>
        /// This and Entities both return the live slot array itself, so callers see free slots as
        /// nulls, and any change they make reaches the manager.
        /// </summary>
        public Entity[] GetEntities()
        {
            return m_aEntities;
        }

        public Entity[] Entities
        {
            get
            {
            return m_aEntities;
            }
        }

        public Player Player
        {
            get
            {
            return m_player;
            }
        }

        public EntityGroup[] Groups
        {
            get
            {
                return m_aEntityGroups;
            }
        }

        public bool? LastHigh
        {
            get
            {
                return m_bLastHigh;
            }
            set
            {
                m_bLastHigh = value;
            }
        }

        public bool ShadowMapping
        {
            get
            {
                return m_bShadowMapping;
            }
        }
    }
}
