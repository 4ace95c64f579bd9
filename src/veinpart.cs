/*
 * Models one section of a branching tube as two cubic Hermite curves over u from 0 to 1: one gives
 * the centre line and one gives the wall radius, and a point on the wall is addressed by u and an
 * angle a around the centre. Sections form a tree through a father, children and twins (siblings
 * leaving the same fork). The tree is built first; then ComputeGradients runs on each father so
 * its children inherit its end tangent and radius slope, and then ComputePolynomials runs on every
 * section. ComputePolynomials samples 11 centre points and turns the 10 gaps into cone or cylinder
 * pieces, which the ray methods intersect; TestHitDistanceRecursive walks a ray through children,
 * twins or fathers and also stops at entities and closed valves. Spawn holes and valves are kept
 * per section and changed in place, and several methods leave their results in shared fields that
 * callers read afterwards through properties.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using sknmdl;

namespace Inject
{
    /// <summary>
    /// Diese Klasse stellt einen Teil der gesamten Vene dar (Bahn)
    /// Sie beinhaltet die 2 Endpunkte und die 2 Gradienten (nur 1 Gradienten falls es hier keinen Endpunkt gibt)
    /// Durch diese Infos lässt sich ein kubisches Polynom für die Mitte der Verbundenen Linien
    /// sowie ein anderes für die Entfernung der Bahn Grenzen von der Mitte errechnen
    /// </summary>
    public class VeinPart
    {
        #region MemberVariables
        /// <summary>
        /// Tolerance, in world units along the piece tangents, by which a ray hit may lie outside
        /// the start or end plane of a piece and still be accepted.
        /// </summary>
        const float NUMERICOFFSET = 0.2f;
        /// <summary>
        /// Number of centre-line samples: 11 samples at u = 0, 0.1, ..., 1 give 10 pieces, numbered
        /// 0 to 9.
        /// </summary>
        const int NUMREPQUAL = 11;
        /// <summary>
        /// Amount taken off the radius for the small variant of each piece, so a ray test with
        /// bSmall stops this far inside the wall.
        /// </summary>
        const float CAMOFFSET = 0.5f;
        private Core m_core;
        private EntityManager m_entityMan;

        /// <summary>
        /// Sections are looked up by this ID: valves, spawns and the ray walk refer to sections by
        /// it rather than by reference.
        /// </summary>
        private int m_iID;

        private Vector3 m_vP1;      //Startpunkt
        private Vector3 m_vP2;      //Endpunkt
        private Vector3 m_vGrad1;   //Startgradient
        private Vector3 m_vGrad2;   //Endgradient
        private float m_fRadius1;   //Radius am Startpunkt
        private float m_fRadius2;   //Radius am Endpunkt
        private float m_fdRadius1;  //Gradient des Radius am Startpunkt
        private float m_fdRadius2;  //Gradient des Radius am Endpunkt

        private float m_fLength;        //Gesamte Länge der gekrümmten Linie
        /// <summary>
        /// Square of m_fNumLength, kept so GetUAByCone can divide a squared distance by it before
        /// taking a single square root.
        /// </summary>
        private float m_fLengthSqr;

        private CubicPolynomial3D m_splineCenter;       //Mittelweg der Bahn als kubisches Polynom
        private CubicPolynomial1D m_splineBorder;       //Grenze der Bahn als kubisches PLolynom

        /// <summary>
        /// Sibling sections that leave the same fork. The father's ComputeGradients fills this
        /// list, and the ray walk uses the first twin when a ray crosses into a neighbouring
        /// branch.
        /// </summary>
        private List<VeinPart> m_aTwins;
        /// <summary>
        /// Sections that start at this section's end point; each child adds itself from its
        /// constructor.
        /// </summary>
        private List<VeinPart> m_aChildren;
        private VeinPart m_father;

        /// <summary>
        /// -1 for a first section with no father; the backward ray walk stops there instead of
        /// stepping up.
        /// </summary>
        private int m_iFatherID;

        /// <summary>
        /// Centre-line samples at u = i / (NUMREPQUAL - 1), rebuilt by each ComputePolynomials
        /// call.
        /// </summary>
        private Vector3[] m_avNumRep;
        /// <summary>
        /// Piece i spans samples i and i+1. It is a cone when the radius changes visibly along it
        /// and a cylinder otherwise.
        /// </summary>
        private Cone[] m_aCones;
        /// <summary>
        /// Sum of the straight distances between neighbouring samples. It approximates the curve
        /// length, and the u estimates divide by it.
        /// </summary>
        private float m_fNumLength;

        /// <summary>
        /// Scratch state for GetNumericalSplineCenter: the query point and the u found by its
        /// recursion. Because they live on the object, two calls must not overlap.
        /// </summary>
        private Vector3 m_vTmpPos;
        private float m_fTmpU;

        /// <summary>
        /// The ray walk stops when it steps into a section whose flag is false.
        /// </summary>
        private bool m_bVisible;

        /// <summary>
        /// Index of the piece that gave the latest accepted ray hit; -1 until any hit is accepted.
        /// </summary>
        private int m_iLastHitCone;
        /// <summary>
        /// Section where the last TestHitDistanceRecursive walk ended.
        /// </summary>
        private VeinPart m_lastHitVein;

        /// <summary>
        /// Passed by ref to DetectNearestEntityHit during the ray walk, so it holds the result of
        /// the latest entity check made.
        /// </summary>
        private Entity m_firstHitEntity;

        /// <summary>
        /// Entities in this section that DetectNearestEntityHit tests against; the class only reads
        /// this list and exposes it through Entities.
        /// </summary>
        private List<Entity> m_aEntities;
        private List<SpawnHole> m_aSpawnHoles;

        /// <summary>
        /// Valves of this section, addressed elsewhere by their index in this list, as
        /// PartnerValveID is in SlimeValve.
        /// </summary>
        private List<Valve> m_aValves;

        /// <summary>
        /// ID of a child that ChooseChild must avoid, or -1 for none; SlimeValve sets it on the
        /// father of a closed valve's source section.
        /// </summary>
        private int m_iBlockedExit;
        #endregion

        #region Construcotrs and D´Tors
        /// <summary>
        /// Konstruktor der Klasse mit 4 Punkten, der für die erste Bahn einer Vene verwendet wird
        /// </summary>
        /// <param name="core">Core des Spiels</param>
        /// <param name="iID">ID der Bahn</param>
        /// <param name="p1">Startpunkt</param>
        /// <param name="fRadius1">Radius am Startpunkt</param>
        /// <param name="p2">Endpunkt</param>
        /// <param name="fRadius2">Radius am Endpunkt</param>
        public VeinPart(Core core, int iID, Vector3 p1, float fRadius1, Vector3 p2, float fRadius2) : this(iID, core)
        {
            m_vP1 = p1;
            m_vP2 = p2;
            m_fRadius1 = fRadius1;
            m_fRadius2 = fRadius2;

            // Both radius slopes equal the radius difference and both tangents equal the chord, so
            // the Hermite curves in ComputePolynomials reduce to straight lines. For P1 (0,0,0),
            // P2 (10,0,0) and radii 2 and 3, the centre at u is (10u,0,0) and the radius is 2 + u.
            m_fdRadius1 = m_fRadius2 - m_fRadius1;
            m_fdRadius2 = m_fRadius2 - m_fRadius1;

            // If children are attached later, ComputeGradients replaces the end tangent with the
            // mean child direction.
            m_vGrad1 = m_vP2 - m_vP1;
            m_vGrad2 = m_vP2 - m_vP1;

            m_fLength = 0;
            // -1 marks the root for getFatherID and for the backward ray walk.
            m_iFatherID = -1;
        }

        /// <summary>
        /// Konstruktor der Klasse mit 2 Punkten, der für alle weiteren Bahnen mit dem Teilungspunkten verwendet wird
        /// </summary>
        /// <param name="core">Core des Spiels</param>
        /// <param name="iID">ID der Bahn</param>
        /// <param name="father">Vorgänger (dessen Endpunkt der neue Startpunkt ist)</param>
        /// <param name="p2">Neuer Endpunkt</param>
        /// <param name="fRadius2">Radius am neuen Endpunkt</param>
        public VeinPart(Core core, int iID, VeinPart father, Vector3 p2, float fRadius2)
            : this(iID, core)
        {
            // The father's child list is updated first, so the father's later ComputeGradients
            // sees this section.
            father.attachSon(this);

            m_father = father;
            m_iFatherID = father.getID();
            // The start point and the start radius copy the father's end, so the tube is
            // continuous at the joint.
            m_vP1 = father.getP2();
            m_vP2 = p2;

            m_fRadius1 = father.getR2();
            m_fRadius2 = fRadius2;
            // The start tangent and the start radius slope stay at their defaults here. The
            // father's ComputeGradients supplies them through setGrad1 and setGradR1, so it must
            // run before ComputePolynomials on this section.
            m_fdRadius2 = m_fRadius2 - m_fRadius1;

            // The end tangent defaults to the chord; ComputeGradients on this section replaces it
            // once the section has children.
            m_vGrad2 = m_vP2 - m_vP1;
        }

        /// <summary>
        /// Interner Konstruktor der allgemeine Eigenschaften/ Variablen inisalisiert
        /// </summary>
        private VeinPart(int iID, Core core)
        {
            // Shared setup that runs before the body of either public constructor; the entity
            // manager is fetched from the core once here.
            m_iID = iID;
            m_core = core;
            m_entityMan = core.Game.EntityManager;

            m_aTwins = new List<VeinPart>();
            m_aChildren = new List<VeinPart>();

            m_aEntities = new List<Entity>();
            m_aSpawnHoles = new List<SpawnHole>();

            m_aValves = new List<Valve>();

            m_fLength = 0;
            // -1 means no piece has been hit yet; LastHitConeCone and LastHitConeStart test for
            // it.
            m_iLastHitCone = -1;
            m_lastHitVein = null;

            // No child is blocked at the start.
            m_iBlockedExit = -1;
        }
        #endregion

        #region public Methodes
        /// <summary>
        /// Diese Methode berechnet die Gradienten (falls es mehrere Kinder gibt, wird der Gradient als
        /// Mittelwert der Kind-Gradienten berechnet)
        /// </summary>
        public void ComputeGradients()
        {
            // A section without children keeps its own end tangent and radius slope.
            if (m_aChildren.Count > 0)
            {
                //Berechnen des gemittelte Gradienten der Kinder
                m_vGrad2 = Vector3.Zero;
                foreach (VeinPart v in m_aChildren)
                {
                    // Mean direction from this end point to each child's end point. Example: with
                    // the end at (0,0,0) and children ending at (1,1,0) and (1,-1,0), the sum is
                    // (2,0,0) and the mean is (1,0,0).
                    m_vGrad2 += v.getP2() - m_vP2;
                }
                m_vGrad2 /= m_aChildren.Count;

                //Setzen des Startgradienten (=jeweils der Gradient eines anderen Kindes) bei allen Kindern
                foreach (VeinPart v in m_aChildren)
                {
                    // Every child gets every other child as a twin, so three children each get two
                    // twins. attachTwin does not check for duplicates, so each further call on the
                    // same section adds the twins again.
                    foreach (VeinPart v2 in m_aChildren)
                    {
                        if (v != v2)
                        {
                            v.attachTwin(v2);
                        }
                    }
                    // Each child starts along the tangent this section ends with, so the centre
                    // line has no kink at the fork.
                    v.setGrad1(m_vGrad2);
                }

                m_fdRadius2 = 0;
                foreach (VeinPart v in m_aChildren)
                {
                    // The radius slope at the fork is the mean of each child's end radius minus
                    // this end radius. For an end radius of 2 and children ending at 1.5 and 2.5,
                    // it is (−0.5 + 0.5) / 2 = 0.
                    m_fdRadius2 += v.getR2() - m_fRadius2;
                }
                m_fdRadius2 /= m_aChildren.Count;

                foreach (VeinPart v in m_aChildren)
                {
                    // The children start with the same radius slope, which keeps the wall smooth
                    // across the fork.
                    v.setGradR1(m_fdRadius2);
                }
            }
        }

        /// <summary>
        /// Diese Methode berechnet die Funktion für die Kurve und die Länge. Zudem splittet sie die Kurve in
        /// einzelne "Kegel" auf, zu denen die Distanz berechnet wird
        /// </summary>
        public void ComputePolynomials()
        {
            //Berechnen des Kurvenfunktion
            m_splineCenter.a = 2 * m_vP1 - 2 * m_vP2 + m_vGrad1 + m_vGrad2;
            // Hermite form: with these a, b, c and d the centre equals P1 at u 0 and P2 at u 1,
            // and its derivative equals Grad1 at u 0 and Grad2 at u 1. The sum at u 1 is (2−3+1)P1
            // + (−2+3)P2 + 0·Grad1 + 0·Grad2 = P2.
            m_splineCenter.b = -3 * m_vP1 + 3 * m_vP2 - 2 * m_vGrad1 - m_vGrad2;
            m_splineCenter.c = m_vGrad1;
            m_splineCenter.d = m_vP1;

            //Berechnen der Länge der Kurve alle 0.1 Einheiten der Kurve mit der Distanzformel zwischen den Punkten
            
            m_splineBorder.a = 2 * m_fRadius1 - 2 * m_fRadius2 + m_fdRadius1 + m_fdRadius2;
            // The same Hermite form applied to the radius gives R1 at u 0 and R2 at u 1, with
            // slopes dR1 and dR2 at the ends.
            m_splineBorder.b = -3 * m_fRadius1 + 3 * m_fRadius2 - 2 * m_fdRadius1 - m_fdRadius2;
            m_splineBorder.c = m_fdRadius1;
            m_splineBorder.d = m_fRadius1;

            //Berechnen der Mittelpunkte der einzelnen Kegel (damit kann dann die ungefähre Position des Spielers ausgewertet werden)

            m_avNumRep = new Vector3[NUMREPQUAL];
            // Math.Max keeps at least one piece for any sample count; with 11 samples there are 10
            // pieces.
            m_aCones = new Cone[Math.Max(NUMREPQUAL - 1, 1)];

            // Reset so that a repeated call does not add to the old length.
            m_fNumLength = 0;

            for (int i = 0; i < m_avNumRep.Length; i++)
            {
                // a is the u of this sample and b the u of the previous one; b is −0.1 for i 0,
                // but it is only used from i 1 on.
                float a = i / (float)(NUMREPQUAL-1);
                float b = ((float)(i - 1) / (float)(NUMREPQUAL-1));

                if (i == m_avNumRep.Length - 1)
                {
                    // The last sample is pinned to u 1, the section's end point P2.
                    a = 1;
                }

                m_avNumRep[i] = this.getCenter(a);

                if (i != 0)
                {
                    // Unit tangents at the end (vDir1) and at the start of the piece; they become
                    // the normals of its end and start planes.
                    Vector3 vDir1 = this.getGradient(a);
                    vDir1.Normalize();

                    Vector3 vDir = this.getGradient(b);
                    vDir.Normalize();

                    Vector3 p1i = GetExactSplinePosition(b, MathHelper.PiOver2);
                    Vector3 p1o = GetExactSplinePosition(a, MathHelper.PiOver2);
                    Vector3 p2i = GetExactSplinePosition(b, (float)Math.PI * 1.5f);
                    Vector3 p2o = GetExactSplinePosition(a, (float)Math.PI * 1.5f);

                    Vector3 vDiri = p1o - p1i;
                    Vector3 vDiro = p2o - p2i;

                    // Wall points at angle 0, on the vRight side of the frame, at the start and at
                    // the end of the piece. The line between them is the wall line that the cone
                    // angle is measured against.
                    p1i = GetExactSplinePosition(b, 0f);
                    p1o = GetExactSplinePosition(a, 0f);
                    p2i = GetExactSplinePosition(b, (float)Math.PI);
                    p2o = GetExactSplinePosition(a, (float)Math.PI);

                    vDiri = p1o - p1i;
                    vDiro = p2o - p2i;

                    // The axis of the piece is the unit chord between its two samples.
                    Vector3 vDiror = m_avNumRep[i] - m_avNumRep[i - 1];
                    vDiror.Normalize();
                    vDiri.Normalize();
                    vDiro.Normalize();

                    float r, r2;

                    // Radius at the end of the piece (r) and at its start (r2).
                    r = getHeight(a);
                    r2 = getHeight(b);

                    // theta is the angle between the axis and the wall line. For a straight piece
                    // of length 1 whose radius grows by 0.1, it is atan(0.1), about 0.0997.
                    float theta = (float)Math.Acos(Vector3.Dot(vDiror, vDiri));

                    float d = Vector3.Dot(vDir1, vDir);

                    float offset = 0.1f + 0.0f * (1f - d);
                    offset = 0.0f;

                    // A visible angle together with a radius change makes a cone; anything else is
                    // treated as a cylinder. The 0.0997 example is a cone, while a piece of
                    // constant radius gives theta near 0 and therefore a cylinder.
                    if (theta > 0.05f && r != r2)
                    {
                        float dist;
                        Vector3 vStart = Vector3.Zero;

                        // Places the apex on the axis, since a cone reaches radius r at r /
                        // tan(theta) from its apex. A widening piece has its apex behind the end
                        // sample, and a narrowing one has it ahead of the start sample. Example: r
                        // 2.1 and theta 0.0997 give dist of about 21, so the apex lies 21 units
                        // back from the end sample.
                        if (r > r2)
                        {
                            dist = (float)(r / Math.Tan(theta));
                            vStart = m_avNumRep[i] - vDiror * dist;
                        }
                        else
                        {
                            dist = (float)(r2 / Math.Tan(theta));
                            vStart = m_avNumRep[i - 1] + vDiror * dist;
                        }
                        m_aCones[i - 1].vStart = vStart;
                        m_aCones[i - 1].vDir = vDiror;
                    
                        m_aCones[i - 1].fTheta = theta;
                        // Squared cosine of the half-angle, as the ray tests need it for the cone
                        // equation (axis·(P − apex))² = cos²θ·|P − apex|².
                        m_aCones[i - 1].fCosThetaSqr = Vector3.Dot(vDiror, vDiri) * Vector3.Dot(vDiror, vDiri);

                        Vector3 grad = getGradient(b);
                        grad.Normalize();

                        // End planes of the piece: a point p lies inside when dot(p, vGradStart)
                        // >= d1 and dot(p, vGradEnd) < d2. The start sample lies on the first
                        // plane and the end sample on the second.
                        m_aCones[i - 1].d1 = Vector3.Dot(m_avNumRep[i - 1], grad) - offset;
                        m_aCones[i - 1].d2 = Vector3.Dot(m_avNumRep[i], vDir1) + offset;
                        m_aCones[i - 1].vGradStart = grad;
                        m_aCones[i - 1].vGradEnd = vDir1;
                        // u at the start of the piece, so GetUAByCone can add the distance covered
                        // inside the piece.
                        m_aCones[i - 1].fUStart = b;
                        m_aCones[i - 1].bCylinder = false;


                        // Small variant: both radii are reduced by CAMOFFSET and the wall points
                        // are moved CAMOFFSET towards the centre line. That gives a narrower cone
                        // whose angle and apex are found the same way as above.
                        r = getHeight(a) - CAMOFFSET;
                        r2 = getHeight(b) - CAMOFFSET;

                        Vector3 vOffset = getCenter(b) - p1i;
                        Vector3 vOffset2 = getCenter(a) - p1o;

                        vOffset.Normalize();
                        vOffset2.Normalize();

                        p1i = p1i + vOffset * CAMOFFSET;
                        p1o = p1o + vOffset2 * CAMOFFSET;

                        vDiri = p1o - p1i;
                        vDiri.Normalize();

                        theta = (float)Math.Acos(Vector3.Dot(vDiror, vDiri));

                        if (r > r2)
                        {
                            dist = (float)(r / Math.Tan(theta));
                            vStart = m_avNumRep[i] - vDiror * dist;
                        }
                        else
                        {
                            dist = (float)(r2 / Math.Tan(theta));
                            vStart = m_avNumRep[i - 1] + vDiror * dist;
                        }

                        m_aCones[i - 1].fCosThetaSqrSmall = Vector3.Dot(vDiror, vDiri) * Vector3.Dot(vDiror, vDiri);
                        m_aCones[i - 1].vStartSmall = vStart;
                    }
                    else
                    {
                        // For cylinders the cosine fields hold the squared radius at the piece end
                        // instead, and the cylinder ray tests use them as r². Radius 2 gives 4
                        // here and (2 − 0.5)² = 2.25 for the small variant.
                        m_aCones[i - 1].fCosThetaSqr = r*r;
                        m_aCones[i - 1].fCosThetaSqrSmall = (r-CAMOFFSET) * (r - CAMOFFSET);

                        Vector3 grad = getGradient(b);
                        grad.Normalize();

                        // vDir holds the end sample, not a direction: the cylinder tests take vDir
                        // − vStart as the axis segment.
                        m_aCones[i - 1].vStart = m_avNumRep[i - 1];
                        m_aCones[i - 1].vStartSmall = m_avNumRep[i - 1];
                        m_aCones[i - 1].vDir = m_avNumRep[i];
                        m_aCones[i - 1].d1 = Vector3.Dot(m_avNumRep[i - 1], grad) - offset;
                        m_aCones[i - 1].d2 = Vector3.Dot(m_avNumRep[i], vDir1) + offset;
                        m_aCones[i - 1].vGradStart = grad;
                        m_aCones[i - 1].vGradEnd = vDir1;
                        m_aCones[i - 1].fUStart = b;
                        m_aCones[i - 1].bCylinder = true;
                    }

                    // The chord lengths add up to the sampled curve length; in the straight
                    // example from (0,0,0) to (10,0,0), this ends at 10.
                    m_fNumLength += Vector3.Distance(m_avNumRep[i], m_avNumRep[i - 1]);
                }
            }

            m_fLengthSqr = m_fNumLength*m_fNumLength;

        }

        /// <summary>
        /// Adds a spawn hole on the wall at (u, a) whose normal points from the wall towards the
        /// centre line. iSpeed is stored as the delay in milliseconds that TryToSpawn counts
        /// against.
        /// </summary>
        public void AddSpawnHole(float u, float a, int iSpeed, float fSizeSqr, EntityType eType)
        {
            Vector3 vPos = GetSplinePosition(u, a);
            Vector3 vSplineCenter = this.getCenter(u);

            Vector3 vNormal = vSplineCenter - vPos;
            vNormal.Normalize();

            SpawnHole sh = new SpawnHole()
            {
                U = u,
                A = a,
                Pos = vPos,
                Normal = vNormal,
                SpawnTime = iSpeed,
                SpawnTimer = 0,
                SizeSqr = fSizeSqr,
                Type = eType
            };

            m_aSpawnHoles.Add(sh);
        }

        /// <summary>
        /// Advances each hole's timer by the frame time. On the first frame the timer is at or past
        /// SpawnTime, it resets the timer and asks the entity manager to spawn at the hole's u and
        /// a in this section. Example: SpawnTime 1000 with 16 ms frames reaches 1008 after 63
        /// frames and spawns on the 64th. The return value is false in every case.
        /// </summary>
        public bool TryToSpawn(GameTime gameTime)
        {
            for (int i = 0; i < m_aSpawnHoles.Count; i++)
            {
                if (m_aSpawnHoles[i].SpawnTimer < m_aSpawnHoles[i].SpawnTime)
                {
                    // The holes are changed in place through the list indexer, which compiles only
                    // because SpawnHole is a reference type.
                    m_aSpawnHoles[i].SpawnTimer += (int)gameTime.ElapsedGameTime.TotalMilliseconds;
                }
                else
                {
                    // The spawn frame adds no time, so the next count starts from 0.
                    m_aSpawnHoles[i].SpawnTimer = 0;

                    m_entityMan.Spawn(m_aSpawnHoles[i].Type, m_iID, m_aSpawnHoles[i].U, m_aSpawnHoles[i].A, false);
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the openness of the first valve in list order whose U is at most u and stops there;
        /// if no valve qualifies, nothing changes.
        /// </summary>
        public void OpenValve(float u, float fOpen)
        {
            for(int i = 0; i < m_aValves.Count; i++)
            {
                if(m_aValves[i].U <= u)
                {
                    m_aValves[i].Open = fOpen;
                    return;
                }
            }
        }

        /// <summary>
        /// The returned index is the valve's position in this part's list. SlimeValve's
        /// PartnerValveID lookup takes that index.
        /// </summary>
        public int AddValve(float u, float fOpen, bool bSemipermeable, bool bIsSlime, VeinPart src, VeinPart partner, int valveID)
        {
            // -1 stands for no source section, and the same holds for the partner below.
            int iSrc = -1;

            if (src != null)
                iSrc = src.getID();

            int iPartner = -1;

            if (partner != null)
                iPartner = partner.getID();

            // The valve is a disc on the centre line facing along the tangent, sized to the wall.
            // A radius of 2 at u gives SizeSqr 4 + 0.1 = 4.1.
            Vector3 vPos = getCenter(u);
            Vector3 vNormal = getGradient(u);
            vNormal.Normalize();

            float fSize = getHeight(u)*getHeight(u) + 0.1f;
            Valve v = new Valve() { U = u, Pos = vPos, Normal = vNormal, SizeSqr = fSize, Open = fOpen, Semipermeable = bSemipermeable, IsSlime = bIsSlime,
                                    SrcID = iSrc, SrcID2 = -1, PartnerID = iPartner, PartnerValveID = valveID};

            m_aValves.Add(v);

            return m_aValves.IndexOf(v);
        }

        /// <summary>
        /// Same as the other overload, plus a second source section; SlimeValve checks that
        /// section's first valve before it opens the partner.
        /// </summary>
        public int AddValve(float u, float fOpen, bool bSemipermeable, bool bIsSlime, VeinPart src, VeinPart src2, VeinPart partner, int valveID)
        {
            int iSrc = -1;

            if (src != null)
                iSrc = src.getID();

            // -1 means no second source, in which case SlimeValve opens the partner as soon as
            // this valve closes.
            int iSrc2 = -1;

            if (src2 != null)
                iSrc2 = src2.getID();

            int iPartner = -1;

            if (partner != null)
                iPartner = partner.getID();

            Vector3 vPos = getCenter(u);
            Vector3 vNormal = getGradient(u);
            vNormal.Normalize();

            float fSize = getHeight(u) * getHeight(u) + 0.1f;
            Valve v = new Valve()
            {
                U = u,
                Pos = vPos,
                Normal = vNormal,
                SizeSqr = fSize,
                Open = fOpen,
                Semipermeable = bSemipermeable,
                IsSlime = bIsSlime,
                SrcID = iSrc,
                SrcID2 = iSrc2,
                PartnerID = iPartner,
                PartnerValveID = valveID
            };

            m_aValves.Add(v);

            return m_aValves.IndexOf(v);
        }

        /// <summary>
        /// Finds the nearest point on the sampled centre line to vPos and an estimate of its u. The
        /// query point goes into m_vTmpPos for the recursion, and the u it leaves in m_fTmpU is
        /// copied out.
        /// </summary>
        public Vector4 GetNumericalSplineCenter(Vector3 vPos, out float u)
        {
            m_vTmpPos = vPos;

            // Searches the full sample range, samples 0 to 10.
            Vector4 vResult = GetNumericalSplineCenterRec(0, NUMREPQUAL - 1);

            u = m_fTmpU;

            return vResult;
        }

        private Vector4 GetNumericalSplineCenterRec(int start, int end)
        {
            // Only one piece is left: take the nearest point on its chord, whose xyz is returned.
            if (end - start == 1)
            {
                Vector4 vClosest = MathHelper.PointLineDistHit(m_vTmpPos, m_avNumRep[start], m_avNumRep[end]);
                Vector3 vClosest2 = new Vector3(vClosest.X, vClosest.Y, vClosest.Z);

                m_fTmpU = start / (float)(NUMREPQUAL - 1);
                // u is the piece's start u plus the distance along the chord divided by the whole
                // sampled length. Start sample 4 and 0.5 along a curve 10 long give 0.4 + 0.05 =
                // 0.45.
                m_fTmpU += (Vector3.Distance(vClosest2, m_avNumRep[start]) / m_fNumLength);

                return vClosest;
            }
            else
            {
                // Halves the range and keeps the half whose chord lies nearer to the point: 0..10
                // splits at 5, 0..5 at 2, 2..5 at 3, and so on down to a single piece.
                int mid = (end + start) / 2;

                float start2mid = MathHelper.PointLineDistSqr(m_vTmpPos, m_avNumRep[start], m_avNumRep[mid]);
                float mid2end = MathHelper.PointLineDistSqr(m_vTmpPos, m_avNumRep[mid], m_avNumRep[end]);

                if (start2mid < mid2end)
                {
                    return GetNumericalSplineCenterRec(start, mid);
                }
                else
                {
                    return GetNumericalSplineCenterRec(mid, end);
                }
            }
        }

        /// <summary>
        /// Checks the line against each chord in order. It returns the intersection reported by
        /// LineLineDistSqr for the first piece that has one and whose squared distance exceeds the
        /// squared radius at i / NUMREPQUAL, or null when no piece qualifies.
        /// </summary>
        public Vector3? lineHitSpline(Vector3 vStart, Vector3 vEnd)
        {
            for (int i = 0; i < NUMREPQUAL - 1; i++)
            {
                Vector3? vIntersection;
                float fDist = MathHelper.LineLineDistSqr(vStart, vEnd, m_avNumRep[i], m_avNumRep[i + 1], out vIntersection);

                float fRadius = getHeight(i / (float)(NUMREPQUAL));

                if (vIntersection != null && fDist > fRadius * fRadius)
                {
                    return vIntersection;
                }
            }
            return null;
        }

        /// <summary>
        /// Berechnet die Weltkoordinaten anhand einer Position u, a, h) [u öffter und a auf der Kurve]
        /// </summary>
        public Vector3 GetSplinePosition(float u, float a)
        {
            // Horner evaluation of the centre, its derivative and the radius, the same as
            // getCenter, getGradient and getHeight.
            Vector3 vCenter = ((m_splineCenter.a * u + m_splineCenter.b) * u + m_splineCenter.c) * u + m_splineCenter.d;
            Vector3 vGradient = (3 * m_splineCenter.a * u + 2 * m_splineCenter.b) * u + m_splineCenter.c;
            float fBorder = ((m_splineBorder.a * u + m_splineBorder.b) * u + m_splineBorder.c) * u + m_splineBorder.d;

            vGradient.Normalize();
            // Frame around the tangent, built from world Up. The rotation below yields
            // cos(a)·vRight − sin(a)·vUp, so a = 0 points along vRight, pi/2 along −vUp, pi along
            // −vRight and 3pi/2 along vUp. The tangent must not be parallel to Up, or vRight
            // becomes zero.
            Vector3 vRight = Vector3.Cross(vGradient, Vector3.Up);
            Vector3 vUp = Vector3.Cross(vRight, vGradient);

            Matrix mTC = new Matrix(vRight.X, vRight.Y, vRight.Z, 0,
                                    vUp.X, vUp.Y, vUp.Z, 0,
                                    vGradient.X, vGradient.Y, vGradient.Z, 0,
                                    0, 0, 0, 1);

            Vector3 vPos = Vector3.Transform(Vector3.Right, Matrix.CreateRotationZ(-a)*mTC);
            // vRight and vUp have equal length, since vUp is vRight crossed with a unit tangent at
            // right angles to it. Normalising therefore gives a unit offset in the intended
            // direction before it is scaled by the radius.
            vPos.Normalize();
            vPos *= fBorder;

            return vCenter + vPos;
        }

        /// <summary>
        /// h scales the radius: 1 lies on the wall, 0.5 halfway to the centre and 0 on the centre
        /// line itself.
        /// </summary>
        public Vector3 GetSplinePosition(float u, float a, float h)
        {
            Vector3 vCenter = ((m_splineCenter.a * u + m_splineCenter.b) * u + m_splineCenter.c) * u + m_splineCenter.d;
            Vector3 vGradient = (3 * m_splineCenter.a * u + 2 * m_splineCenter.b) * u + m_splineCenter.c;
            float fBorder = ((m_splineBorder.a * u + m_splineBorder.b) * u + m_splineBorder.c) * u + m_splineBorder.d;

            vGradient.Normalize();
            Vector3 vRight = Vector3.Cross(vGradient, Vector3.Up);
            Vector3 vUp = Vector3.Cross(vRight, vGradient);

            Matrix mTC = new Matrix(vRight.X, vRight.Y, vRight.Z, 0,
                                    vUp.X, vUp.Y, vUp.Z, 0,
                                    vGradient.X, vGradient.Y, vGradient.Z, 0,
                                    0, 0, 0, 1);

            Vector3 vPos = Vector3.Transform(Vector3.Right, Matrix.CreateRotationZ(-a)*mTC);
            vPos.Normalize();
            vPos *= fBorder * h;

            return vCenter + vPos;
        }

        /// <summary>
        /// Like GetSplinePosition(u, a), but vRight and vUp are normalised before the matrix is
        /// built; ComputePolynomials builds the piece walls from this version.
        /// </summary>
        public Vector3 GetExactSplinePosition(float u, float a)
        {
            Vector3 vCenter = ((m_splineCenter.a * u + m_splineCenter.b) * u + m_splineCenter.c) * u + m_splineCenter.d;
            Vector3 vGradient = (3 * m_splineCenter.a * u + 2 * m_splineCenter.b) * u + m_splineCenter.c;
            float fBorder = ((m_splineBorder.a * u + m_splineBorder.b) * u + m_splineBorder.c) * u + m_splineBorder.d;

            vGradient.Normalize();
            Vector3 vRight = Vector3.Cross(vGradient, Vector3.Up);
            vRight.Normalize();
            Vector3 vUp = Vector3.Cross(vRight, vGradient);
            vUp.Normalize();

            Matrix mTC = new Matrix(vRight.X, vRight.Y, vRight.Z, 0,
                                    vUp.X, vUp.Y, vUp.Z, 0,
                                    vGradient.X, vGradient.Y, vGradient.Z, 0,
                                    0, 0, 0, 1);

            Vector3 vPos = Vector3.Transform(Vector3.Right, Matrix.CreateRotationZ(-a) * mTC);
            vPos.Normalize();
            vPos *= fBorder;

            return vCenter + vPos;
        }

        /// <summary>
        /// Returns the ID of the last twin in list order whose centre at the same u is nearer to v
        /// than fHeight, or -1 when no twin is. The twin's u is taken to correspond to this
        /// section's u.
        /// </summary>
        public int TestTwinCollision(Vector3 v, float u, float fHeight)
        {
            int iTwin = -1;

            float fTestHeight = fHeight;
            for (int i = 0; i < m_aTwins.Count; i++)
            {
                Vector3 vTwin = m_aTwins[i].getCenter(u);
                float fDist = Vector3.Distance(vTwin, v);
                if (fDist < fTestHeight)
                {
                    iTwin = m_aTwins[i].getID();
                }
            }

            return iTwin;
        }

        /// <summary>
        /// Returns the ID of the twin whose centre at u is nearest to vPos, among the twins that
        /// hold vPos inside their radius at u. It returns this section's ID when vPos lies in no
        /// twin; the result depends only on vPos and u.
        /// </summary>
        public int ChooseSpline(Vector3 vPos, float u, float a)
        {
            //Berechne die Richtung der Kurve
            Vector3 vCenter = getCenter(u);
            float fHeight = getHeight(u);

            //Berechne ob der Spieler eventuell auf eine Zwillingskurve wechseln kann
            float fDist = 99999;
            int iBestSpline = m_iID;
            for (int i = 0; i < m_aTwins.Count; i++)
            {
                Vector3 vTwin = m_aTwins[i].getCenter(u);
                Vector3 vTwinDir = Vector3.Normalize(vTwin - vCenter);

                float fTwinHeight = m_aTwins[i].getHeight(u);

                float fNewDist = Vector3.Distance(vPos, vTwin);

                if (fNewDist < fTwinHeight && fNewDist < fDist)
                {
                    iBestSpline = m_aTwins[i].getID();
                    fDist = fNewDist;
                }
            }
            return iBestSpline;
        }

        /// <summary>
        /// Picks the next section from the angle a at the fork: the vRight side goes to the last
        /// child and the other side to the first. A blocked child sends the choice to the other
        /// end, so with three or more children only the first and last can be returned.
        /// </summary>
        public int ChooseChild(float a)
        {
            int iChoice;

            int iLastChild = m_aChildren.Count - 1;

            // One child needs no choice; having no children gives -1.
            if (m_aChildren.Count == 1)
            {
                return m_aChildren[0].getID();
            }
            else if (m_aChildren.Count == 0)
            {
                return -1;
            }

            Vector3 vDiffCenter = m_aChildren[iLastChild].getCenter(0.01f) - m_aChildren[0].getCenter(0.01f);
            vDiffCenter.Normalize();
            Vector3 vRef = getGradient(1);

            vRef.Normalize();

            Vector3 vTemp = Vector3.Cross(vRef, Vector3.Up);
            Vector3 vRefVecUp = Vector3.Cross(vTemp, vRef);


            float theta = (float)Math.Acos(Vector3.Dot(vDiffCenter, vTemp));

            if (theta >= (Math.PI / 2.0))
            {
                theta -= MathHelper.PiOver2;
            }

            // One wrap brings a into 0 to 2pi; for example, −0.5 becomes about 5.78.
            float _target = a;
            if (_target < 0.0f) _target += MathHelper.TwoPi;
            if (_target > (Math.PI * 2)) _target -= MathHelper.TwoPi;

            // Angles below pi/2 or above 3pi/2 have a positive cos(a), so they lie on the vRight
            // side of the frame used by GetSplinePosition. 5.78 picks the last child, and pi picks
            // the first.
            if (_target < (Math.PI / 2.0) ||
                _target > (Math.PI * (3.0 / 2.0)))
            {
                iChoice = m_aChildren[iLastChild].getID();

                // If the chosen child is the blocked exit, the other end of the child list is
                // returned instead.
                if (m_iBlockedExit == iChoice)
                    return m_aChildren[0].getID();
                else
                    return iChoice;
            }
            else
            {
                iChoice = m_aChildren[0].getID();

                if (m_iBlockedExit == iChoice)
                    return m_aChildren[iLastChild].getID();
                else
                    return iChoice;
            }
        }

        /// <summary>
        /// Linear search of the twins by ID.
        /// </summary>
        public bool IsTwinSpline(int iSpline)
        {
            for (int i = 0; i < m_aTwins.Count; i++)
            {
                if (m_aTwins[i].getID() == iSpline)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Linear search of the children by ID.
        /// </summary>
        public bool IsChildSpline(int iSpline)
        {
            for (int i = 0; i < m_aChildren.Count; i++)
            {
                if (m_aChildren[i].getID() == iSpline)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Intersects the ray from vStart towards vEnd with every piece and returns the distance to
        /// the farthest accepted hit beyond maxt, or -1. Each accepted hit raises maxt, so later
        /// pieces must hit even farther. bReverse only changes the visiting order, bSmall picks the
        /// CAMOFFSET-reduced pieces, and m_iLastHitCone ends on the piece of the hit that is kept.
        /// </summary>
        public float LineIntersectionMaxDist(ref Vector3 vStart, ref Vector3 vEnd, float maxt, bool bReverse, bool bSmall)
        {
            Vector3 v = vEnd - vStart;
            // v is a unit direction, so every t below is a distance in world units; vEnd only sets
            // the direction.
            v.Normalize();
            Vector3 dist;
            float a, b, c, disc, t0, t1, d, e;

            Cone cone;
            Vector3? vClosest = null;

            int start = 0;

            if (bReverse)
                start = NUMREPQUAL - 2;

            for (int i = 0; i < NUMREPQUAL - 1; i++)
            {
                // k runs 0 to 9 when going forward, or |9 − i| = 9 down to 0 in reverse.
                int k = Math.Abs(start - i);
                cone = m_aCones[k];

                //calc c1 and c2 (canditates for closest and secondclosest t)
                float CosCone;

                if (!cone.bCylinder)
                {
                    if (!bSmall)
                    {
                        CosCone = cone.fCosThetaSqr;
                        dist = vStart - cone.vStart;
                    }
                    else
                    {
                        CosCone = cone.fCosThetaSqrSmall;
                        dist = vStart - cone.vStartSmall;
                    }
                    d = Vector3.Dot(v, cone.vDir);
                    e = Vector3.Dot(cone.vDir, dist);

                    // The cone equation (e + t·d)² = cos²·(|dist|² + 2t·dist·v + t²) rearranged.
                    // Here a holds twice the t² coefficient, so the roots are (−b ± sqrt(b² −
                    // 2ac)) / a. Both halves of the double cone satisfy it, and the plane tests
                    // keep hits inside the piece.
                    a = 2 * (d * d - CosCone);
                    b = 2 * (e * d - CosCone * (dist.X * v.X + dist.Y * v.Y + dist.Z * v.Z));
                    c = e * e - CosCone * dist.LengthSquared();

                    // A ray that misses gives a negative argument and NaN roots, and every
                    // comparison with NaN is false, so no hit is taken.
                    disc = (float)Math.Sqrt(b * b - 2 * a * c);

                    t0 = (0.0f - b + disc) / a;
                    t1 = (0.0f - b - disc) / a;

                    // A root is taken only if it lies ahead of vStart and beyond the best so far,
                    // and its point lies between the piece's start and end planes, widened by
                    // NUMERICOFFSET.
                    if (t0 > maxt && t0 > 0.0)
                    {
                        Vector3 c1 = vStart + (t0 * v);

                        if (Vector3.Dot(c1, cone.vGradStart) - cone.d1 + NUMERICOFFSET >= 0.0f &&
                            Vector3.Dot(c1, cone.vGradEnd) - cone.d2 - NUMERICOFFSET < 0.0f)
                        {
                            maxt = t0;
                            vClosest = c1;
                            m_iLastHitCone = k;
                        }
                    }

                    if (t1 > maxt && t1 > 0.0)
                    {
                        Vector3 c2 = vStart + (t1 * v);

                        if (Vector3.Dot(c2, cone.vGradStart) - cone.d1 + NUMERICOFFSET >= 0.0f &&
                            Vector3.Dot(c2, cone.vGradEnd) - cone.d2 - NUMERICOFFSET < 0.0f)
                        {
                            maxt = t1;
                            vClosest = c2;
                            m_iLastHitCone = k;
                        }
                    }
                }
                else
                {
                    if (!bSmall)
                    {
                        CosCone = cone.fCosThetaSqr;
                        dist = vStart - cone.vStart;
                    }
                    else
                    {
                        CosCone = cone.fCosThetaSqrSmall;
                        dist = vStart - cone.vStartSmall;
                    }

                    // Cylinder case: m is the axis segment from the start sample to the end
                    // sample. The squared distance to the axis, |dist × m + t·(v × m)|² / |m|², is
                    // set equal to r² held in CosCone. Here c holds twice the t² coefficient and a
                    // the constant term, so the roots are (−b ± sqrt(b² − 2ca)) / c.
                    Vector3 m = cone.vDir - cone.vStart;
                    Vector3 n = Vector3.Cross(v, m);
                    Vector3 D = Vector3.Cross(dist, m);

                    c = 2 * (Vector3.Dot(n, n));
                    b = 2 * Vector3.Dot(n, D);
                    a = Vector3.Dot(D, D) - CosCone * Vector3.Dot(m, m);

                    disc = (float)Math.Sqrt(b * b - 2 * c * a);

                    t0 = (0.0f - b + disc) / c;
                    t1 = (0.0f - b - disc) / c;

                    if (t0 > maxt && t0 > 0.0)
                    {
                        Vector3 c1 = vStart + (t0 * v);

                        if (Vector3.Dot(c1, cone.vGradStart) - cone.d1 + NUMERICOFFSET >= 0.0f &&
                            Vector3.Dot(c1, cone.vGradEnd) - cone.d2 - NUMERICOFFSET < 0.0f)
                        {
                            maxt = t0;
                            vClosest = c1;
                            m_iLastHitCone = k;
                        }
                    }

                    if (t1 > maxt && t1 > 0.0)
                    {
                        Vector3 c2 = vStart + (t1 * v);

                        if (Vector3.Dot(c2, cone.vGradStart) - cone.d1 + NUMERICOFFSET >= 0.0f &&
                            Vector3.Dot(c2, cone.vGradEnd) - cone.d2 - NUMERICOFFSET < 0.0f)
                        {
                            maxt = t1;
                            vClosest = c2;
                            m_iLastHitCone = k;
                        }
                    }
                }
            }

            float fDist;

            // -1 marks that no piece gave an accepted hit.
            if (vClosest != null)
            {
                fDist = (vClosest.Value - vStart).Length();
            }
            else
            {
                fDist = -1;
            }

            return fDist;
        }

        /// <summary>
        /// Same farthest-hit search as LineIntersectionMaxDist, but it returns the hit point
        /// itself, or null when there is no hit.
        /// </summary>
        public Vector3? LineIntersectionMax(ref Vector3 vStart, ref Vector3 vEnd, float maxt, bool bReverse, bool bSmall)
        {
            Vector3 v = vEnd - vStart;
            v.Normalize();
            Vector3 dist;
            float a, b, c, disc, t0, t1, d, e;

            Cone cone;
            Vector3? vClosest = null;

            int start = 0;

            if (bReverse)
                start = NUMREPQUAL - 2;

            for (int i = 0; i < NUMREPQUAL - 1; i++)
            {
                int k = Math.Abs(start - i);
                cone = m_aCones[k];

                //calc c1 and c2 (canditates for closest and secondclosest t)
                float CosCone;

                // The cone and cylinder equations here are the same as in LineIntersectionMaxDist.
                if (!cone.bCylinder)
                {
                    if (!bSmall)
                    {
                        CosCone = cone.fCosThetaSqr;
                        dist = vStart - cone.vStart;
                    }
                    else
                    {
                        CosCone = cone.fCosThetaSqrSmall;
                        dist = vStart - cone.vStartSmall;
                    }

                    d = Vector3.Dot(v, cone.vDir);
                    e = Vector3.Dot(cone.vDir, dist);

                    a = 2 * (d * d - CosCone);
                    b = 2 * (e * d - CosCone * (dist.X * v.X + dist.Y * v.Y + dist.Z * v.Z));
                    c = e * e - CosCone * dist.LengthSquared();

                    disc = (float)Math.Sqrt(b * b - 2 * a * c);

                    t0 = (0.0f - b + disc) / a;
                    t1 = (0.0f - b - disc) / a;

                    if (t0 > maxt && t0 > 0.0)
                    {
                        Vector3 c1 = vStart + (t0 * v);

                        if (Vector3.Dot(c1, cone.vGradStart) - cone.d1 + NUMERICOFFSET >= 0.0f &&
                            Vector3.Dot(c1, cone.vGradEnd) - cone.d2 - NUMERICOFFSET < 0.0f)
                        {
                            maxt = t0;
                            vClosest = c1;
                            m_iLastHitCone = k;
                        }
                    }

                    if (t1 > maxt && t1 > 0.0)
                    {
                        Vector3 c2 = vStart + (t1 * v);

                        if (Vector3.Dot(c2, cone.vGradStart) - cone.d1 + NUMERICOFFSET >= 0.0f &&
                            Vector3.Dot(c2, cone.vGradEnd) - cone.d2 - NUMERICOFFSET < 0.0f)
                        {
                            maxt = t1;
                            vClosest = c2;
                            m_iLastHitCone = k;
                        }
                    }
                }
                else
                {
                    if (!bSmall)
                    {
                        CosCone = cone.fCosThetaSqr;
                        dist = vStart - cone.vStart;
                    }
                    else
                    {
                        CosCone = cone.fCosThetaSqrSmall;
                        dist = vStart - cone.vStartSmall;
                    }

                    Vector3 m = cone.vDir - cone.vStart;
                    Vector3 n = Vector3.Cross(v, m);
                    Vector3 D = Vector3.Cross(dist, m);

                    c = 2 * (Vector3.Dot(n, n));
                    b = 2 * Vector3.Dot(n, D);
                    a = Vector3.Dot(D, D) - CosCone * Vector3.Dot(m, m);

                    disc = (float)Math.Sqrt(b * b - 2 * c * a);

                    t0 = (0.0f - b + disc) / c;
                    t1 = (0.0f - b - disc) / c;

                    if (t0 > maxt && t0 > 0.0)
                    {
                        Vector3 c1 = vStart + (t0 * v);

                        if (Vector3.Dot(c1, cone.vGradStart) - cone.d1 + NUMERICOFFSET >= 0.0f &&
                            Vector3.Dot(c1, cone.vGradEnd) - cone.d2 - NUMERICOFFSET < 0.0f)
                        {
                            maxt = t0;
                            vClosest = c1;
                            m_iLastHitCone = k;
                        }
                    }

                    if (t1 > maxt && t1 > 0.0)
                    {
                        Vector3 c2 = vStart + (t1 * v);

                        if (Vector3.Dot(c2, cone.vGradStart) - cone.d1 + NUMERICOFFSET >= 0.0f &&
                            Vector3.Dot(c2, cone.vGradEnd) - cone.d2 - NUMERICOFFSET < 0.0f)
                        {
                            maxt = t1;
                            vClosest = c2;
                            m_iLastHitCone = k;
                        }
                    }
                }
            }

            return vClosest;
        }

        /// <summary>
        /// Returns the nearest accepted hit of the ray with the pieces, with its distance in t, or
        /// null with t 9999. A hit must lie ahead of vStart, be nearer than any earlier hit, and
        /// fall between the piece's end planes with the NUMERICOFFSET margin; its piece goes into
        /// m_iLastHitCone.
        /// </summary>
        public Vector3? LineIntersection(ref Vector3 vStart, ref Vector3 vEnd, out float t, bool bReverse, bool bSmall)
        {
            Vector3 v = vEnd - vStart;
            v.Normalize();
            float smallestT = 9999;
            t = 9999;
            Vector3 dist;
            float a, b, c, disc, t0, t1, d, e;

            Cone cone;
            Vector3? vClosest = null;

            int start = 0;

            if (bReverse)
                start = NUMREPQUAL - 2;

            for (int i = 0; i < NUMREPQUAL - 1; i++)
            {
                int k = Math.Abs(start - i);
                cone = m_aCones[k];
                
                //calc c1 and c2 (canditates for closest and secondclosest t)
                float CosCone;

                if (!cone.bCylinder)
                {
                    if (!bSmall)
                    {
                        CosCone = cone.fCosThetaSqr;
                        dist = vStart - cone.vStart;
                    }
                    else
                    {
                        CosCone = cone.fCosThetaSqrSmall;
                        dist = vStart - cone.vStartSmall;
                    }

                    d = Vector3.Dot(v, cone.vDir);
                    e = Vector3.Dot(cone.vDir, dist);

                    // For the unit v, the factor v.LengthSquared() is 1, so the coefficients match
                    // those of the two farthest-hit methods.
                    a = 2 * (d * d - CosCone*v.LengthSquared());
                    b = 2 * (e * d - CosCone * (dist.X * v.X + dist.Y * v.Y + dist.Z * v.Z));
                    c = e * e - CosCone * dist.LengthSquared();

                    disc = (float)Math.Sqrt(b * b - 2 * a * c);

                    t0 = (0.0f - b + disc) / a;
                    t1 = (0.0f - b - disc) / a;

                    // The smallest positive t wins whatever the piece order, so bReverse only
                    // decides which piece is recorded when two hits tie.
                    if (t0 < smallestT && t0 > 0.0)
                    {
                        Vector3 c1 = vStart + (t0 * v);

                        if (Vector3.Dot(c1, cone.vGradStart) - cone.d1 + NUMERICOFFSET >= 0.0f &&
                            Vector3.Dot(c1, cone.vGradEnd) - cone.d2 - NUMERICOFFSET < 0.0f)
                        {                                
                            smallestT = t0;                            
                            vClosest = c1;
                            t = t0;
                            m_iLastHitCone = k;
                        }
                    }

                    if (t1 < smallestT && t1 > 0.0)
                    {
                        Vector3 c2 = vStart + (t1 * v);

                        if (Vector3.Dot(c2, cone.vGradStart) - cone.d1 + NUMERICOFFSET >= 0.0f &&
                            Vector3.Dot(c2, cone.vGradEnd) - cone.d2 - NUMERICOFFSET < 0.0f)
                        {                                
                            smallestT = t1;                            
                            vClosest = c2;
                            t = t1;
                            m_iLastHitCone = k;
                        }
                    }
                }
                else
                {
                    if (!bSmall)
                    {
                        CosCone = cone.fCosThetaSqr;
                        dist = vStart - cone.vStart;
                    }
                    else
                    {
                        CosCone = cone.fCosThetaSqrSmall;
                        dist = vStart - cone.vStartSmall;
                    }
                    Vector3 m = cone.vDir - cone.vStart;
                    Vector3 n = Vector3.Cross(v, m);
                    Vector3 D = Vector3.Cross(dist, m);

                    c = 2 * (Vector3.Dot(n, n));
                    b = 2 * Vector3.Dot(n, D);
                    a = Vector3.Dot(D, D) - CosCone * Vector3.Dot(m, m);
                    
                    disc = (float)Math.Sqrt(b*b - 2*c*a);

                    t0 = (0.0f - b + disc) / c;
                    t1 = (0.0f - b - disc) / c;

                    if (t0 < smallestT && t0 > 0.0)
                    {
                        Vector3 c1 = vStart + (t0 * v);

                        if (Vector3.Dot(c1, cone.vGradStart) - cone.d1 + NUMERICOFFSET >= 0.0f &&
                            Vector3.Dot(c1, cone.vGradEnd) - cone.d2 - NUMERICOFFSET < 0.0f)
                        {                                
                            smallestT = t0;                            
                            vClosest = c1;
                            t = t0;
                            m_iLastHitCone = k;
                        }
                    }

                    if (t1 < smallestT && t1 > 0.0)
                    {
                        Vector3 c2 = vStart + (t1 * v);

                        if (Vector3.Dot(c2, cone.vGradStart) - cone.d1 + NUMERICOFFSET >= 0.0f &&
                            Vector3.Dot(c2, cone.vGradEnd) - cone.d2 - NUMERICOFFSET < 0.0f)
                        {
                            smallestT = t1;
                            vClosest = c2;
                            t = t1;
                            m_iLastHitCone = k;
                        }
                    }
                }
            }

            return vClosest;            
        }

        /// <summary>
        /// Tests the line against each entity's sphere (centre HighPos, radius² SizeSqr) and takes
        /// the hit whose foot point is nearest to vPos. firstHitEntity gets the entity hit, or
        /// null.
        /// </summary>
        public Vector3? DetectNearestEntityHit(ref Vector3 vPos, ref Vector3 vEnd, ref Entity firstHitEntity, Entity ignore)
        {
            float fFirstHitDistSqr = 9999;
            float fHitDistSqr = 0;

            Vector3 vNewEnd = Vector3.Zero;
            Entity hitEntity = null;
            
            for (int i = 0; i < m_aEntities.Count; i++)
            {
                if (m_aEntities[i] != ignore)
                {
                    Vector3 vHighPos = m_aEntities[i].HighPos;

                    // Nearest point on the line through vPos and vEnd to the entity centre, as
                    // lineNearestPointToPoint computes it.
                    Vector3 vPC = MathHelper.lineNearestPointToPoint(ref vPos, ref vEnd, ref vHighPos);

                    float fHitDistSqrTmp = Vector3.DistanceSquared(vPC, vHighPos);
                    float fFirstHitDistSqrTmp = Vector3.DistanceSquared(vPos, vPC);

                    // The entity counts when that point lies within its radius of the centre;
                    // among those, the point nearest to vPos wins.
                    if (fHitDistSqrTmp < m_aEntities[i].SizeSqr && fFirstHitDistSqrTmp < fFirstHitDistSqr)
                    {
                        vNewEnd = vPC;
                        fHitDistSqr = fHitDistSqrTmp;
                        fFirstHitDistSqr = fFirstHitDistSqrTmp;
                        hitEntity = m_aEntities[i];
                    }
                }
            }            

            if (hitEntity == null)
            {
                firstHitEntity = null;
                return null;
            }

            // vDir points back from vEnd towards vPos.
            Vector3 vDir = vPos - vEnd;
            vDir.Normalize();

            firstHitEntity = hitEntity;

            // The returned point is pulled back towards vPos by a quarter of SizeSqr minus the
            // squared centre distance. SizeSqr 4 and a squared distance of 1 give 3, so the result
            // lies 0.75 before the nearest point.
            float diffDist = hitEntity.SizeSqr - fHitDistSqr;

            return (vNewEnd + vDir / 4f * diffDist);
        }

        /// <summary>
        /// Follows a ray from vPos towards the point vDir through the section tree and returns the
        /// distance to the first thing that stops it: an entity when bCheckEntities is set, a
        /// valve, or the tube wall. The walk direction is chosen once, from the ray against the
        /// tangent at u. Visited IDs go into aiTraveledSplines, capped at 10 with iNumSplines as
        /// the count. 0 comes back when the walk runs out of sections or enters one that is not
        /// Visible.
        /// </summary>
        public float TestHitDistanceRecursive(ref Vector3 vPos, ref Vector3 vDir, float u, int[] aiTraveledSplines, float[] afTimeToSpline, out int iNumSplines, bool bCheckEntities, bool bSmall, Entity ignore)
        {
            Vector3? vClosest = null;
            Vector3? entityHit = null;

            VeinPart cur = this;

            float dist;
            float lengthCur = 0;

            Vector3 vUTan = getGradient(u);
            vUTan.Normalize();

            iNumSplines = 0;

            // Forward means the ray heads towards increasing u; a ray at right angles to the
            // tangent gives a dot of 0 and counts as forward.
            bool bForward = Vector3.Dot(vDir - vPos, vUTan) >= 0;

            // lengthCur turns non-zero once a hit is found, and that ends the walk. A hit at
            // distance exactly 0 keeps the loop going.
            while (bForward && lengthCur == 0)
            {
                // dist is the distance to this section's nearest wall hit, or 9999 without one; it
                // bounds the valve test below.
                vClosest = cur.LineIntersection(ref vPos, ref vDir, out dist, false, bSmall);
                if (bCheckEntities)
                {
                    // In the forward walk, any entity hit in the current section ends the walk at
                    // once.
                    entityHit = cur.DetectNearestEntityHit(ref vPos, ref vDir, ref m_firstHitEntity, ignore);

                    // Erst mit den Entities überprüfen, weil die Vektoren auch auf der Kurve/ den Kurve-Teilen zu finden sind
                    if (entityHit != null)
                    {
                        lengthCur = (vPos - entityHit.Value).Length();
                        break;
                    }
                }

                // Slime valves always block the ray, and others only when not fully open. The hit
                // must land inside the valve disc, with the in-plane distance² below SizeSqr, ahead
                // of vPos and nearer than this part's wall.
                for (int i = 0; i < cur.Valves.Count; i++)
                {
                    if (cur.Valves[i].IsSlime || cur.Valves[i].Open != 1)
                    {
                        Vector3? vValvePos = MathHelper.lineHitsPlane(vPos, vDir, cur.Valves[i].Normal, cur.Valves[i].Pos);

                        if (vValvePos.HasValue)
                        {
                            float fValveDist = (vPos - vValvePos.Value).Length();
                            if (Vector3.DistanceSquared(vValvePos.Value, cur.Valves[i].Pos) < cur.Valves[i].SizeSqr &&
                                fValveDist < dist && Vector3.Dot(vValvePos.Value - vPos, vDir - vPos) > 0)
                            {
                                lengthCur = fValveDist;
                                break;
                            }
                        }
                    }
                }

                // A valve hit ends the ray there, before the wall behind it.
                if (lengthCur != 0)
                    break;

                // IDs beyond the first 10 are dropped, but the walk goes on.
                if (iNumSplines < 10)
                {
                    aiTraveledSplines[iNumSplines] = cur.getID();
                    ++iNumSplines;
                }

                // A wall hit in a section with twins may lie inside the fork region shared with
                // the twin, so the first twin is tested for a farther exit before the distance is
                // taken.
                if (vClosest.HasValue)
                {
                    if (cur.Twins.Count > 0) // Spline mit Zwilligskrümmung
                    {
                        if (iNumSplines < 10)
                        {
                            aiTraveledSplines[iNumSplines] = cur.Twins[0].getID();
                            ++iNumSplines;
                        }

                        VeinPart sC = cur.Twins[0];
                        // Farthest hit on the twin beyond this section's wall distance.
                        Vector3? vT2ndClosest = sC.LineIntersectionMax(ref vPos, ref vDir, dist, false, bSmall);

                        if (bCheckEntities)
                        {
                            entityHit = sC.DetectNearestEntityHit(ref vPos, ref vDir, ref m_firstHitEntity, ignore);

                            // Erst mit den Entities überprüfen, weil die Vektoren auch auf der Kurve/ den Kurve-Teilen zu finden sind
                            if (entityHit != null)
                            {
                                // An entity in the twin ends the walk only when it is nearer than
                                // the twin's farthest wall hit, or when the twin has no such hit.
                                if (vT2ndClosest == null || Vector3.DistanceSquared(vPos, entityHit.Value) < Vector3.DistanceSquared(vPos, vT2ndClosest.Value))
                                {
                                    lengthCur = (vPos - entityHit.Value).Length();
                                    break;
                                }
                            }
                        }

                        for (int i = 0; i < sC.Valves.Count; i++)
                        {
                            if (sC.Valves[i].IsSlime || sC.Valves[i].Open != 1)
                            {
                                Vector3? vValvePos = MathHelper.lineHitsPlane(vPos, vDir, sC.Valves[i].Normal, sC.Valves[i].Pos);

                                if (vValvePos.HasValue)
                                {
                                    if (Vector3.DistanceSquared(vValvePos.Value, sC.Valves[i].Pos) < sC.Valves[i].SizeSqr)
                                    {
                                        lengthCur = (vPos - vValvePos.Value).Length();
                                        break;
                                    }
                                }
                            }
                        }

                        if (vT2ndClosest != null)
                        {
                            float fClosestDist = (vPos - vClosest.Value).Length();
                            float fT2ndClosestDist = (vPos - vT2ndClosest.Value).Length();

                            // With hits on both sections, the ray ends at the farther one, where
                            // it leaves the joined region.
                            lengthCur = Math.Max(fClosestDist, fT2ndClosestDist);
                        }
                        else           //Kurve, die ohne hit endet
                        {
                            // The twin leads into a fork, so its first-child chain is followed.
                            if (cur.Twins[0].Children.Count > 0)       //Kurve endet mit Gabelung
                            {                                
                                lengthCur = (vPos - vClosest.Value).Length();

                                if (cur.Twins[0].Children.Count > 0)
                                {
                                    VeinPart cur2 = cur.Twins[0].Children[0];

                                    float chooseDist;

                                    // Walks down the first children while each returns no hit (−1)
                                    // or a hit nearer than lengthCur, recording each one. It stops
                                    // at a section without children, at one that is not Visible,
                                    // or at an entity hit.
                                    while ((chooseDist = cur2.LineIntersectionMaxDist(ref vPos, ref vDir, dist, false, bSmall)) < lengthCur)
                                    {
                                        if (bCheckEntities)
                                        {
                                            entityHit = cur2.DetectNearestEntityHit(ref vPos, ref vDir, ref m_firstHitEntity, ignore);

                                            // Erst mit den Entities überprüfen, weil die Vektoren auch auf der Kurve/ den Kurve-Teilen zu finden sind
                                            if (entityHit != null)
                                            {
                                                if (chooseDist == -1 || Vector3.Distance(vPos, entityHit.Value) < chooseDist)
                                                {
                                                    lengthCur = (vPos - entityHit.Value).Length();
                                                    break;
                                                }
                                            }
                                        }

                                        for (int i = 0; i < cur2.Valves.Count; i++)
                                        {
                                            if (cur2.Valves[i].IsSlime || cur2.Valves[i].Open != 1)
                                            {
                                                Vector3? vValvePos = MathHelper.lineHitsPlane(vPos, vDir, cur2.Valves[i].Normal, cur2.Valves[i].Pos);

                                                if (vValvePos.HasValue)
                                                {
                                                    if (Vector3.DistanceSquared(vValvePos.Value, cur2.Valves[i].Pos) < cur2.Valves[i].SizeSqr)
                                                    {
                                                        lengthCur = (vPos - vValvePos.Value).Length();
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                        if (iNumSplines < 10)
                                        {
                                            aiTraveledSplines[iNumSplines] = cur2.getID();
                                            ++iNumSplines;
                                        }

                                        if (cur2.Children.Count > 0)
                                        {
                                            cur2 = cur2.Children[0];
                                            if (!cur2.Visible)
                                            {
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }

                                    // continue re-tests the outer loop condition, and since
                                    // lengthCur is non-zero by now, the walk ends with the current
                                    // value.
                                    if (chooseDist <= lengthCur)
                                        continue;
                                    else
                                    {
                                        // A hit on a child that is farther than this section's
                                        // wall becomes the result.
                                        lengthCur = chooseDist;
                                        break;
                                    }
                                }
                            }
                            else       //Kurve endet ohne hit in einem Spawn
                            {
                                // The twin has no children and no exit hit, so the ray ends on
                                // this section's wall.
                                lengthCur = (vPos - vClosest.Value).Length();                                
                            }
                        }
                    }
                    else //Spline endet ohne Children
                    {
                        lengthCur = (vPos - vClosest.Value).Length();                        
                    }
                    // A wall hit ends the forward walk in every branch above.
                    break;
                }
                else
                {
                    //Spline ohne Hit

                    if (cur.Children.Count > 0)
                    {
                        // Without a wall hit, the walk moves to the first child only; other
                        // children are never walked here.
                        cur = cur.Children[0];
                        if (!cur.Visible)
                        {
                            break;
                        }                        
                    }
                    else                    
                        break;                    
                }
            }

            // Backward walk: pieces are visited in reverse order, and the walk climbs to the
            // father while there is no hit. The ID is recorded before the test here, unlike in the
            // forward walk.
            while (!bForward && lengthCur == 0)
            {
                if (iNumSplines < 10)
                {
                    aiTraveledSplines[iNumSplines] = cur.getID();
                    ++iNumSplines;
                }
                vClosest = cur.LineIntersection(ref vPos, ref vDir, out dist, true, bSmall);

                if (bCheckEntities)
                {
                    entityHit = cur.DetectNearestEntityHit(ref vPos, ref vDir, ref m_firstHitEntity, ignore);

                    // Erst mit den Entities überprüfen, weil die Vektoren auch auf der Kurve/ den Kurve-Teilen zu finden sind
                    if (entityHit != null)
                    {
                        // In the backward walk an entity ends the walk only when it is nearer than
                        // this section's wall hit, or when there is none.
                        if (vClosest == null || Vector3.DistanceSquared(vPos, entityHit.Value) < Vector3.DistanceSquared(vPos, vClosest.Value))
                        {
                            lengthCur = (vPos - entityHit.Value).Length();
                            break;
                        }
                    }
                }

                for (int i = 0; i < cur.Valves.Count; i++)
                {
                    if (cur.Valves[i].IsSlime || cur.Valves[i].Open != 1)
                    {
                        Vector3? vValvePos = MathHelper.lineHitsPlane(vPos, vDir, cur.Valves[i].Normal, cur.Valves[i].Pos);

                        if (vValvePos.HasValue)
                        {
                            float fValveDist = (vPos - vValvePos.Value).Length();
                            // Same valve rule as going forward: inside the disc, nearer than the
                            // wall and ahead of vPos.
                            if (Vector3.DistanceSquared(vValvePos.Value, cur.Valves[i].Pos) < cur.Valves[i].SizeSqr &&
                                fValveDist < dist && Vector3.Dot(vValvePos.Value - vPos, vDir - vPos) > 0)
                            {
                                lengthCur = fValveDist;
                                break;
                            }
                        }
                    }
                }

                if (lengthCur != 0)
                    break;

                if (vClosest.HasValue)
                {
                    if (cur.Twins.Count > 0) // Spline mit Zwilligskrümmung
                    {
                        if (iNumSplines < 10)
                        {
                            aiTraveledSplines[iNumSplines] = cur.Twins[0].getID();
                            ++iNumSplines;
                        }
                            
                        VeinPart sC = cur.Twins[0];

                        // Same farthest-exit test on the first twin, with the pieces visited in
                        // reverse.
                        Vector3? vT2ndClosest = sC.LineIntersectionMax(ref vPos, ref vDir, dist, true, bSmall);

                        if (bCheckEntities)
                        {
                            entityHit = sC.DetectNearestEntityHit(ref vPos, ref vDir, ref m_firstHitEntity, ignore);

                            // Erst mit den Entities überprüfen, weil die Vektoren auch auf der Kurve/ den Kurve-Teilen zu finden sind
                            if (entityHit != null)
                            {
                                if (vT2ndClosest == null || Vector3.DistanceSquared(vPos, entityHit.Value) < Vector3.DistanceSquared(vPos, vT2ndClosest.Value))
                                {
                                    lengthCur = (vPos - entityHit.Value).Length();
                                    break;
                                }
                            }
                        }

                        for (int i = 0; i < sC.Valves.Count; i++)
                        {
                            if (sC.Valves[i].IsSlime || sC.Valves[i].Open != 1)
                            {
                                Vector3? vValvePos = MathHelper.lineHitsPlane(vPos, vDir, sC.Valves[i].Normal, sC.Valves[i].Pos);

                                if (vValvePos.HasValue)
                                {
                                    if (Vector3.DistanceSquared(vValvePos.Value, sC.Valves[i].Pos) < sC.Valves[i].SizeSqr)
                                    {
                                        lengthCur = (vPos - vValvePos.Value).Length();
                                        break;
                                    }
                                }
                            }
                        }

                        if (vT2ndClosest != null)
                        {

                            float fClosestDist = (vPos - vClosest.Value).Length();
                            float fT2ndClosestDist = (vPos - vT2ndClosest.Value).Length();

                            lengthCur = Math.Max(fClosestDist, fT2ndClosestDist);
                        }
                        else            //Kurve, die ohne hit endet, aber nicht von meiner Spline ist => vielleicht in den Zwilling gesprungen => zurück
                        {
                            if (cur.Twins[0].Children.Count > 0)       //Kurve endet mit Gabelung
                            {
                                lengthCur = (vPos - vClosest.Value).Length();

                                if (cur.Twins[0].Children.Count > 0)
                                {
                                    VeinPart cur2 = cur.Twins[0].Children[0];

                                    float chooseDist;

                                    while ((chooseDist = cur2.LineIntersectionMaxDist(ref vPos, ref vDir, dist, true, bSmall)) < lengthCur)
                                    {
                                        if (bCheckEntities)
                                        {
                                            entityHit = cur2.DetectNearestEntityHit(ref vPos, ref vDir, ref m_firstHitEntity, ignore);

                                            // Erst mit den Entities überprüfen, weil die Vektoren auch auf der Kurve/ den Kurve-Teilen zu finden sind
                                            if (entityHit != null)
                                            {
                                                if (chooseDist == -1 || Vector3.Distance(vPos, entityHit.Value) < chooseDist)
                                                {
                                                    lengthCur = (vPos - entityHit.Value).Length();
                                                    break;
                                                }
                                            }
                                        }

                                        for (int i = 0; i < cur2.Valves.Count; i++)
                                        {
                                            if (cur2.Valves[i].IsSlime || cur2.Valves[i].Open != 1)
                                            {
                                                Vector3? vValvePos = MathHelper.lineHitsPlane(vPos, vDir, cur2.Valves[i].Normal, cur2.Valves[i].Pos);

                                                if (vValvePos.HasValue)
                                                {
                                                    if (Vector3.DistanceSquared(vValvePos.Value, cur2.Valves[i].Pos) < cur2.Valves[i].SizeSqr)
                                                    {
                                                        lengthCur = (vPos - vValvePos.Value).Length();
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                        if (iNumSplines < 10)
                                        {
                                            aiTraveledSplines[iNumSplines] = cur2.getID();
                                            ++iNumSplines;
                                        }

                                        if (cur2.Children.Count > 0)
                                        {
                                            cur2 = cur2.Children[0];
                                            if (!cur2.Visible)
                                            {
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }

                                    if (chooseDist <= lengthCur)
                                        continue;
                                    else
                                    {
                                        lengthCur = chooseDist;
                                        // Here cur moves on to the child section, so LastHitVein
                                        // reports that section.
                                        cur = cur2;
                                        break;
                                    }
                                }
                            }
                            else       //Kurve endet ohne hit in einem Spawn
                            {
                                lengthCur = (vPos - vClosest.Value).Length();
                            }
                        }
                    }
                    else //Spline endet ohne Children
                    {
                        lengthCur = (vPos - vClosest.Value).Length();                        
                    }
                    break;
                }
                else
                {
                    //Spline ohne Hit                    
                    if (cur.getFatherID() > -1)
                    {
                        cur = cur.getFather();
                        if (!cur.Visible)
                        {
                            break;
                        }
                    }
                    else
                        break;
                }
            }

            // Results are also left on this object: the piece index taken from the final section
            // and that section itself, read through LastHitCone and LastHitVein.
            m_iLastHitCone = cur.LastHitCone;
            m_lastHitVein = cur;
            return lengthCur;
        }

        /// <summary>
        /// Converts a world position into (u, a) using piece iConeID; -1, or a position that does
        /// not project onto the chord line, gives (0, 0).
        /// </summary>
        public void GetUAByCone(int iConeID, ref Vector3 vPos, out float u, out float a)
        {
            if (iConeID == -1)
            {
                u = 0;
                a = 0;
                return;
            }

            Cone cur = m_aCones[iConeID];
            Vector3 v = m_avNumRep[iConeID+1]-m_avNumRep[iConeID];
            v.Normalize();

            // Intersects the chord line with the plane through vPos at right angles to the chord,
            // giving vPos projected onto the chord.
            Vector3? vProjectedPoint = MathHelper.lineHitsPlane(m_avNumRep[iConeID], m_avNumRep[iConeID+1], v, vPos);

            if (vProjectedPoint.HasValue)
            {
                // Distance along the piece over the length. For example, fUStart 0.3 with 2 / 10
                // gives 0.3 + 0.2 = 0.5.
                u = Math.Max(0f, Math.Min(1f, cur.fUStart + (float)Math.Sqrt(Vector3.DistanceSquared(vProjectedPoint.Value, m_avNumRep[iConeID]) / m_fLengthSqr)));
                
                //derzeitiger Gradient ermitteln:
                Vector3 vCurGrad = getGradient(m_core.Game.Player.getU());
                // The piece's chord direction serves as the tangent for the angle frame.
                vCurGrad = v;
                vCurGrad.Normalize();

                //Horizontales vRefVecRight bestimmen
                Vector3 vTemp = Vector3.Cross(vCurGrad, Vector3.Up);
                Vector3 vRefVecUp = Vector3.Cross(vTemp, vCurGrad);
                vTemp = Vector3.Cross(vCurGrad, vRefVecUp);
                vTemp.Normalize();

                Vector3 vWeltVec = vPos - vProjectedPoint.Value;
                vWeltVec.Normalize();

                float fDotRight = Vector3.Dot(vTemp, vWeltVec);
                
                // acos of the right component gives 0 to pi, and a position on the vRefVecUp side
                // maps to 2pi − a, matching GetSplinePosition, where 3pi/2 points along vUp. A
                // point straight along vRefVecUp gives acos(0) = pi/2, which becomes 3pi/2.
                a = (float)Math.Acos(fDotRight);

                //Entfernung in y Richtung bestimmen, um den Winkel Richtung -PI zu ermitteln
                fDotRight = Vector3.Dot(vRefVecUp, vWeltVec);

                if (fDotRight > 0)
                {
                    a = (float)(Math.PI * 2.0 - a);
                }
            }
            else
            {
                u = 0;
                a = 0;
            }
        }

        /// <summary>
        /// Slowly closes slime valves near vPos. Each call takes 0.001 from Open while vPos lies
        /// less than 2 units in front of the valve plane along its normal and Open is above 0; any
        /// point behind the plane also passes. Starting from 1, this takes about a thousand calls.
        /// </summary>
        public void SlimeValve(ref Vector3 vPos)
        {
            for (int i = 0; i < m_aValves.Count; i++)
            {
                if (m_aValves[i].IsSlime)
                {
                    if (Vector3.Dot(vPos, m_aValves[i].Normal) - Vector3.Dot(m_aValves[i].Pos, m_aValves[i].Normal) < 2 && 
                        m_aValves[i].Open > 0)
                    {
                        m_aValves[i].Open -= 0.001f;

                        if (m_aValves[i].Open < 0)
                        {
                            // A closing valve is clamped to 0, and the father of its source
                            // section marks that source as its blocked exit, so ChooseChild sends
                            // later choices to the other end.
                            m_aValves[i].Open = 0;
                            m_core.Game.VeinManager.GetVeinPart(m_aValves[i].SrcID).getFather().BlockedExit = m_aValves[i].SrcID;

                            // The partner valve, found by section ID and by its index in that
                            // section's list, opens fully and a sound plays. This happens once
                            // there is no second source or the second source's first valve is
                            // closed as well.
                            if (m_aValves[i].SrcID2 == -1 || m_core.Game.VeinManager.GetVeinPart(m_aValves[i].SrcID2).Valves[0].Open <= 0)
                            {
                                m_core.Game.VeinManager.GetVeinPart(m_aValves[i].PartnerID).Valves[m_aValves[i].PartnerValveID].Open = 1;

                                Snd.open.Play();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Berechnet die Größe des Radius (des aktuellen Querschnitts)
        /// </summary>
        /// <param name="u">Position auf der Röhre</param>
        /// <returns>Radius</returns>
        public float getHeight(float u)
        {
            return ((m_splineBorder.a * u + m_splineBorder.b) * u + m_splineBorder.c) * u + m_splineBorder.d;
        }
        /// <summary>
        /// Derivative of the radius with respect to u: 3a·u² + 2b·u + c.
        /// </summary>
        public float getHeightGradient(float u)
        {
            return ((3 * m_splineBorder.a * u + 2 * m_splineBorder.b) * u + m_splineBorder.c);
        }
        /// <summary>
        /// Centre point at u in Horner form; once ComputePolynomials has run, u 0 gives P1 and u 1
        /// gives P2.
        /// </summary>
        public Vector3 getCenter(float u)
        {
            return ((m_splineCenter.a * u + m_splineCenter.b) * u + m_splineCenter.c) * u + m_splineCenter.d;
        }
        /// <summary>
        /// Derivative of the centre with respect to u, not normalised: it is Grad1 at u 0 and Grad2
        /// at u 1, and its length scales with the section's size.
        /// </summary>
        public Vector3 getGradient(float u)
        {
            return (3 * m_splineCenter.a * u + 2 * m_splineCenter.b) * u + m_splineCenter.c;
        }
        #endregion

        #region Getter and Setter
        public Vector3 getP1()
        {
            return m_vP1;
        }
        public Vector3 getP2()
        {
            return m_vP2;
        }
        public float getR1()
        {
            return m_fRadius1;
        }
        public float getR2()
        {
            return m_fRadius2;
        }
        /// <summary>
        /// Called by the father's ComputeGradients; the value takes effect at the next
        /// ComputePolynomials.
        /// </summary>
        public void setGrad1(Vector3 vGrad)
        {
            m_vGrad1 = vGrad;
        }
        public void setGrad2(Vector3 vGrad)
        {
            m_vGrad2 = vGrad;
        }
        /// <summary>
        /// Called by the father's ComputeGradients; it sets the radius slope at u 0 for the next
        /// ComputePolynomials.
        /// </summary>
        public void setGradR1(float r)
        {
            m_fdRadius1 = r;
        }
        public void setGradR2(float r)
        {
            m_fdRadius2 = r;
        }
        /// <summary>
        /// No duplicate check; the child constructor calls this.
        /// </summary>
        public void attachSon(VeinPart v)
        {
            m_aChildren.Add(v);
        }
        public void attachTwin(VeinPart v)
        {
            m_aTwins.Add(v);
        }
        /// <summary>
        /// Changes only m_fLength, which is separate from the sampled m_fNumLength used by the ray
        /// and u methods.
        /// </summary>
        public void addLength(float f)
        {
            m_fLength += f;
        }
        public float getLength()
        {
            return m_fLength;
        }
        public int getFatherID()
        {
            return m_iFatherID;
        }
        /// <summary>
        /// First child's ID, or -1 when there are no children.
        /// </summary>
        public int getChildID()
        {
            if (m_aChildren.Count > 0)
            {
                return m_aChildren[0].getID();
            }
            return -1;
        }
        /// <summary>
        /// Null for a section made with the first constructor.
        /// </summary>
        public VeinPart getFather()
        {
            return m_father;
        }
        public List<VeinPart> getChildren()
        {
            return m_aChildren;
        }
        public List<VeinPart> getTwins()
        {
            return m_aTwins;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns the live list, so changes made through it affect this section.
        /// </summary>
        public List<VeinPart> Children
        {
            get { return m_aChildren; }
        }

        public List<VeinPart> Twins
        {
            get { return m_aTwins; }
        }

        public int getID()
        {
            return m_iID;
        }

        public bool Visible
        {
            get { return m_bVisible; }
            set { m_bVisible = value; }
        }

        public Vector3 Grad1
        {
            get { return m_vGrad1; }
            set { m_vGrad1 = value; }
        }

        public Vector3 Grad2
        {
            get { return m_vGrad2; }
            set { m_vGrad2 = value; }
        }

        public int LastHitCone
        {
            get { return m_iLastHitCone; }
        }

        /// <summary>
        /// Returns a default Cone when no piece has been hit.
        /// </summary>
        public Cone LastHitConeCone
        {
            get
            {
                if (m_iLastHitCone > -1)
                    return m_aCones[m_iLastHitCone];
                else
                    return new Cone();
            }
        }

        public Vector3 LastHitConeStart
        {
            get
            {
                // Piece i runs from sample i to sample i+1.
                if (m_iLastHitCone > -1)
                    return m_avNumRep[m_iLastHitCone];
                else
                    return Vector3.Zero;
            }
        }

        public VeinPart LastHitVein
        {
            get { return m_lastHitVein; }
        }

        public Entity FirstHitEntity
        {
            get { return m_firstHitEntity; }
        }

        public List<Entity> Entities
        {
            get { return m_aEntities; }
        }

        public List<SpawnHole> SpawnHoles
        {
            get { return m_aSpawnHoles; }
        }

        public List<Valve> Valves
        {
            get { return m_aValves; }
        }
        
        public int BlockedExit
        {
            get 
            { 
                return m_iBlockedExit; 
            }
            set 
            { 
                m_iBlockedExit = value; 
            }
        }
        #endregion
    }
}
