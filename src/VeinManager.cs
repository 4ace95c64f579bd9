/*
 * Builds, textures and draws a branching network of tube-shaped vein parts, and each frame decides
 * which parts can be seen from the player's position. The constructor lays out a fixed tree of
 * spline parts and computes their curves. Initialize then attaches objectives, valves and spawn
 * holes before computeVertices turns every part into rings of vertices, index lists and extra
 * connection meshes where a part overlaps its twin. Spawn holes must exist before computeVertices
 * runs, because the mesh is dented around them. Update walks from the player's part back through
 * fathers and forward through children and twins, narrowing a view cone at each step to set the
 * Visible flags that Draw uses. The remaining methods pass spline queries on by part ID, edit
 * single vertices in place (SetVertexTexCoordByID) and search the tree for a route (FindPath).
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Inject
{
    /// <summary>
    /// As a DrawableGameComponent it gets Initialize once, then Update and Draw every frame. Every
    /// per-part array below is indexed by a part's ID, which is the slot the AddVeinPart overloads
    /// store the part in, because they pass m_iActiveSplines both as the ID and as the array index.
    /// </summary>
    public class VeinManager : DrawableGameComponent
    {
        private const int CONNECTIONVERTICES = 100;

        /// <summary>
        /// Added to the view-cone limit in both visibility tests in Update; at 0.0 it widens
        /// nothing.
        /// </summary>
        public static readonly float GLOBALPORTALOFFSET = 0.0f;

        private GSGame m_game;
        private Core m_core;

        /// <summary>
        /// Has m_iNumSplines slots that are filled in order, so only the first m_iActiveSplines
        /// entries are set.
        /// </summary>
        private VeinPart[]                                m_aVeinParts;                //alle VeinParts
        /// <summary>
        /// Holds m_iParts centre points per spline, laid out spline after spline, so spline s, ring
        /// i sits at s * m_iParts + i. The ring vertices are offset from these centres.
        /// </summary>
        private VertexPositionColor[]                     m_aVertices;                //die Mittelpunkte der Splines, aus denen die Vertex-Punkte errechnet werden


        /// <summary>
        /// For each spline, m_iParts rings of m_iRounds vertices. The vertex at ring i, position j
        /// on the ring has index i * m_iRounds + j.
        /// </summary>
        private VeinVertex[][]         m_aVeinVertices;        //Die Punkte, die das Mesh einer einzelnen SUBDIVSPLINE bilden
        /// <summary>
        /// Six indices (two triangles) per vertex slot, written at that slot's index times six.
        /// Slots that stay zero form degenerate triangles that draw nothing.
        /// </summary>
        private int[][]                m_aVeinIndices;                //Die Indizes des Meshes
        /// <summary>
        /// One buffer per spline, filled at the end of computeVertices. SetVertexTexCoordByID later
        /// rewrites single vertices in it.
        /// </summary>
        private VertexBuffer[]          m_avbVein;                //Der VertexBuffer
        private IndexBuffer[]          m_aibVein;                //Der IndexBuffer

        private VertexBuffer[] m_avbVeinConnect;        //Die Verbindungsstücke auf Vertexbufferbasis.
        private IndexBuffer[] m_aibVeinConnect;
        /// <summary>
        /// Built once from VeinVertex.VertexElements and set on the device before each vein draw.
        /// </summary>
        private VertexDeclaration m_vertexDeclaration;

        /// <summary>
        /// computeVertices divides the ring index along the vein by this, so U grows by 0.2 per
        /// ring and the texture repeats every five rings.
        /// </summary>
        public static readonly float TEX_U_FACTOR = 5.0f;        //Wie oft sich die Textur um die Achse wiederholt
        /// <summary>
        /// computeVertices divides the position around the ring by this; with 36 segments V runs
        /// from 0 to 3, so the texture repeats three times around the tube.
        /// </summary>
        public static readonly float TEX_V_FACTOR = 12.0f;  //Wie oft sich die Textur auf der Achse wiederholt, damit das Verhältnis gleich bleibt
        /// <summary>
        /// Capacity of m_aVeinParts, which getNumSplines returns; it is not the number of parts
        /// actually built.
        /// </summary>
        private int m_iNumSplines;
        /// <summary>
        /// Number of parts built so far, which is also the next free slot and ID; AddVeinPart
        /// increments it after storing each part.
        /// </summary>
        private int m_iActiveSplines;

        #region -- Culling ---------------------

        //Um beim Culling nicht grundlos bereits gezeichnete Polys oder Teile der Verbindungsstücke neuzuzeichnen
        private bool[][]       m_abMarked2;
        /// <summary>
        /// m_abMarked flags tube vertices that lie inside a twin part, and quads touching any of
        /// them get no triangles. m_abMarked2, declared above, flags vertices copied into
        /// connection meshes; SetVertexTexCoordByID refuses to edit those.
        /// </summary>
        private bool[][]       m_abMarked;

        //im Array sind am Anfang die bereits schon erzeugten vertices
        private VeinVertex[][] m_aConnectionVerticesB;
        /// <summary>
        /// Connection meshes per spline in a B set and a T set. Each array begins with copies of
        /// the tube vertices along one seam (alStart for B, alEnd for T) and half of the bridge
        /// vertices, followed by the generated middle vertices. Entries stay null for splines with
        /// no recorded overlap.
        /// </summary>
        private VeinVertex[][] m_aConnectionVerticesT;
        /// <summary>
        /// Sized (number of overlap u values) * r + 3 and filled three indices per triangle,
        /// fanning middle vertices to seam vertices.
        /// </summary>
        private int[][] m_aConnectionIndicesB;
        private int[][] m_aConnectionIndicesT;
        /// <summary>
        /// Index of the first generated middle vertex in the B and T connection arrays. Everything
        /// before it is a copied seam or bridge vertex; the twin alignment step starts copying from
        /// here.
        /// </summary>
        private int[] m_aiFirstMiddleVertexB;
        private int[] m_aiFirstMiddleVertexT;
        /// <summary>
        /// Set by Update to the view-cone angle plus the opening's angle when the walk back through
        /// fathers stops at a part that fails the test.
        /// </summary>
        public float angleOfDeath;

        /// <summary>
        /// Rings per spline, (int)(1 / h) + 2; with h = 0.1 this is 12.
        /// </summary>
        private int m_iParts;
        /// <summary>
        /// Vertices per ring, r + 1. The last one has angle 2π and so sits where the first sits,
        /// giving the texture its own seam vertex; with r = 36 this is 37.
        /// </summary>
        private int m_iRounds;

        /// <summary>
        /// Parts kept by name so that Initialize can attach objectives, valves and spawn holes to
        /// them.
        /// </summary>
        VeinPart deadend1, toDeadend1,firstWay, start, realstart, doorToHeart, slime1, slime2, greatBattle1;
        /// <summary>
        /// Valve indices returned by AddValve, read back by IsValveClosed.
        /// </summary>
        int valve1ID, valve2ID, valve3ID;
        #endregion

        /// <summary>
        /// Spline 0 is the first part the constructor builds, so this puts the player back on the
        /// starting part.
        /// </summary>
        public void ResetPlayer()
        {
            m_game.Player.Spline = 0;
        }

        #region -- Culling state ---------------------
        /// <summary>
        /// ID of the player's part, or of the farthest father that passed the last visibility test
        /// in Update. It is exposed through LastVisibleID.
        /// </summary>
        private int m_iLastVisibleVeinPartID;
        #endregion

        #region -- CTor ---------------------

        /// <summary>
        /// Builds the whole layout in array order, then computes gradients for every part in one
        /// pass before any polynomials. This way every ComputePolynomials call runs only after all
        /// gradients exist.
        /// </summary>
        public VeinManager(Core core)
            : base((Microsoft.Xna.Framework.Game)core)
        {
            m_core = core;
            m_game = core.Game;
            // The layout below fills 51 of these 55 slots. A 56th AddVeinPart call would index
            // past the array and throw IndexOutOfRangeException.
            m_iNumSplines = 55;
            m_iActiveSplines = 0;
            m_iLastVisibleVeinPartID = 0;

            m_aVeinParts = new VeinPart[m_iNumSplines];
            // Needs the graphics device, so the component must be built after the device exists.
            m_vertexDeclaration = new VertexDeclaration(core.GraphicsDevice, VeinVertex.VertexElements);

            #region --------------DEFINE all the vein parts--------------------------------
            
            // The only part given both endpoints and two radii (3 at each end); every later part
            // chains onto a father.
            realstart = AddVeinPart(new Vector3(-90.0f, 7.0f, -18.0f), new Vector3(-70.0f, 4.0f, -8.0f),3, 3);
            AddVeinPart(new Vector3(-50.0f, 6.0f, -6.0f), 3f);
            AddVeinPart(new Vector3(-30.0f, 4.0f, -3.0f), 3f);
            AddVeinPart(new Vector3(-10.0f, 4.0f, 0f), 3f);
            // start gets two children: toDeadend1 and firstWay both name it as their father, so
            // the vein forks here.
            start = AddVeinPart(new Vector3(10.0f, 4.0f, 0f), 3f);
            
            // Passing start explicitly makes this a second branch instead of continuing the part
            // built just before.
            toDeadend1 = AddVeinPart(start, new Vector3(30.0f, 4.0f, -5.0f), 3f);
            AddVeinPart(new Vector3(50.0f, 4.0f, -10.0f), 3f);
            // Radius 1 narrows this part to the blocked end that the first objective and valve
            // refer to.
            deadend1 = AddVeinPart(new Vector3(60.0f, 4.0f, -10.0f), 1f);
            AddVeinPart(new Vector3(70.0f, 4.0f, 0f), 2f);

            //--------------Way after Deadend1-------------------------
            firstWay = AddVeinPart(start, new Vector3(30.0f, 4.0f, 5.0f), 3f);
            // Continues from firstWay, the other child of start.
            AddVeinPart(new Vector3(50.0f, 4.0f, 10.0f), 3f);
            AddVeinPart(new Vector3(80.0f, -20f, 30.0f), 3f);
            // Radii of 10 to 12 widen the tube into a chamber, the last piece of which is
            // greatBattle1 where Initialize places two spawn holes.
            AddVeinPart(new Vector3(100.0f, -23f, 40.0f), 10f);
            AddVeinPart(new Vector3(120.0f, -23f, 52.0f), 11.0f);
            greatBattle1 = AddVeinPart(new Vector3(140.0f, -22f, 63.0f), 12.0f);
            AddVeinPart(new Vector3(160.0f, -20.0f, 70f), 4f);
            AddVeinPart(new Vector3(180.0f, -10.0f, 90.0f), 3f);
            AddVeinPart(new Vector3(200.0f, -8.0f, 92.0f), 3f);
            AddVeinPart(new Vector3(220.0f, -10.0f, 93f), 1.5f);
            AddVeinPart(new Vector3(240.0f, -16f, 94f), 3f);
            AddVeinPart(new Vector3(260.0f, -18f, 97f), 3f);
            AddVeinPart(new Vector3(280.0f, -18f, 95f), 4f);
            AddVeinPart(new Vector3(300.0f, -18f, 85f), 4f);
            AddVeinPart(new Vector3(320.0f, -18f, 80f), 5f);
            AddVeinPart(new Vector3(340.0f, -18f, 75f), 6f);
            AddVeinPart(new Vector3(360.0f, -15f, 70f), 6f);
            AddVeinPart(new Vector3(380.0f, -16f, 60f), 5f);
            AddVeinPart(new Vector3(400.0f, -16f, 30f), 3f);
            AddVeinPart(new Vector3(420.0f, -11f, 10f), 2f);
            // part1 is named again further down to start a second branch, so it gets two children.
            VeinPart part1 = AddVeinPart(new Vector3(440.0f, -11f, 0), 3f);
            // First child of part1. The next call takes this part as its father by default, so
            // doorToHeart continues this branch.
            AddVeinPart(part1, new Vector3(460.0f, -11f, -20.0f), 3f);

            //heart-way, opened by the slime valves
            doorToHeart = AddVeinPart(new Vector3(480, -11.0f, -40.0f), 3f);
            AddVeinPart(new Vector3(500.0f, 0f, -45.0f), 2f);
            AddVeinPart(new Vector3(520.0f , 1f, -50f), 4f);
            AddVeinPart(new Vector3(540, 0f, -70f),9f);
            AddVeinPart(new Vector3(560.0f , 0f , -90), 12f);
            AddVeinPart(new Vector3(580.0f , 0f, -110.0f), 12f);
            AddVeinPart(new Vector3(600.0f, 0f, -130.0f), 7f);
            AddVeinPart(new Vector3(620.0f, 0f, -135f), 3f);
            AddVeinPart(new Vector3(640.0f, 0f, -135f), 3f);
            AddVeinPart(new Vector3(660.0f, 10f , -135f), 2f);
            AddVeinPart(new Vector3(680.0f, 20f, -140f), 2f);
            
            //continue with the other branch
            AddVeinPart(part1, new Vector3(460.0f, -11f, 20.0f), 3f);
            // Continues the second child of part1 toward the fork at part2.
            AddVeinPart(new Vector3(480.0f, -11f, 40.0f), 3f);
            // part2 forks into two short branches that start slime1 and slime2. Each narrows to
            // radius 1, and their valves open the heart path.
            VeinPart part2 = AddVeinPart(new Vector3(510.0f, -11f, 0), 3f);
            AddVeinPart(part2, new Vector3(520.0f, -11f, -10), 3f);
            slime1 = AddVeinPart(new Vector3(540.0f, -11f, -20f), 1f);
            AddVeinPart(new Vector3(560.0f , -13f, -30), 1f);
            AddVeinPart(part2, new Vector3(520.0f, -11f, 10), 3f);
            slime2 = AddVeinPart(new Vector3(540.0f, -11f, 20f),1f);
            AddVeinPart(new Vector3(560.0f, -13f, 30), 1f);
            #endregion

            // Gradients for every built part come first, and only after that the polynomials in
            // the next loop.
            for (int i = 0; i < m_iActiveSplines; i++)
            {
                m_aVeinParts[i].ComputeGradients();
            }

            for (int i = 0; i < m_iActiveSplines; i++)
            {
                m_aVeinParts[i].ComputePolynomials();
            }

        }

        /// <summary>
        /// vDir is normalised first, so the new end lies exactly 20 units from the father's
        /// getP2(). For example, vDir (3, 0, 4) puts the end at father.getP2() + (12, 0, 16).
        /// </summary>
        private VeinPart AVein(VeinPart father, Vector3 vDir,float fRadius)
        {
            vDir.Normalize();
            m_aVeinParts[m_iActiveSplines] = new VeinPart(m_core, m_iActiveSplines, father, father.getP2() + vDir*20.0f,fRadius);
            m_iActiveSplines++;
            return m_aVeinParts[m_iActiveSplines - 1];
        }

        /// <summary>
        /// Root part with no father, given both endpoints and a radius at each end. The slot index
        /// doubles as its ID.
        /// </summary>
        private VeinPart AddVeinPart(Vector3 vStart, Vector3 vEnd, float fRadius1,float fRadius2)
        {
            m_aVeinParts[m_iActiveSplines] = new VeinPart(m_core, m_iActiveSplines, vStart,fRadius1, vEnd, fRadius2);
            m_iActiveSplines++;
            return m_aVeinParts[m_iActiveSplines - 1];
        }

        /// <summary>
        /// Builds a part whose father is passed in, which is how forks are made. It is stored in
        /// the next free slot, and that slot number becomes its ID.
        /// </summary>
        public VeinPart AddVeinPart(VeinPart father,Vector3 vEnd, float fRadius)
        {
            m_aVeinParts[m_iActiveSplines] = new VeinPart(m_core, m_iActiveSplines, father, vEnd,fRadius);
            m_iActiveSplines++;
            return m_aVeinParts[m_iActiveSplines - 1];
        }

        /// <summary>
        /// Uses the part in the slot just before as father. Called before any part exists, it reads
        /// slot -1 and throws IndexOutOfRangeException.
        /// </summary>
        public VeinPart AddVeinPart(Vector3 vEnd, float fRadius)
        {
            m_aVeinParts[m_iActiveSplines] = new VeinPart(m_core, m_iActiveSplines, m_aVeinParts[m_iActiveSplines - 1], vEnd,fRadius);
            m_iActiveSplines++;
            return m_aVeinParts[m_iActiveSplines - 1];
        }
        #endregion

        #region -- Initialize ---------------------

        /// <summary>
        /// Order matters: the named parts from the constructor must exist, spawn holes must be
        /// added before computeVertices dents the mesh around them, and base.Initialize runs last.
        /// </summary>
        public override void Initialize()
        {
            #region ------- Add to ObjectiveManager ---------------------

            // Objectives are tied to the named parts with the values and messages given here; "\n"
            // in the messages breaks lines.
            m_game.ObjectiveManager.AddObjective(deadend1, 0.7f, firstWay,0.0f, "A thrombus is blocking the vein. \n Close the smaller vein with your slime gun(F) \n to redirect the blood stream!", "The blood clot has been pulled away. Proceed.", 200.0f);
            m_game.ObjectiveManager.AddObjective(doorToHeart, 1.0f, doorToHeart, 0.0f,  "You're very close to the heart now!\nClose the two smaller veins to open the path!", "The path is open. Now finish the job and blow up the heart!", 400.0f);

            #endregion

            #region ------- Add Valves ---------------------

            // A valve on realstart at u = 0, with no linked parts (null, null, -1).
            realstart.AddValve(0f, 0.0f, true, false, null, null, -1);

            // The index of firstWay's valve is passed as the last argument to deadend1's valve,
            // together with toDeadend1 and firstWay, which links the two valves.
            int tmpWay = firstWay.AddValve(1.0f, 0.0f, true, false, null, null, -1);
            valve1ID = deadend1.AddValve(0.7f, 1f, false, true, toDeadend1, firstWay, tmpWay);

            // doorToHeart's valve index tmpHeart is given to both slime valves. Each slime valve
            // lists its own part first and the other slime part second.
            int tmpHeart = doorToHeart.AddValve(1.0f, 0.0f, true, false, null, null, -1);
            valve2ID = slime1.AddValve(0.9f, 1f, false, true, slime1, slime2, doorToHeart, tmpHeart);
            valve3ID = slime2.AddValve(0.9f, 1f, false, true, slime2, slime1, doorToHeart, tmpHeart);
            #endregion

            #region ------- Add Spawner ---------------------
            // Both holes sit on greatBattle1 and use EntityType.ImmuneCell. computeVertices reads
            // them to dent the tube around each hole.
            greatBattle1.AddSpawnHole(0.5f, 0.5f, 500, 3f, EntityType.ImmuneCell);
            greatBattle1.AddSpawnHole(0.4f, 3.5f, 500, 3f, EntityType.ImmuneCell);

            #endregion

            // A step of 0.1 and 36 segments give 12 rings of 37 vertices, that is 444 vertices and
            // 2664 indices per spline.
            computeVertices(m_iActiveSplines, 0.1f, 36);
            base.Initialize();
        }

        /// <summary>
        /// Ids 0, 1 and 2 map to deadend1's, slime1's and slime2's stored valves. A valve counts as
        /// closed only when Open is exactly 0, and any other id returns false.
        /// </summary>
        public bool IsValveClosed(int id)
        {
            switch (id)
            {
                case 0: return (deadend1.Valves[valve1ID].Open == 0);
                case 1: return (slime1.Valves[valve2ID].Open == 0);
                case 2: return (slime2.Valves[valve3ID].Open == 0);
            }
            return false;
        }
        #endregion

        #region -- Compute Vertices ---------------------
        
        /// <summary>
        /// For each spline, one ring of r + 1 vertices is placed around the centre at each of
        /// m_iParts u values, with radius getHeight(u), in a frame built from the gradient and
        /// Vector3.Up. While placing them it adds to each part's length, dents spawn holes and
        /// marks vertices lying inside a twin, recording where those marked runs start and end.
        /// Then it builds indices that skip marked quads, builds B and T connection meshes for
        /// splines that have an overlap, aligns them with the twin's, and uploads each spline's
        /// buffers.
        /// </summary>
        public void computeVertices(int iPolynomials, float h, int r)
        {
            float u = 0.0f;
            float d;
            int rOld = -1;

            // u starts at 0 and steps by h, and values past 1 are clamped, so the final ring sits
            // at u = 1.
            this.m_iParts = (int)(1.0f / h) + 2;
            this.m_iRounds = r + 1;
            // Sized for every spline's centres, using the layout spline * m_iParts + ring.
            this.m_aVertices = new VertexPositionColor[this.m_iParts * iPolynomials];
            this.m_aVeinVertices = new VeinVertex[iPolynomials][];
            this.m_aVeinIndices = new int[iPolynomials][];
            this.m_abMarked = new bool[iPolynomials][];
            this.m_abMarked2 = new bool[iPolynomials][];
            // Per-spline scratch lists. alStart/alEnd collect seam vertex indices where overlap
            // runs begin and end, alConnectionU/alConnection2U the u of each such step,
            // alSubdivUpper/alSubdivUpper2 how many extra seam vertices each step adds, and
            // alConnection the bridge vertices on the ring after the last step.
            List<int>[] alStart = new List<int>[iPolynomials];
            List<int>[] alEnd = new List<int>[iPolynomials];
            List<int>[] alConnection = new List<int>[iPolynomials];
            List<float>[] alConnectionU = new List<float>[iPolynomials];
            List<int>[] alSubdivUpper = new List<int>[iPolynomials];
            List<float>[] alConnection2U = new List<float>[iPolynomials];
            List<int>[] alSubdivUpper2 = new List<int>[iPolynomials];
            this.m_aConnectionVerticesT = new VeinVertex[iPolynomials][];
            this.m_aConnectionVerticesB = new VeinVertex[iPolynomials][];
            this.m_aConnectionIndicesB = new int[iPolynomials][];
            this.m_aConnectionIndicesT = new int[iPolynomials][];
            this.m_aiFirstMiddleVertexB = new int[iPolynomials];
            this.m_aiFirstMiddleVertexT = new int[iPolynomials];
            this.m_aibVein = new IndexBuffer[iPolynomials];
            this.m_avbVein = new VertexBuffer[iPolynomials];

            #region -- Initialization of vertices and marked-lists
            // Every spline gets arrays and GPU buffers of the same fixed size, m_iParts * (r + 1)
            // vertices and six times as many indices.
            for (int i = 0; i < iPolynomials; i++)
            {
                this.m_aVeinVertices[i] = new VeinVertex[this.m_iParts * (r + 1)];
                this.m_aVeinIndices[i] = new int[this.m_iParts * (r + 1) * 6];
                // WriteOnly buffers cannot be read back, which is why the CPU arrays are kept for
                // the later per-vertex SetData calls.
                this.m_avbVein[i] = new VertexBuffer(m_core.GraphicsDevice, this.m_iParts * (r + 1) * VeinVertex.SizeInBytes, BufferUsage.WriteOnly);
                this.m_aibVein[i] = new IndexBuffer(m_core.GraphicsDevice, typeof(int), this.m_iParts * (r + 1) * 6, BufferUsage.WriteOnly);
                alStart[i] = new List<int>();
                alEnd[i] = new List<int>();
                alConnection[i] = new List<int>();
                alConnectionU[i] = new List<float>();
                alSubdivUpper[i] = new List<int>();
                alConnection2U[i] = new List<float>();
                alSubdivUpper2[i] = new List<int>();
                this.m_abMarked[i] = new bool[this.m_iParts * (r + 1)];
                this.m_abMarked2[i] = new bool[this.m_iParts * (r + 1)];
                for (int j = 0; j < this.m_iParts * (r + 1); j++)
                {
                    this.m_abMarked[i][j] = false;
                }
            }
            #endregion

            // iTop/iTopRing remember the ring position and ring where the last overlap run began;
            // iTop2/iTop2Ring remember where the last run ended. They restart at -1 for each
            // spline.
            for (int iSpline = 0; iSpline < iPolynomials; iSpline++)
            {
                u = 0.0f;
                int iTop = -1;
                int iTop2 = -1;
                int iTopRing = -1;
                int iTop2Ring = -1;

                for (int i = 0; i < this.m_iParts; i++)
                {
                    // Clamping keeps every centre query inside the spline's 0 to 1 range.
                    if (u > 1f)
                    {
                        u = 1f;
                    }
                    this.m_aVertices[iSpline * this.m_iParts + i].Position = this.m_aVeinParts[iSpline].getCenter(u);
                    d = this.m_aVeinParts[iSpline].getHeight(u);
                    if (iSpline == 0)
                    {
                        this.m_aVertices[i].Color = Color.Yellow;
                    }
                    else
                    {
                        this.m_aVertices[i].Color = Color.Red;
                    }
                    // For every ring after the first, the curve from u - h to u is cut into 30
                    // straight pieces whose lengths are added to the part's length. With h = 0.1
                    // each piece spans about 0.0033 in u.
                    if (i != 0)
                    {
                        for (int k = 0; k < 30; k++)
                        {
                            this.m_aVeinParts[iSpline].addLength(Vector3.Distance(this.m_aVeinParts[iSpline].getCenter(u - (float)(k + 1) * h / 30f), this.m_aVeinParts[iSpline].getCenter(u - (float)k * h / 30f)));
                        }
                    }
                    // The frame uses the gradient as its Z axis, a horizontal side vector as X and
                    // their cross product as Y. A gradient parallel to Vector3.Up makes the first
                    // cross product zero, so the path must never run straight up or down.
                    Vector3 gradient = this.m_aVeinParts[iSpline].getGradient(u);
                    gradient.Normalize();
                    Vector3 crossGrad1 = Vector3.Cross(gradient, Vector3.Up);
                    crossGrad1.Normalize();
                    Vector3 vGradientNormal = Vector3.Cross(crossGrad1, gradient);
                    // The rows of m send local X, Y and Z to crossGrad1, vGradientNormal and
                    // gradient, so a circle in the local XY plane lies across the vein.
                    Matrix m = new Matrix(crossGrad1.X, crossGrad1.Y, crossGrad1.Z, 0f, 
                    vGradientNormal.X, vGradientNormal.Y, vGradientNormal.Z, 0f, 
                    gradient.X, gradient.Y, gradient.Z, 0f, 
                    0, 0, 0, 1);

                    // Reset for each ring, so an overlap run cannot carry over from one ring to
                    // the next.
                    rOld = -1;
                    for (int j = 0; j < r + 1; j++)
                    {
                        int iVertexNumber = i * (r + 1) + j;
                        // Steps of 2π / r, 10 degrees for r = 36. The final j = r lands on 2π, the
                        // same place as j = 0.
                        float fPhi = (float)j * MathHelper.TwoPi / (float)r;
                        // Vector3.Right is rotated about Z and then into the vein's frame, giving
                        // a unit direction across the gradient.
                        Vector3 vTemp = Vector3.Transform(Vector3.Right, Matrix.CreateRotationZ(fPhi) * m);
                        vTemp.Normalize();
                        vTemp *= d;

                        Vector3 vTemp2 = vTemp;
                        this.m_aVeinVertices[iSpline][iVertexNumber].Position = this.m_aVertices[iSpline * this.m_iParts + i].Position;
                        this.m_aVeinVertices[iSpline][iVertexNumber].Position += vTemp2;

                        // Unit direction from the vertex toward the axis. It is used for the
                        // spawn-hole dent and for the normal.
                        Vector3 vNormToCenter = this.m_aVertices[iSpline * this.m_iParts + i].Position - m_aVeinVertices[iSpline][iVertexNumber].Position;
                        vNormToCenter.Normalize();

                        //spawn holes
                        List<SpawnHole> aSH = m_aVeinParts[iSpline].SpawnHoles;
                        // A vertex within the hole's size is pushed outward by size * cos(π/2 *
                        // dist / SizeSqr), with dist a squared distance. For SizeSqr 9 and dist
                        // 4.5 that is 3 * cos(π/4), about 2.12 units. The push falls to 0 at the
                        // rim.
                        for (int k = 0; k < aSH.Count;k++)
                        {
                            float dist = Vector3.DistanceSquared(m_aVeinVertices[iSpline][iVertexNumber].Position, aSH[k].Pos);
                            if (dist < aSH[k].SizeSqr)
                            {
                                m_aVeinVertices[iSpline][iVertexNumber].Position -= (float)Math.Sqrt(aSH[k].SizeSqr) * vNormToCenter * (float)Math.Cos((Math.PI / 2) * dist / aSH[k].SizeSqr);
                            }
                        }

                        // Tilting the gradient by the radius change keeps the normal at right
                        // angles to a widening or narrowing wall.
                        Vector3 gradient2 = m_aVeinParts[iSpline].getGradient(u) - (vNormToCenter * m_aVeinParts[iSpline].getHeightGradient(u));
                        gradient2.Normalize();
                        Vector3 vTangent = Vector3.Cross(gradient2, vNormToCenter);
                        // Expanding the cross products gives the inward direction minus its part
                        // along gradient2, so normals point toward the axis, as seen from inside
                        // the tube.
                        Vector3 vNormal = Vector3.Cross(vTangent, gradient2);
                        float fTexX = (float)(j % 12) / 6.0f;
                        float fTexY = (float)(i % 2) / 1.000f;
                        if (fTexX > 1.0001f)
                        {
                            fTexX = Math.Abs(2 - fTexX);
                        }
                        if (fTexY > 1.0001f)
                        {
                            fTexY = Math.Abs(2 - fTexY);
                        }
                        this.m_aVeinVertices[iSpline][iVertexNumber].Normal = vNormal;
                        // Stores the ring's normalised gradient as tangent, not the tilted
                        // gradient2.
                        this.m_aVeinVertices[iSpline][iVertexNumber].Tangent = gradient;
                        // Z is left at 0 here. Seam vertices get -1 later, and
                        // SetVertexTexCoordByID writes other values into it.
                        m_aVeinVertices[iSpline][iVertexNumber].TexCoord = new Vector3(i / TEX_U_FACTOR, j / TEX_V_FACTOR, 0);
                        this.m_aVeinVertices[iSpline][iVertexNumber].Center = this.m_aVertices[iSpline * this.m_iParts + i].Position;

                        int iTwin = -1;
                        bool bCorrTwinCol = false;
                        // TestTwinCollision returns a twin's ID (>= 0) when the vertex lies inside
                        // that twin. The hit only counts where the two centres are more than 0.1
                        // apart, so near the fork, where the axes still meet, nothing is cut.
                        if ((iTwin = this.m_aVeinParts[iSpline].TestTwinCollision(this.m_aVeinVertices[iSpline][iVertexNumber].Position, u, d)) >= 0)
                        {
                            Vector3 vCenter2 = this.m_aVeinParts[iTwin].getCenter(u);

                            if (Vector3.Distance(m_aVertices[iSpline * m_iParts + i].Position, vCenter2) > 0.1f)
                            {
                                bCorrTwinCol = true;
                            }
                        }
                        if (bCorrTwinCol)
                        {
                            m_abMarked[iSpline][iVertexNumber] = true;

                            // A run of marked vertices begins on this ring when the vertex before
                            // it is unmarked and j lies strictly between 0 and r.
                            if (!m_abMarked[iSpline][iVertexNumber - 1] && j > 0 && j < r)
                            {
                                // The first run start on a spline seeds the seam with the vertex
                                // before it on the previous ring and on this ring, at u - h, with
                                // no subdivision.
                                if (alStart[iSpline].Count == 0)
                                {
                                    alStart[iSpline].Add((i - 1) * (r + 1) + j - 1);
                                    alConnectionU[iSpline].Add(u - h);
                                    alSubdivUpper[iSpline].Add(0);
                                    alStart[iSpline].Add(iVertexNumber - 1);
                                }
                                //beginn der Überschneidung
                                alConnectionU[iSpline].Add(u);
                                // If an earlier ring began its run at iTop, the vertices from iTop
                                // to j - 1 on this ring join the seam, and their count less one is
                                // recorded. For example, iTop 10 and j 13 add positions 10, 11 and
                                // 12 and record 2.
                                if (iTop != -1)
                                {
                                    for (int iTemp = iTop; iTemp <= j - 1; iTemp++)
                                    {
                                        alStart[iSpline].Add(i * (r + 1) + iTemp);
                                    }
                                    alSubdivUpper[iSpline].Add(j - 1 - iTop);
                                }
                                else
                                {
                                    alSubdivUpper[iSpline].Add(0);
                                }
                                // Remembers this start for the next ring's seam step.
                                iTop = j - 1;
                                iTopRing = i;
                            }
                            // rOld = 0 means "inside a run", so the next unmarked vertex on this
                            // ring closes it in the branch below.
                            rOld = 0;
                        }
                        else if (rOld == 0)
                        {
                            //ende eines Bereichs
                            if (alEnd[iSpline].Count == 0)
                            {
                                // Mirrors the start handling for the end seam, seeding from the
                                // previous ring on the first end, then walking down from iTop2 to
                                // j.
                                alEnd[iSpline].Add((i - 1) * (r + 1) + j);
                                alConnection2U[iSpline].Add(u - h);
                                alSubdivUpper2[iSpline].Add(0);
                                alEnd[iSpline].Add(iVertexNumber);
                            }
                            alConnection2U[iSpline].Add(u);
                            if (iTop2 != -1)
                            {
                                for (int iTemp2 = iTop2; iTemp2 >= j; iTemp2--)
                                {
                                    alEnd[iSpline].Add(i * (r + 1) + iTemp2);
                                }
                                alSubdivUpper2[iSpline].Add(iTop2 - j);
                            }
                            else
                            {
                                alSubdivUpper2[iSpline].Add(0);
                            }
                            // Ends the run and remembers where it ended.
                            rOld = -1;
                            iTop2 = j;
                            iTop2Ring = i;
                        }
                    }
                    u += h;
                }

                // When the last start and the last end fall on the same ring, the bridge vertices
                // are taken from the following ring between those positions. If iTop > iTop2 it
                // wraps past the ring's end: with r = 36, iTop 30 and iTop2 4 give positions 30 to
                // 36, then 0 to 4, for 12 entries.
                if (iTop2 != -1 && iTop != -1 && iTopRing == iTop2Ring)
                {
                    iTop2Ring = iTop2Ring + 1;
                    if (iTop > iTop2)
                    {
                        for (int j = iTop; j < r + 1; j++)
                        {
                            alConnection[iSpline].Add(iTop2Ring * (r + 1) + j);
                        }
                        for (int j = 0; j <= iTop2; j++)
                        {
                            alConnection[iSpline].Add(iTop2Ring * (r + 1) + j);
                        }
                    }
                    else
                    {
                        for (int j = iTop; j <= iTop2; j++)
                        {
                            alConnection[iSpline].Add(iTop2Ring * (r + 1) + j);
                        }
                    }
                }
            }


            //##### Culling
            for (int iSpline = 0; iSpline < iPolynomials; iSpline++)
            {
                // Between each pair of neighbouring rings, r quads get two triangles each, stored
                // at the lower-ring vertex's slot. A quad with any corner in m_abMarked is left
                // out, which opens the hole where the twin passes through.
                for (int i = 0; i < this.m_iParts; i++)
                {
                    if (i != 0)
                    {
                        for (int j = 0; j < r; j++)
                        {
                            int iFirstRow = (i - 1) * (r + 1) + j;
                            int iSecondRow = i * (r + 1) + j;
                            // The next vertex round the ring. Since j < r this is at most j + 1 =
                            // r, the duplicate seam vertex.
                            int iTemp = i * (r + 1) + (j + 1) % (r + 1);
                            int iTemp2 = (i - 1) * (r + 1) + j;
                            int iTemp3 = (i - 1) * (r + 1) + (j + 1) % (r + 1);
                            
                            //CULLING
                            if (!this.m_abMarked[iSpline][iSecondRow] && !this.m_abMarked[iSpline][iTemp] && !this.m_abMarked[iSpline][iTemp2] && !this.m_abMarked[iSpline][iTemp3])
                            {
                                this.m_aVeinIndices[iSpline][iFirstRow * 6 + 0] = iSecondRow;       
                                this.m_aVeinIndices[iSpline][iFirstRow * 6 + 1] = iTemp;            
                                this.m_aVeinIndices[iSpline][iFirstRow * 6 + 2] = iTemp2;           
                                //
                                this.m_aVeinIndices[iSpline][iFirstRow * 6 + 3] = iTemp;            
                                this.m_aVeinIndices[iSpline][iFirstRow * 6 + 4] = iTemp3;           
                                this.m_aVeinIndices[iSpline][iFirstRow * 6 + 5] = iTemp2;           
                            }
                        }
                    }
                }
            }
            // End of CULLING code


            #region ------------------ Connection Code ------------------------
            for (int iSpline = 0; iSpline < iPolynomials; iSpline++)
            {
                // Connection meshes are built only for splines where an overlap run began.
                if (alConnectionU[iSpline].Count != 0)
                {
                    // Bisection for the u at which the twin plane's distance from the centre
                    // equals the radius; the bridge vertices are spread up to this value.
                    float LastU = GetLastU(iSpline, 1, 0);

                    // pc is 1 when the bridge count is odd. The B half then takes the extra middle
                    // vertex and the T half the rest.
                    float pc = (float)(alConnection[iSpline].Count % 2);

                    // B holds the seam vertices, one generated vertex per overlap u, and bridge
                    // vertices; T is sized the same way from the end lists.
                    m_aConnectionVerticesB[iSpline] = new VeinVertex[alStart[iSpline].Count + alConnectionU[iSpline].Count + alConnection[iSpline].Count];
                    m_aConnectionVerticesT[iSpline] = new VeinVertex[alEnd[iSpline].Count + alConnection2U[iSpline].Count + alConnection[iSpline].Count];
                    m_aConnectionIndicesB[iSpline] = new int[(alConnectionU[iSpline].Count) * r + 3];
                    m_aConnectionIndicesT[iSpline] = new int[(alConnection2U[iSpline].Count) * r + 3];

                    int iTempCount = 0;
                    int iTempCount2 = 0;

                    // TexCoord.Z is set to -1 on the tube vertex before it is copied, so both
                    // copies carry it. m_abMarked2 then stops SetVertexTexCoordByID from editing
                    // them.
                    foreach (int ia in alStart[iSpline])
                    {
                        m_abMarked2[iSpline][ia] = true;
                        m_aVeinVertices[iSpline][ia].TexCoord.Z = -1.0f;
                        m_aConnectionVerticesB[iSpline][iTempCount] = m_aVeinVertices[iSpline][ia];
                        iTempCount++;
                    }

                    if (alConnection[iSpline].Count > 0 )
                    {
                        // The first half of the bridge vertices, plus one more when the count is
                        // odd, goes to B; the rest go to T in reverse order.
                        for (int iTemp = 0; iTemp < alConnection[iSpline].Count / 2 + pc; iTemp++)
                        {
                            int iv = alConnection[iSpline][iTemp];
                            m_abMarked2[iSpline][iv] = true;
                            m_aVeinVertices[iSpline][iv].TexCoord.Z = -1.0f;
                            m_aConnectionVerticesB[iSpline][iTempCount] = m_aVeinVertices[iSpline][iv];
                            iTempCount++;

                        }
                    }
                    int i2 = iTempCount;
                    // Generated middle vertices start here, after the copied seam and bridge
                    // vertices.
                    m_aiFirstMiddleVertexB[iSpline] = i2;
                    int iEdge = 0;

                    float fLastU = 0;
                    // One generated vertex per recorded overlap u, plus one per pair of bridge
                    // vertices.
                    for (int k = 0; k < alConnectionU[iSpline].Count + alConnection[iSpline].Count / 2; k++)
                    {
                        //letztes einzelnes wird nun auch mit diesem Code hier abgedeckt
                        float uConn;
                        if (k <= alConnectionU[iSpline].Count - 1)
                        {
                            uConn = alConnectionU[iSpline][k];
                            fLastU = uConn;
                        }
                        else
                        {
                            // Beyond the recorded u values, the extra vertices are spaced evenly
                            // up to LastU. For example, with the last recorded u at 0.6, LastU 0.8
                            // and 4 bridge vertices, the two extras land at 0.7 and 0.8.
                            float fRelPart = (float)(k + 1 - alConnectionU[iSpline].Count) / (float)(alConnection[iSpline].Count / 2);
                            uConn = fLastU + (LastU - fLastU) * fRelPart;
                        }

                        float fHeight = getHeight(iSpline, uConn); 
                        Vector3 vC = getCenter(iSpline, uConn);
                        // Only the twin at index 0 of this part's twin list is used.
                        Vector3 vCTwin = m_aVeinParts[iSpline].getTwins()[0].getCenter(uConn);
                        Vector3 twinGrad = m_aVeinParts[iSpline].getTwins()[0].getGradient(uConn);
                        Vector3 gradient = m_aVeinParts[iSpline].getGradient(uConn);
                        twinGrad.Normalize();
                        gradient.Normalize();
                        Vector3 vCros1 = Vector3.Cross(gradient, Vector3.Up);
                        Vector3 vNormGrad = vC - vCros1;
                        Vector3 vTangent = Vector3.Cross(vCros1, gradient);

                        // The point lineHitsPlane returns from this centre, the twin's gradient
                        // and the twin's centre sets fDist. acos(fDist / radius) turns it into an
                        // angle around the ring: fDist 1.5 at radius 3 gives 60 degrees.
                        Vector3? vIntersectionPoint2 = MathHelper.lineHitsPlane(vC, vNormGrad, twinGrad, vCTwin);
                        // If lineHitsPlane returns null, .Value throws InvalidOperationException.
                        float fDist = Vector3.Distance(vC, vIntersectionPoint2.Value);
                        float fphi = (float)Math.Acos(fDist / fHeight);

                        // Math.Acos returns NaN for ratios above 1, so a point beyond the wall
                        // falls back to angle 0.
                        if (fDist > fHeight)
                        {
                            fphi = 0;
                        }
                        // When the first B vertex is not on the negative side of vTangent, the
                        // angle moves by π to the other side of the tube.
                        if (!(Vector3.Dot(m_aConnectionVerticesB[iSpline][0].Position, vTangent) - Vector3.Dot(vC, vTangent) < 0))
                        {
                            fphi += (float)Math.PI;
                            vTangent = vTangent * (-1);
                        }
                            
                        // Places the vertex on the tube wall at that u and angle;
                        // GetSplinePosition works out the exact position.
                        m_aConnectionVerticesB[iSpline][i2].Position = m_aVeinParts[iSpline].GetSplinePosition(uConn,fphi);
                        m_aConnectionVerticesB[iSpline][i2].Center = vC;
                        // Points toward the axis, like the tube's own normals.
                        m_aConnectionVerticesB[iSpline][i2].Normal = vC - m_aConnectionVerticesB[iSpline][i2].Position;
                        m_aConnectionVerticesB[iSpline][i2].Normal.Normalize();
                        m_aConnectionVerticesB[iSpline][i2].Tangent = m_aVeinParts[iSpline].getGradient(uConn);
                        m_aConnectionVerticesB[iSpline][i2].Tangent.Normalize();
                        
                        // The angle is mirrored, and the lines below convert it to the same
                        // texture scale as the tube vertices. With m_iParts - 2 = 10, uConn 0.5
                        // gives U = 0.5 * 10 / 5 = 1.0, the same as ring 5.
                        fphi = MathHelper.TwoPi - fphi;
                        m_aConnectionVerticesB[iSpline][i2].TexCoord = new Vector3(uConn * (m_iParts - 2) / TEX_U_FACTOR, fphi / MathHelper.TwoPi * r / TEX_V_FACTOR, -1.0f);
                        
                        // For each recorded step, middle vertex i2 fans over the seam vertices and
                        // ends with a triangle to the next middle vertex. With a subdivision of 2
                        // that makes (i2,e,e+1), (i2,e+1,e+2), (i2,e+2,e+3) and (i2,e+3,i2+1), and
                        // iEdge advances by 3.
                        if (k < alConnectionU[iSpline].Count - 1)
                        {
                            m_aConnectionIndicesB[iSpline][iTempCount2] = i2;
                            m_aConnectionIndicesB[iSpline][iTempCount2 + 1] = iEdge;
                            m_aConnectionIndicesB[iSpline][iTempCount2 + 2] = iEdge + 1;
                            iTempCount2 += 3;

                            for (int iTemp3 = 0; iTemp3 < alSubdivUpper[iSpline][k + 1]; iTemp3++)
                            {
                                iEdge++;
                                m_aConnectionIndicesB[iSpline][iTempCount2] = i2;
                                m_aConnectionIndicesB[iSpline][iTempCount2 + 1] = iEdge;
                                m_aConnectionIndicesB[iSpline][iTempCount2 + 2] = iEdge + 1;
                                iTempCount2 += 3;
                            }
                            iEdge++;
                            m_aConnectionIndicesB[iSpline][iTempCount2] = i2;
                            m_aConnectionIndicesB[iSpline][iTempCount2 + 1] = iEdge;
                            m_aConnectionIndicesB[iSpline][iTempCount2 + 2] = i2 + 1;
                            iTempCount2 += 3;
                        }
                        else if (k < alConnectionU[iSpline].Count + alConnection[iSpline].Count / 2 - (1.0f - pc))
                        {
                            // Along the bridge, each middle vertex gets a triangle to the next
                            // bridge vertex and, except on the last step, one to the next middle
                            // vertex, forming a strip.
                            m_aConnectionIndicesB[iSpline][iTempCount2] = i2;
                            m_aConnectionIndicesB[iSpline][iTempCount2 + 1] = iEdge;
                            m_aConnectionIndicesB[iSpline][iTempCount2 + 2] = iEdge + 1;
                            iTempCount2 += 3;
                            
                            if (k < alConnectionU[iSpline].Count + (alConnection[iSpline].Count-1) / 2 - pc)
                            {
                                m_aConnectionIndicesB[iSpline][iTempCount2] = i2;
                                m_aConnectionIndicesB[iSpline][iTempCount2 + 1] = iEdge + 1;
                                m_aConnectionIndicesB[iSpline][iTempCount2 + 2] = i2 + 1;
                                iTempCount2 += 3;
                            }
                            iEdge++;
                        }

                        i2++;
                    }

                    // The T half repeats the B steps from the end seam, listing each triangle's
                    // indices in the opposite order.
                    iTempCount = 0;
                    foreach (int ia in alEnd[iSpline])
                    {
                        m_abMarked2[iSpline][ia] = true;
                        m_aVeinVertices[iSpline][ia].TexCoord.Z = -1.0f;
                        m_aConnectionVerticesT[iSpline][iTempCount] = m_aVeinVertices[iSpline][ia];
                        iTempCount++;
                    }

                    if (alConnection[iSpline].Count > 0)
                    {
                        // Bridge vertices are taken from the back of alConnection down to its
                        // middle.
                        for (int iTemp = alConnection[iSpline].Count - 1; iTemp >= alConnection[iSpline].Count / 2; iTemp--)
                        {
                            int iv = alConnection[iSpline][iTemp];
                            m_abMarked2[iSpline][iv] = true;
                            m_aVeinVertices[iSpline][iv].TexCoord.Z = -1.0f;
                            m_aConnectionVerticesT[iSpline][iTempCount] = m_aVeinVertices[iSpline][iv];
                            iTempCount++;

                        }
                    }
                    // T's middle vertices start after its seam and bridge copies, and the edge and
                    // index counters restart at 0.
                    i2 = iTempCount;
                    m_aiFirstMiddleVertexT[iSpline] = i2;
                    iEdge = 0;
                    iTempCount2 = 0;

                    for (int k = 0; k < alConnection2U[iSpline].Count + alConnection[iSpline].Count / 2; k++)
                    {
                        float uConn;
                        if (k <= alConnection2U[iSpline].Count - 1)
                        {
                            uConn = alConnection2U[iSpline][k];
                            fLastU = uConn;
                        }
                        else
                        {
                            // Same even spacing toward LastU as on the B side.
                            uConn = fLastU + (LastU - fLastU) * (k + 1 - alConnection2U[iSpline].Count) / (alConnection[iSpline].Count / 2);
                        }
                        float fHeight = getHeight(iSpline, uConn);
                        Vector3 vC = getCenter(iSpline, uConn);
                        Vector3 vCTwin = m_aVeinParts[iSpline].getTwins()[0].getCenter(uConn);
                        Vector3 twinGrad = m_aVeinParts[iSpline].getTwins()[0].getGradient(uConn);
                        Vector3 gradient = m_aVeinParts[iSpline].getGradient(uConn);
                        twinGrad.Normalize();
                        gradient.Normalize();
                        Vector3 vCros1 = Vector3.Cross(gradient, Vector3.Up);
                        Vector3 vNormGrad = vC - vCros1;
                        Vector3 vTangent = Vector3.Cross(vCros1, gradient);

                        Vector3? vIntersectionPoint2 = MathHelper.lineHitsPlane(vC, vNormGrad, twinGrad, vCTwin);

                        float fDist = Vector3.Distance(vC, vIntersectionPoint2.Value);
                        float fphi = (float)Math.Acos(fDist / fHeight);

                        if (fDist > fHeight)
                        {
                            fphi = 0;
                        }
                        // The side test picks π - fphi or 2π - fphi, placing T's vertices on the
                        // side of the tube that matches its first seam vertex.
                        if (Vector3.Dot(m_aConnectionVerticesT[iSpline][0].Position, vTangent) - Vector3.Dot(vC, vTangent) < 0)
                        {
                            fphi = (float)Math.PI - fphi;
                        }
                        else
                        {
                            fphi = MathHelper.TwoPi - fphi;
                            vTangent = vTangent * (-1);
                        }


                        m_aConnectionVerticesT[iSpline][i2].Position = m_aVeinParts[iSpline].GetSplinePosition(uConn, fphi);
                        m_aConnectionVerticesT[iSpline][i2].Center = vC;
                        m_aConnectionVerticesT[iSpline][i2].Normal = vC - m_aConnectionVerticesT[iSpline][i2].Position;
                        m_aConnectionVerticesT[iSpline][i2].Normal.Normalize();
                        
                        m_aConnectionVerticesT[iSpline][i2].Tangent = m_aVeinParts[iSpline].getGradient(uConn);
                        m_aConnectionVerticesT[iSpline][i2].Tangent.Normalize();
                        // Mirrored the same way as on the B side before it is converted to a
                        // texture coordinate.
                        fphi = MathHelper.TwoPi - fphi;
                        m_aConnectionVerticesT[iSpline][i2].TexCoord = new Vector3(uConn * (m_iParts - 2) / TEX_U_FACTOR, fphi / MathHelper.TwoPi * r / TEX_V_FACTOR, -1.0f);

                        // Same fan as on the B side, with the index order reversed.
                        if (k < alConnection2U[iSpline].Count - 1)
                        {
                            m_aConnectionIndicesT[iSpline][iTempCount2] = iEdge + 1;
                            m_aConnectionIndicesT[iSpline][iTempCount2 + 1] = iEdge;
                            m_aConnectionIndicesT[iSpline][iTempCount2 + 2] = i2;
                            iTempCount2 += 3;

                            for (int iTemp3 = 0; iTemp3 < alSubdivUpper2[iSpline][k + 1]; iTemp3++)
                            {
                                iEdge++;
                                m_aConnectionIndicesT[iSpline][iTempCount2] = iEdge + 1;
                                m_aConnectionIndicesT[iSpline][iTempCount2 + 1] = iEdge;
                                m_aConnectionIndicesT[iSpline][iTempCount2 + 2] = i2;
                                iTempCount2 += 3;
                            }
                            iEdge++;
                            m_aConnectionIndicesT[iSpline][iTempCount2] = i2 + 1;
                            m_aConnectionIndicesT[iSpline][iTempCount2 + 1] = iEdge;
                            m_aConnectionIndicesT[iSpline][iTempCount2 + 2] = i2;
                            iTempCount2 += 3;
                        }
                        else if (k < alConnection2U[iSpline].Count + alConnection[iSpline].Count / 2 - (1.0f - pc))
                        {
                            // Bridge strip for T, again with each triangle's indices in reverse
                            // order.
                            m_aConnectionIndicesT[iSpline][iTempCount2] = iEdge + 1;
                            m_aConnectionIndicesT[iSpline][iTempCount2 + 1] = iEdge;
                            m_aConnectionIndicesT[iSpline][iTempCount2 + 2] = i2;
                            iTempCount2 += 3;

                            if (k < alConnection2U[iSpline].Count + alConnection[iSpline].Count / 2 - 1)
                            {
                                m_aConnectionIndicesT[iSpline][iTempCount2] = i2 + 1;
                                m_aConnectionIndicesT[iSpline][iTempCount2 + 1] = iEdge + 1;
                                m_aConnectionIndicesT[iSpline][iTempCount2 + 2] = i2;
                                iTempCount2 += 3;
                            }
                            iEdge++;
                        }
                        i2++;
                    }
                }
            }
            #endregion

            //Verbindungsstücke mit denen des Zwillings abgleichen
            for (int i = 0; i < iPolynomials; i++)
            {
                // Each part's B middle vertices take the positions of its first twin's T vertices
                // at the same index, and its T vertices take the twin's B positions. Copying stops
                // at the shorter array, so the two tubes' cut edges line up.
                if (this.m_aVeinParts[i].Twins.Count != 0)
                {
                    int iTwinNumber = m_aVeinParts[i].Twins[0].getID();

                    for (int j = m_aiFirstMiddleVertexB[i]; j < m_aConnectionVerticesB[i].Length; j++)
                    {
                        if (j == m_aConnectionVerticesT[iTwinNumber].Length)
                            break;
                        this.m_aConnectionVerticesB[i][j].Position = m_aConnectionVerticesT[iTwinNumber][j].Position;
                    }
                    for (int j = m_aiFirstMiddleVertexT[i]; j < m_aConnectionVerticesT[i].Length; j++)
                    {
                        if (j == m_aConnectionVerticesB[iTwinNumber].Length)
                            break;
                        this.m_aConnectionVerticesT[i][j].Position = m_aConnectionVerticesB[iTwinNumber][j].Position;
                    }
                }
            }

            // Uploaded only after every edit and alignment step, so the buffers get the final
            // vertex data.
            for (int i = 0; i < iPolynomials; i++)
            {
                m_avbVein[i].SetData<VeinVertex>(m_aVeinVertices[i]);
                m_aibVein[i].SetData<int>(m_aVeinIndices[i]);
            }
        }
        

        /// <summary>
        /// Bisects u between uLower and uUpper. While fDist &lt; radius the lower bound moves up,
        /// otherwise the upper bound moves down, until the interval is under 0.00001, which takes
        /// 17 halvings from [0, 1]. It returns the last midpoint.
        /// </summary>
        private float GetLastU(int iSpline, float uUpper, float uLower)
        {
            float uMiddle = 0.0f;
            while (uUpper - uLower > 0.00001f)
            {
                uMiddle = (uUpper + uLower) / 2;
                float h = m_aVeinParts[iSpline].getHeight(uMiddle);
                Vector3 vC = m_aVeinParts[iSpline].getCenter(uMiddle);
                Vector3 vCTwin = m_aVeinParts[iSpline].getTwins()[0].getCenter(uMiddle);
                Vector3 twinGrad = m_aVeinParts[iSpline].getTwins()[0].getGradient(uMiddle);
                Vector3 gradient = m_aVeinParts[iSpline].getGradient(uMiddle);
                twinGrad.Normalize();
                gradient.Normalize();
                Vector3 vCros1 = Vector3.Cross(gradient, Vector3.Up);
                Vector3 vCros2 = Vector3.Cross(vCros1, gradient);
                Vector3 vNormGrad = vC - vCros1;

                Vector3? vIntersectionPoint2 = MathHelper.lineHitsPlane(vC, vNormGrad, twinGrad, vCTwin);
                float fDist = Vector3.Distance(vC, vIntersectionPoint2.Value);
                float fphi = (float)Math.Acos(fDist / h);
                // This assumes fDist crosses the radius only once on the interval, so the
                // bisection closes in on the boundary.
                if (fDist < h)
                {
                    uLower = uMiddle;
                }
                if (fDist > h)
                {
                    uUpper = uMiddle;
                }
            }
            return uMiddle;
        }
        #endregion
        #region -- Draw ---------------------
        public override void Draw(GameTime gameTime)
        {
            // VeinVertex does not match the device's other vertex formats, so its own declaration
            // is set.
            m_game.GraphicsDevice.VertexDeclaration = m_vertexDeclaration;

            Vector3 camToPlayer = getCenter(m_game.testPlayer.getSpline(), m_game.testPlayer.getU()) - m_game.testPlayer.getPos();
            camToPlayer.Normalize();

            #region --------------DEBUG-----------
            VertexPositionColor[] vertices = new VertexPositionColor[2];

            float fU;

            Vector4 test = GetNumericalSplineCenter(m_game.testPlayer.getSpline(), m_game.testPlayer.getPos(), out fU);

            Vector3 test2 = new Vector3(test.X, test.Y, test.Z);
            vertices[0].Position = test2;
            vertices[0].Color = Color.Green;

            vertices[1].Position = m_game.testPlayer.getPos();
            vertices[1].Color = Color.Green;
            #endregion
            // The vein writes depth, so the valves drawn afterwards are hidden behind its walls.
            m_game.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            m_game.GraphicsDevice.RenderState.DepthBufferEnable = true;

            #region --------------EFFECT--------------------
            // The vein's vertices are already in world space, so xWorld is identity and the
            // view-projection goes straight into xWorldViewProj. These are set again each frame
            // because DrawSplineValves leaves per-valve matrices in the same effect.
            Eff.perPixelSpotFX.Parameters["xWorldViewProj"].SetValue(m_game.ViewProjection);
            Eff.perPixelSpotFX.Parameters["xLightWorldViewProj"].SetValue(m_game.LightViewProjection);
            Eff.perPixelSpotFX.Parameters["xLightWorldView"].SetValue(m_game.LightView);

            Eff.perPixelSpotFX.Parameters["xTexture"].SetValue(Tex.redFlesh);
            Eff.perPixelSpotFX.Parameters["xTexture2"].SetValue(Tex.redCaustics);
            Eff.perPixelSpotFX.Parameters["xNormalMap"].SetValue(Tex.redFlesh_nrm);
            Eff.perPixelSpotFX.Parameters["xHeightMap"].SetValue(Tex.redFlesh_occ);

            Eff.perPixelSpotFX.Parameters["xWorld"].SetValue(Matrix.Identity);
            Eff.perPixelSpotFX.Begin();


            #region vein drawing
            // Every pass of the current technique draws all selected parts.
            for (int i = 0; i < Eff.perPixelSpotFX.CurrentTechnique.Passes.Count; i++)
            {
                Eff.perPixelSpotFX.CurrentTechnique.Passes[i].Begin();
                m_game.SetFilters();

                // With vertex buffers, a part is drawn when Visible or when frustum culling is
                // off. The array path below draws only Visible parts.
                if (m_game.UseVertexBuffer)
                {
                    for (int iSpline = 0; iSpline < m_iActiveSplines; iSpline++)
                    {
                        if(m_aVeinParts[iSpline].Visible || !m_game.UseFrustumCulling)
                            DrawSpline(iSpline);
                    }
                }
                else
                {
                    for (int iSpline = 0; iSpline < m_iActiveSplines; iSpline++)
                    {
                        if (m_aVeinParts[iSpline].Visible)
                            DrawByVertexArraySpline(iSpline);
                    }
                }
                Eff.perPixelSpotFX.CurrentTechnique.Passes[i].End();
            }
            #endregion

            // DrawSplineValves sets the technique, the matrices and the texture per valve on this
            // same effect, so it runs only after the vein's passes have ended.
            Eff.perPixelSpotFX.End();
            #endregion

            //draw valves after effect!
            for (int iSpline = 0; iSpline < m_iActiveSplines; iSpline++)
            {
                if (m_aVeinParts[iSpline].Visible || !m_game.UseFrustumCulling)
                    DrawSplineValves(iSpline, (float)gameTime.ElapsedGameTime.TotalSeconds);
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// Draws the vein buffers as lines over the effect's passes. The line count is the vertex
        /// count times 3: 444 vertices give 2664 indices, read in pairs as 1332 lines. Connection
        /// meshes are still drawn as triangles.
        /// </summary>
        public void DrawAsLineList(GameTime gameTime)
        {
            m_game.GraphicsDevice.VertexDeclaration = m_vertexDeclaration;
            m_game.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            m_game.GraphicsDevice.RenderState.DepthBufferEnable = true;

            Eff.perPixelSpotFX.Parameters["xWorldViewProj"].SetValue(m_game.ViewProjection);
            Eff.perPixelSpotFX.Parameters["xLightWorldViewProj"].SetValue(m_game.LightViewProjection);
            Eff.perPixelSpotFX.Begin();

            for (int i = 0; i < Eff.perPixelSpotFX.CurrentTechnique.Passes.Count; i++)
            {
                Eff.perPixelSpotFX.CurrentTechnique.Passes[i].Begin();

                int iPlayersSpline = m_core.Game.Player.getSpline();
                m_aVeinParts[iPlayersSpline].getFatherID();

                // Only parts marked Visible by the last Update are drawn.
                for (int iSpline = 0; iSpline < m_iActiveSplines; iSpline++)
                {
                    if (m_aVeinParts[iSpline].Visible)
                    {
                        DrawSplineAsLineList(iSpline);
                    }
                }
                Eff.perPixelSpotFX.CurrentTechnique.Passes[i].End();
            }
            Eff.perPixelSpotFX.End();

            base.Draw(gameTime);
        }
        #endregion

        #region -- Update ---------------------

        /// <summary>
        /// Each frame, every part is hidden, then the player's part, its father and its twins are
        /// shown. Fathers are shown while an opening passes the view cone, and children and twins'
        /// children are searched forward. Spawning is tried on the player's part, its father, its
        /// grandfather, children, twins and twins' children.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Everything starts from the part the player is in, along with the camera and the
            // player's angle on the ring.
            VeinPart v = m_game.EntityManager.Player.getVeinPart();
            Vector3 vCam = m_game.EntityManager.Player.getCam().Position;
            Vector3 vCamDir = m_game.EntityManager.Player.getCam().Direction;
            float fX;
            float fNow = m_game.EntityManager.Player.getAngle();
            // The point opposite the player's angle on the ring; when angle + π is positive it is
            // wrapped down by 2π, so 1.0 becomes about -2.14.
            float fNegatedAngle = fNow + (float)Math.PI;
            if (fNegatedAngle > 0) fNegatedAngle -= MathHelper.TwoPi;
            vCamDir.Normalize();

            // Starting half-angle of the view cone, 60 degrees.
            float fViewAngle = (float)(Math.PI / 3);
            Vector3 vStart = Vector3.Zero, vEnd = Vector3.Zero;
            float fGeoAngle = 0;
            Vector3 vGrad = v.getGradient(m_game.EntityManager.Player.getU());
            vGrad.Normalize();

            // Clears every flag first, so only parts reached this frame end up visible.
            for(int i = 0; i < m_iActiveSplines; i++)
            {
                m_aVeinParts[i].Visible = false;
            }
            v.Visible = true;
            if (v.getFather() != null) v.getFather().Visible = true;
            m_iLastVisibleVeinPartID = v.getID();
            v.TryToSpawn(gameTime);
            
            //the player is not in a part without father
            if (v.getFatherID() != -1)
            {
                v.getFather().TryToSpawn(gameTime);

                if (v.getFather().getFatherID() != -1)
                {
                    v.getFather().getFather().TryToSpawn(gameTime);
                }
            }

            // Pending parts to test, each carrying the cone (half-angle and direction) inherited
            // from the part that led to it.
            Stack<StackCheckVisibility> sCheck = new Stack<StackCheckVisibility>();

            for (int i = 0; i < v.Children.Count; i++)
            {
                v.Children[i].TryToSpawn(gameTime);
                v.Children[i].Visible = true;
                sCheck.Push(new StackCheckVisibility() { p = v.Children[i], fView = fViewAngle, vDir = vCamDir });
            }
            // Twins of the player's part are always visible; only their children go on the stack
            // to be tested.
            for (int i = 0; i < v.Twins.Count; i++)
            {
                v.Twins[i].Visible = true;
                v.Twins[i].TryToSpawn(gameTime);
                for (int j = 0; j < v.Twins[i].Children.Count; j++)
                {
                    v.Twins[i].Children[j].TryToSpawn(gameTime);
                    sCheck.Push(new StackCheckVisibility() { p = v.Twins[i].Children[j], fView = fViewAngle, vDir = vCamDir });
                }
            }

            Vector3 vCamToCenter;
            // Walks up through fathers, testing each one's end opening (P2) against the current
            // cone, and stops at the first that fails.
            while ((v = v.getFather()) != null)
            {
                vCamToCenter = v.getP2() - vCam;
                vCamToCenter.Normalize();
                fX = Vector3.Dot(vCamToCenter, vCamDir);
                if (m_game.EntityManager.Player.getVeinPart() != v)
                {
                    vStart = v.GetSplinePosition(1.0f, fNow) - vCam;
                    vEnd = v.GetSplinePosition(1.0f, fNegatedAngle) - vCam;
                    vStart.Normalize();
                    vEnd.Normalize();
                    // Half the angle, seen from the camera, between the points at the player's
                    // angle and the opposite angle on the opening ring. It widens the test for
                    // wide openings.
                    float fCos = Vector3.Dot(vStart, vEnd);
                    // Math.Min(fCos, 1) keeps the input to Acos at or below 1, since rounding can
                    // push a dot product of unit vectors slightly above it and Acos would return
                    // NaN.
                    fGeoAngle = Math.Max(0f, ((float)Math.Acos(Math.Min(fCos, 1))) / 2);
                }
                // The opening must be in front (fX > 0) and within the cone plus the opening's
                // half-angle. For example, fX 0.5 is 60 degrees off-axis: it fails a 60-degree
                // cone alone but passes when fGeoAngle adds 10 degrees.
                if ((fX > 0) && (Math.Acos(fX) < fViewAngle + fGeoAngle + GLOBALPORTALOFFSET))
                {
                    v.Visible = true;
                    m_iLastVisibleVeinPartID = v.getID();

                    for (int i = 0; i < v.Twins.Count; i++)
                    {
                        v.Twins[i].Visible = true;
                    }

                    // On success the cone narrows to half the angle this opening spans and points
                    // at the opening, so farther fathers must be seen through it.
                    vStart = v.GetSplinePosition(1f, m_game.EntityManager.Player.getAngle()) - vCam;
                    vEnd = v.GetSplinePosition(1.0f, fNegatedAngle) - vCam;
                    vStart.Normalize();
                    vEnd.Normalize();
                    vCamDir = vCamToCenter;
                    fViewAngle = ((float)Math.Acos(Vector3.Dot(vStart, vEnd))) / 2;
                }
                //rückwärts wird nicht weiter gezeichnet
                else
                {
                    // Fathers beyond this point stay hidden this frame.
                    angleOfDeath = fViewAngle + fGeoAngle;
                    break;
                }
            }
            fViewAngle = (float)(Math.PI / 3);
            vCamDir = m_game.EntityManager.Player.getCam().Direction;
            vCamDir.Normalize();
            // Forward search through the stack, testing each child's start opening (P1). Visible
            // parts push their own children and their twins' children with the narrowed cone, and
            // their twins become visible.
            while (sCheck.Count > 0)
            {
                StackCheckVisibility spoped = sCheck.Pop();
                v = spoped.p;
                fViewAngle = spoped.fView;
                vCamDir = spoped.vDir;

                if (m_game.EntityManager.Player.getVeinPart() != v)
                {
                    vStart = v.GetSplinePosition(0.0f, fNow) - vCam;
                    vEnd = v.GetSplinePosition(0.0f, fNegatedAngle) - vCam;
                    vStart.Normalize();
                    vEnd.Normalize();
                    float fCos = Vector3.Dot(vStart, vEnd);
                    fGeoAngle = Math.Max(0f, ((float)Math.Acos(Math.Min(fCos, 1))) / 2);
                }
                // Children are entered at their start, so the opening tested is P1 rather than P2.
                vCamToCenter = v.getP1() - vCam;
                vCamToCenter.Normalize();
                fX = Vector3.Dot(vCamToCenter, vCamDir);

                if ((fX > 0) && (Math.Acos(fX) < fViewAngle + fGeoAngle + GLOBALPORTALOFFSET))
                {
                    v.Visible = true;
                    vStart = v.GetSplinePosition(0.0f, fNow) - vCam;
                    vEnd = v.GetSplinePosition(0.0f, fNegatedAngle) - vCam;
                    vStart.Normalize();
                    vEnd.Normalize();
                    vCamDir = vCamToCenter;
                    fViewAngle = ((float)Math.Acos(Vector3.Dot(vStart, vEnd))) / 2;
                    for (int i = 0; i < v.Children.Count; i++)
                    {
                        sCheck.Push(new StackCheckVisibility() { p = v.Children[i], fView = fViewAngle, vDir = vCamDir });
                    }
                    for (int i = 0; i < v.Twins.Count; i++)
                    {
                        v.Twins[i].Visible = true;
                        for (int j = 0; j < v.Twins[i].Children.Count; j++)
                        {
                            sCheck.Push(new StackCheckVisibility() { p = v.Twins[i].Children[j], fView = fViewAngle, vDir = vCamDir });
                        }
                    }
                }
            }
            base.Update(gameTime);
        }
        #endregion
        #region Vein accessor methods
        /// <summary>
        /// Returns the ID of the father; -1 marks a part without a father, as Update's checks
        /// assume.
        /// </summary>
        public int travelFather(int iSpline)
        {
            return m_aVeinParts[iSpline].getFatherID();
        }
        /// <summary>
        /// Passes only the angle a to ChooseChild.
        /// </summary>
        public int travelChild(int iSpline,float u,float a)
        {
            return m_aVeinParts[iSpline].ChooseChild(a);
        }
        public float getHeight(int iSpline, float u)
        {
            return m_aVeinParts[iSpline].getHeight(u);
        }
        public Vector3 getCenter(int iSpline, float u)
        {
            return m_aVeinParts[iSpline].getCenter(u);
        }
        public Vector3 GetSplinePosition(int iSpline, float u, float a)
        {
            return m_aVeinParts[iSpline].GetSplinePosition(u, a);
        }
        public Vector3 GetSplinePosition(int iSpline, float u, float a, float h)
        {
            return m_aVeinParts[iSpline].GetSplinePosition(u, a,h);
        }
        /// <summary>
        /// Adds a wobble that changes over time: sin(t + x/5)/5 on X, sin(t + y)/5 on Y and sin(t +
        /// z/5)/5 on Z, so each axis moves at most 0.2 units. At t = 0 and position (0, 0, 0) the
        /// offset is zero.
        /// </summary>
        public Vector3 GetSplinePosition(int iSpline, float u, float a, GameTime gameTime)
        {
            Vector3 vPos = m_aVeinParts[iSpline].GetSplinePosition(u, a);
            float t = (float)gameTime.TotalGameTime.TotalSeconds;
            return vPos + new Vector3((float)Math.Sin(t + vPos.X / 5f) / 5f, (float)Math.Sin(t + vPos.Y) / 5f, (float)Math.Sin(t + vPos.Z / 5f) / 5f);
        }

        /// <summary>
        /// Same offset formula as the GameTime overload of GetSplinePosition. vPos is passed by ref
        /// and only read.
        /// </summary>
        public Vector3 ComputeOffset(ref Vector3 vPos, GameTime gameTime)
        {
            TimeSpan t = gameTime.TotalGameTime;
            return new Vector3((float)Math.Sin((float)t.TotalSeconds + vPos.X / 5f) / 5f, (float)Math.Sin((float)gameTime.TotalGameTime.TotalSeconds + vPos.Y) / 5f, (float)Math.Sin((float)gameTime.TotalGameTime.TotalSeconds + vPos.Z / 5f) / 5f);
        }

        /// <summary>
        /// Same formula with the time given directly in seconds; DrawSplineValves uses it with the
        /// frame's elapsed seconds.
        /// </summary>
        public Vector3 ComputeOffset(ref Vector3 vPos, float fTime)
        {
            return new Vector3((float)Math.Sin(fTime + vPos.X / 5f) / 5f, (float)Math.Sin(fTime + vPos.Y) / 5f, (float)Math.Sin(fTime + vPos.Z / 5f) / 5f);
        }

        public int chooseAlternativeSpline(Vector3 vPos,float u, float a,int iSpline)
        {
            return m_aVeinParts[iSpline].ChooseSpline(vPos,u,a);
        }
        public Vector3 GetGradient(int iSpline, float u)
        {
            return m_aVeinParts[iSpline].getGradient(u);
        }
        public float getSplineLength(int i)
        {
            return m_aVeinParts[i].getLength();
        }
        public List<VeinPart> getTwins(int iSpline)
        {
            return m_aVeinParts[iSpline].getTwins();
        }
        public Vector4 GetNumericalSplineCenter(int iSpline, Vector3 vPos, out float u)
        {
            return m_aVeinParts[iSpline].GetNumericalSplineCenter(vPos,out u);
        }
        /// <summary>
        /// Returns the capacity of 55, not the number of parts built; ActiveSplines gives that
        /// number.
        /// </summary>
        public int getNumSplines()
        {
            return m_iNumSplines;
        }
        public VeinPart GetVeinPart(int iID)
        {
            return m_aVeinParts[iID];
        }
        /// <summary>
        /// Number of parts the constructor actually built.
        /// </summary>
        public int ActiveSplines
        {
            get { return m_iActiveSplines; }
        }
        #endregion
        #region -- Vertex Buffers ahead --------------------------------
        /// <summary>
        /// Draws one part from its GPU buffers, then its two connection meshes from the CPU arrays
        /// when both the B and T halves exist.
        /// </summary>
        private void DrawSpline(int iID)
        {
            // Set the current index and vertex buffer on the Device
            base.GraphicsDevice.Indices = this.m_aibVein[iID];
            // The triangle count is the vertex count times 2: 444 vertices give 888 triangles,
            // which is 2664 indices / 3. The zero-filled slots among them draw nothing.
            base.GraphicsDevice.Vertices[0].SetSource(this.m_avbVein[iID], 0, VeinVertex.SizeInBytes);
            // Draw all primitives at once            
            base.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, this.m_aVeinVertices[iID].Length, 0, this.m_aVeinVertices[iID].Length * 2);
            if (this.m_aConnectionVerticesB[iID] != null && this.m_aConnectionVerticesT[iID] != null)
            {
                base.GraphicsDevice.DrawUserIndexedPrimitives<VeinVertex>(PrimitiveType.TriangleList, this.m_aConnectionVerticesB[iID], 0, this.m_aConnectionVerticesB[iID].Length, this.m_aConnectionIndicesB[iID], 0, this.m_aConnectionIndicesB[iID].Length / 3);
                base.GraphicsDevice.DrawUserIndexedPrimitives<VeinVertex>(PrimitiveType.TriangleList, this.m_aConnectionVerticesT[iID], 0, this.m_aConnectionVerticesT[iID].Length, this.m_aConnectionIndicesT[iID], 0, this.m_aConnectionIndicesT[iID].Length / 3);
            }
        }
        #endregion
        #region -- Valves ---------------------
        /// <summary>
        /// For each valve of the part, builds a world matrix at U + 0.1 along the vein: scaled to
        /// 1.5 times the radius, aligned to the gradient, and moved to the centre with the same
        /// wobble as ComputeOffset. Ordinary valves are drawn only while Open &lt; 1. Slime valves
        /// are drawn every time, with the slime texture swapped in for the mesh and redFlesh
        /// restored afterwards.
        /// </summary>
        private void DrawSplineValves(int iID, float fTime)
        {
               Matrix mValveMatrix;
                for (int i = 0; i < m_aVeinParts[iID].Valves.Count; i++)
               {
                   // The valve sits 0.1 in u past its stored position; the radius, gradient and
                   // centre below are all read there.
                   float u = m_aVeinParts[iID].Valves[i].U+.1f;
                   float h = m_aVeinParts[iID].getHeight(u);
                   Vector3 vGradient = m_aVeinParts[iID].getGradient(u);
                   vGradient.Normalize();
                   Vector3 vCenter = m_aVeinParts[iID].getCenter(u);
                   vCenter += ComputeOffset(ref vCenter, fTime);
                   Vector3 vLeft = Vector3.Cross(vGradient, Vector3.Up);
                   vLeft.Normalize();
                   Vector3 vup = Vector3.Cross(vLeft, vGradient);

                   mValveMatrix = Mod.valve.ModelLow.Meshes[0].ParentBone.Transform;
                   mValveMatrix *= Matrix.CreateScale(h * 1.5f);
                   // Slime shrinks as it opens: the extra factor is (1 - Open) * 0.8, so at radius
                   // 1 and Open 0.5 the total scale is 1.5 * 0.4 = 0.6, and at Open 1 it is zero.
                   if (m_aVeinParts[iID].Valves[i].IsSlime) mValveMatrix *= Matrix.CreateScale((1 - m_aVeinParts[iID].Valves[i].Open) * .8f);
                   // The rows map the model's X to minus the gradient, Y to the sideways vector
                   // and Z to the up vector of the vein at that point.
                   mValveMatrix *= new Matrix(-vGradient.X, -vGradient.Y, -vGradient.Z, 0, vLeft.X, vLeft.Y, vLeft.Z, 0, vup.X, vup.Y, vup.Z, 0, 0, 0, 0, 1f);

                   mValveMatrix *= Matrix.CreateTranslation(vCenter);
                   
                   if (!m_aVeinParts[iID].Valves[i].IsSlime)
                   {
                       // An ordinary valve is drawn while it is closed or partly open and
                       // disappears once Open reaches 1.
                       if (m_aVeinParts[iID].Valves[i].Open < 1.0f)
                       {
                           Eff.perPixelSpotFX.CurrentTechnique = Eff.perPixelSpotFX.Techniques["ShadowPerPixelSpec"];
                           Eff.perPixelSpotFX.Parameters["xWorldViewProj"].SetValue(mValveMatrix * m_game.ViewProjection);
                           Eff.perPixelSpotFX.Parameters["xLightWorldViewProj"].SetValue(mValveMatrix * m_game.LightViewProjection);
                           Eff.perPixelSpotFX.Parameters["xLightWorldView"].SetValue(mValveMatrix * m_game.LightView);

                           Eff.perPixelSpotFX.Parameters["xWorld"].SetValue(mValveMatrix);
                           Mod.valve.ModelLow.Meshes[0].Draw();
                       }
                   }
                   else
                   {
                       float fOpen = m_aVeinParts[iID].Valves[i].Open;
                       {
                           Eff.perPixelSpotFX.CurrentTechnique = Eff.perPixelSpotFX.Techniques["ShadowPerPixelSpec"];
                           Eff.perPixelSpotFX.Parameters["xWorldViewProj"].SetValue(mValveMatrix * m_game.ViewProjection);
                           Eff.perPixelSpotFX.Parameters["xLightWorldViewProj"].SetValue(mValveMatrix * m_game.LightViewProjection);
                           Eff.perPixelSpotFX.Parameters["xLightWorldView"].SetValue(mValveMatrix * m_game.LightView);

                           Eff.perPixelSpotFX.Parameters["xWorld"].SetValue(mValveMatrix);
                           // The vein pass uses redFlesh as xTexture, so it is put back right
                           // after the slime mesh is drawn.
                           Eff.perPixelSpotFX.Parameters["xTexture"].SetValue(Tex.superSlime);
                           Mod.veinSlime.ModelLow.Meshes[0].Draw();
                           Eff.perPixelSpotFX.Parameters["xTexture"].SetValue(Tex.redFlesh);
                       }
                   }
               }
        }
        #endregion
        #region -- Drawing without vertex buffers ---------------------
        /// <summary>
        /// Draws one part straight from its CPU arrays. The device's buffers are unbound first,
        /// because this path passes vertex and index data with each call.
        /// </summary>
        private void DrawByVertexArraySpline(int iID)
        {
            // Unbind the index and vertex buffer on the Device
            base.GraphicsDevice.Indices = null;
            // Draws Length / 3 triangles of the part's index array, followed by the connection
            // meshes when both halves exist.
            base.GraphicsDevice.Vertices[0].SetSource(null, 0, VeinVertex.SizeInBytes);
            // Draw all primitives at once            
            base.GraphicsDevice.DrawUserIndexedPrimitives<VeinVertex>(PrimitiveType.TriangleList, m_aVeinVertices[iID], 0, m_aVeinVertices[iID].Length, m_aVeinIndices[iID], 0, m_aVeinIndices[iID].Length / 3);
            if (this.m_aConnectionVerticesB[iID] != null && this.m_aConnectionVerticesT[iID] != null)
            {
                base.GraphicsDevice.DrawUserIndexedPrimitives<VeinVertex>(PrimitiveType.TriangleList, this.m_aConnectionVerticesB[iID], 0, this.m_aConnectionVerticesB[iID].Length, this.m_aConnectionIndicesB[iID], 0, this.m_aConnectionIndicesB[iID].Length / 3);
                base.GraphicsDevice.DrawUserIndexedPrimitives<VeinVertex>(PrimitiveType.TriangleList, this.m_aConnectionVerticesT[iID], 0, this.m_aConnectionVerticesT[iID].Length, this.m_aConnectionIndicesT[iID], 0, this.m_aConnectionIndicesT[iID].Length / 3);
            }
        }

        /// <summary>
        /// Line version of DrawSpline, reading the index buffer in pairs as lines; the connection
        /// meshes are still drawn as triangles.
        /// </summary>
        private void DrawSplineAsLineList(int iID)
        {
            // Set the current index and vertex buffer on the Device
            base.GraphicsDevice.Indices = this.m_aibVein[iID];
            base.GraphicsDevice.Vertices[0].SetSource(this.m_avbVein[iID], 0, VeinVertex.SizeInBytes);
            // Draw all primitives at once            
            base.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.LineList, 0, 0, this.m_aVeinVertices[iID].Length, 0, this.m_aVeinVertices[iID].Length * 3);
            if (this.m_aConnectionVerticesB[iID] != null && this.m_aConnectionVerticesT[iID] != null)
            {
                base.GraphicsDevice.DrawUserIndexedPrimitives<VeinVertex>(PrimitiveType.TriangleList, this.m_aConnectionVerticesB[iID], 0, this.m_aConnectionVerticesB[iID].Length, this.m_aConnectionIndicesB[iID], 0, this.m_aConnectionIndicesB[iID].Length / 3);
                base.GraphicsDevice.DrawUserIndexedPrimitives<VeinVertex>(PrimitiveType.TriangleList, this.m_aConnectionVerticesT[iID], 0, this.m_aConnectionVerticesT[iID].Length, this.m_aConnectionIndicesT[iID], 0, this.m_aConnectionIndicesT[iID].Length / 3);
            }
        }
        #endregion

        #region -- Texture marking ---------------------
        
        #region public funcs
        /// <summary>
        /// Passes the position on by ref to the part's SlimeValve.
        /// </summary>
        public void SlimeValve(int iSpline, ref Vector3 vPos)
        {
            m_aVeinParts[iSpline].SlimeValve(ref vPos);
        }
        #endregion

        /// <summary>
        /// Writes fTexZ into the texture Z of the grid vertex at or just below (u, a) and uploads
        /// that one vertex. Vertices shared with a neighbouring part or across the ring's seam are
        /// updated too, so both copies match.
        /// </summary>
        public void SetVertexTexCoordByID(VeinPart p, float u, float a, float fTexZ)
        {
            // The angle runs opposite to the ring index: a = π/2 with 37 ring vertices gives (1 -
            // 0.25) * 36 = 27.
            int iCircle = (int)((1 - (a / MathHelper.TwoPi)) * (m_iRounds - 1));

            // Start index of the ring below u: with 12 rings, u = 0.35 gives (int)3.5 = 3, times
            // 37, so 111, and the example vertex is 111 + 27 = 138.
            int iRow = (int)(u * (m_iParts - 2)) * (m_iRounds);

            int iMarkedFin = 0;
            int iMarkedFinOppSpline = 0;
            bool bDouble = false;

            int iPosInArray = iRow + iCircle;

            int iSplineID = p.getID();
            // Positions outside the spline's array, and vertices copied into a connection mesh,
            // are left unchanged.
            if (-1 >= iPosInArray || m_abMarked2[iSplineID].Length <= iPosInArray || m_abMarked2[iSplineID][iPosInArray])
            {
                return;
            }
            this.m_aVeinVertices[p.getID()][iPosInArray].TexCoord.Z = fTexZ;
            VeinVertex[] tempArray = new VeinVertex[1];
            tempArray[0] = this.m_aVeinVertices[p.getID()][iPosInArray];
            // Uploads a single vertex at its byte offset, so the rest of the buffer is not sent
            // again.
            m_avbVein[p.getID()].SetData<VeinVertex>(VeinVertex.SizeInBytes * (iPosInArray), tempArray, 0, 1, VeinVertex.SizeInBytes);

            // Ring 0 shares its positions with the father's last ring, which starts at (m_iParts -
            // 1) * m_iRounds, or 407 with 12 rings of 37.
            if (iRow == 0)
            {
                iMarkedFin = (m_iParts - 1) * m_iRounds;
                bDouble = true;
                iMarkedFinOppSpline = p.getFatherID();
                if (iMarkedFinOppSpline > -1)
                {
                    this.m_aVeinVertices[iMarkedFinOppSpline][iMarkedFin + iCircle].TexCoord.Z = fTexZ;
                    tempArray[0] = this.m_aVeinVertices[iMarkedFinOppSpline][iMarkedFin + iCircle];
                    m_avbVein[iMarkedFinOppSpline].SetData<VeinVertex>(VeinVertex.SizeInBytes * (iMarkedFin + iCircle), tempArray, 0, 1, VeinVertex.SizeInBytes);
                }
            }
            // Only u = 1 gets here, since (int)(u * 11) reaches 11 only there. The matching vertex
            // on the first child's first ring is then updated as well.
            if ((int)(u * (m_iParts - 1)) >= m_iParts - 1 && p.Children.Count > 0)
            {
                bDouble = true;
                iMarkedFin = 0;
                iMarkedFinOppSpline = p.Children[0].getID();
                if (iMarkedFinOppSpline > -1)
                {
                    this.m_aVeinVertices[iMarkedFinOppSpline][iCircle].TexCoord.Z = fTexZ;
                    tempArray[0] = this.m_aVeinVertices[iMarkedFinOppSpline][iCircle];
                    m_avbVein[iMarkedFinOppSpline].SetData<VeinVertex>(VeinVertex.SizeInBytes * (iCircle), tempArray, 0, 1, VeinVertex.SizeInBytes);
                }
            }
            // The first and last ring positions are the same place on the tube, so writing one
            // also writes the other, here and in the neighbouring part when one was found above.
            if (iCircle == m_iRounds - 1)                                
            {
                this.m_aVeinVertices[iSplineID][iRow].TexCoord.Z = fTexZ;
                tempArray[0] = this.m_aVeinVertices[iSplineID][iRow];
                m_avbVein[iSplineID].SetData<VeinVertex>(VeinVertex.SizeInBytes * (iRow), tempArray, 0, 1, VeinVertex.SizeInBytes);
                //if end of vein
                if (bDouble && iMarkedFinOppSpline > -1)
                {
                    this.m_aVeinVertices[iMarkedFinOppSpline][iMarkedFin].TexCoord.Z = fTexZ;
                    tempArray[0] = this.m_aVeinVertices[iMarkedFinOppSpline][iMarkedFin];
                    m_avbVein[iMarkedFinOppSpline].SetData<VeinVertex>(VeinVertex.SizeInBytes * (iMarkedFin), tempArray, 0, 1, VeinVertex.SizeInBytes);
                }
            }
            else if (iCircle==0)
            {
                // Position 0's twin on the ring is position m_iRounds - 1.
                this.m_aVeinVertices[iSplineID][iRow + m_iRounds - 1].TexCoord.Z = fTexZ;
                tempArray[0] = this.m_aVeinVertices[iSplineID][iRow + m_iRounds - 1];
                m_avbVein[iSplineID].SetData<VeinVertex>(VeinVertex.SizeInBytes * (iRow + m_iRounds - 1), tempArray, 0, 1, VeinVertex.SizeInBytes);
                //if end of vein
                if (bDouble && iMarkedFinOppSpline > -1)
                {
                    this.m_aVeinVertices[iMarkedFinOppSpline][iMarkedFin + m_iRounds - 1].TexCoord.Z = fTexZ;
                    tempArray[0] = this.m_aVeinVertices[iMarkedFinOppSpline][iMarkedFin + m_iRounds - 1];
                    m_avbVein[iMarkedFinOppSpline].SetData<VeinVertex>(VeinVertex.SizeInBytes * (iMarkedFin + m_iRounds - 1), tempArray, 0, 1, VeinVertex.SizeInBytes);
                }
            }
        }
        #endregion

        #region -- Path finding ------------------
        
        /// <summary>
        /// Depth-first search through children, then the father, never stepping back into
        /// iBannedSpline, the part the call came from. Waypoints are appended as the recursion
        /// unwinds, so the list holds the target first and the first step after the start last; the
        /// start itself is not added. For example, start 4 → child 5 → target 6 adds [6, 5]. The
        /// caller supplies the list, and it is not cleared.
        /// </summary>
        public bool FindPath(int iStartSpline, int iTargetSpline, int iBannedSpline, List<int> aWaypoints)
        {
            // When start and target are the same, the method returns true and adds nothing.
            if (iStartSpline == iTargetSpline) return true;

            // Every part has at most one father and banning the caller prevents going back and
            // forth, so the recursion ends without a visited set.
            List<VeinPart> vChildren = m_aVeinParts[iStartSpline].getChildren();
            List<VeinPart> vTwins = m_aVeinParts[iStartSpline].getTwins();

            for (int i = 0; i < vChildren.Count; i++)
            {
                if (vChildren[i].getID() != iBannedSpline)
                {
                    if (vChildren[i].getID() == iTargetSpline)
                    {
                        aWaypoints.Add(iTargetSpline);
                        List<VeinPart> vTwin = vChildren[i].getTwins();
                        // When the added part's first twin is already in the list, the part's
                        // father is taken out of it.
                        if (vTwin.Count>0 && aWaypoints.Contains(vTwin[0].getID()))
                        {
                            aWaypoints.Remove(vChildren[i].getFatherID());
                        }

                        return true;
                    }
                    else if (FindPath(vChildren[i].getID(), iTargetSpline, iStartSpline, aWaypoints))
                    {
                        // The child is appended only after the deeper call found the target, which
                        // is why the list comes out in reverse order.
                        aWaypoints.Add(vChildren[i].getID());
                        List<VeinPart> vTwin = vChildren[i].getTwins();
                        if (vTwin.Count > 0 && aWaypoints.Contains(vTwin[0].getID()))
                        {
                            aWaypoints.Remove(vChildren[i].getFatherID());
                        }

                        return true;
                    }
                }
            }
            int iFatherID = m_aVeinParts[iStartSpline].getFatherID();
            // The father is tried only after all children fail, and only when it exists and is not
            // the part the call came from.
            if (iFatherID != -1 && iFatherID != iBannedSpline && FindPath(iFatherID, iTargetSpline, iStartSpline, aWaypoints))
            {
                aWaypoints.Add(iFatherID);
                List<VeinPart> vTwin = m_aVeinParts[iFatherID].getTwins();
                if (vTwin.Count > 0 && aWaypoints.Contains(vTwin[0].getID()))
                {
                    aWaypoints.Remove(m_aVeinParts[iFatherID].getFatherID());
                }
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// ID of the farthest part the last Update marked visible while walking back through
        /// fathers, or of the player's part when none passed.
        /// </summary>
        public int LastVisibleID
        {
            get { return m_iLastVisibleVeinPartID; }
        }
    }
}
