using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace Inject
{
    /// <summary>
    /// One model at two detail levels, with vertex and primitive counts stored for each.
    /// </summary>
    public struct ExtModel
    {
        public Model ModelHigh;
        public int NumVerticesHigh;
        public int PrimitiveCountHigh;

        public Model ModelLow;
        public int NumVerticesLow;
        public int PrimitiveCountLow;
    }

    /// <summary>
    /// Shared model holders. The fields stay null until assigned.
    /// </summary>
    public static class Mod
    {
        public static ExtModel cell;
        public static ExtModel slime;
        public static ExtModel bloodvessel;
        public static ExtModel pointyCell;
        public static ExtModel spikedBlobby;
        public static ExtModel tentacle;
        public static ExtModel nomnom;
        public static ExtModel sub;
        public static ExtModel valve;
        public static ExtModel veinSlime;
        public static ExtModel columnThingy;

        public static Model pipe;
        public static Model bombUpper;
        public static Model bombLower;

        public static Model test;
    }

    public static class Fnt
    {
        public static SpriteFont font;
        public static SpriteFont led;
        public static SpriteFont newFont;
        public static SpriteFont newFontRed;
    }

    public static class Snd
    {
        public static SoundEffect beamStart;
        public static SoundEffect beamFire;
        public static SoundEffect splatter;
        public static SoundEffect drain;
        public static SoundEffect die;
        public static SoundEffect charge;
        public static SoundEffect heart;
        public static SoundEffect pling;
        public static SoundEffect laserHum;
        public static SoundEffect beep;
        public static SoundEffect laserShot;
        public static SoundEffect laserShot2;
        public static SoundEffect open;

        public static SoundBank menu_sb;
        public static WaveBank menu_wb;
        public static SoundBank intro_sb;
        public static WaveBank intro_wb;
        public static SoundBank game_sb;
        public static WaveBank game_wb;
        public static SoundBank ending_sb;
        public static WaveBank ending_wb;
        public static SoundBank boss_sb;
        public static WaveBank boss_wb;

        public static Cue interruption;
        public static Cue game;
        public static Cue intro;
        public static Cue ending;
        public static Cue boss;
    }

    public static class Tex
    {
        public static Texture testTexture;
        public static Texture texCat;
        public static Texture texLaser;
        public static Texture greenSlime;
        public static Texture redSlime;
        public static Texture blueSlime;
        public static Texture yellowSlime;
        public static Texture vein;
        public static Texture vein_nrm;
        public static Texture vein_disp;
        public static Texture point;
        public static Texture dot;
        public static Texture2D blood;
        public static Texture laserBullet;
        public static Texture pointerLaser;
        public static Texture3D laserBullet3D;
        public static Texture2D smartInfo;
        public static Texture2D signal;
        public static Texture2D harvest;

        public static Texture2D slimeBarGnd;
        public static Texture2D slimeBarBar;
        public static Texture2D hpGnd;
        public static Texture2D hpBar;
        public static Texture2D deathbg;

        public static Texture redFlesh;
        public static Texture redFlesh_nrm;
        public static Texture redFlesh_occ;
        public static Texture redCaustics;
        public static Texture wetSkin;

        public static Texture blueBerry;
        public static Texture funkyBlob;
        public static Texture strangeSkin;

        public static Texture2D compassGo;
        public static Texture2D compassStay;
        public static Texture2D textbg;

        public static Texture superSlime;
        public static Texture immune;
        public static Texture tube;

        public static Texture slime1;
        public static Texture slime2;

        public static Texture fuzzyPart1;
        public static Texture fuzzyPart2;

        public static Texture greenLaserBall;

        public static Texture armed;
        public static Texture bluelines;
        public static Texture plating;
        public static Texture blueplating;

        public static Texture pinkLaser;
        public static Texture pinkLaserBall;
    }

    /// <summary>
    /// None is 0, so a default GameState means no state.
    /// </summary>
    public enum GameState { None = 0, Intro, Load, Menu, Game, ComingSoon, Credits };

    public enum Side { Left = 0, Right, Back, Front };

    public enum ObjectiveNames { FirstSlime = 0, RunRunRun };

    public enum UpgradeType { FiringSpeed = 0, Damage, Special };

    public enum EntityRole { ImmuneEnemy = 0, ImmuneSystem, Neutral };

    public enum EntityType
    {
        ImmuneCell = 0, RedBloodCell, Bacterium, Reproducer, SmallReproducer,
        /// <summary>
        /// Player is an alias with the same value as ColumnThingy, so the two are indistinguishable
        /// at run time. Virus follows with value 10.
        /// </summary>
        Tentacle, MirrorImage, GiantImmuneCell, TCell, ColumnThingy, Player=ColumnThingy,
        Virus
    }

    public enum EntityState { 
        Spawning = 0, Happy, Electrified, Suffering, Dying, Eaten, Chewing, Drained, Thrown, Off
    }

    namespace Entities
    {
        public enum MirrorImageState
        {
            Wait = 0, Taunt, HomingAttack, SlimeAttack, LaserAttack, LaserElectrify, Hibernating
        }
    }

    internal struct CompassTarget
    {
        public Vector3 Position;
        public bool Active;
    }

    internal struct StackCheckVisibility
    {
        public VeinPart p;
        public float fView;
        public Vector3 vDir;
    }


    /// <summary>
    /// Sprite moved, scaled and coloured through fade-in, start, end and fade-out points. Position,
    /// Color and Scale hold the current interpolated values.
    /// </summary>
    public struct InterpolatedSprite
    {
        /// <summary>
        /// Position on the screen used in the code.
        /// </summary>
        public Vector2 Position;
        /// <summary>
        /// Color of the sprite used in the code.
        /// </summary>
        public Vector4 Color;
        /// <summary>
        /// Scaling of the sprite used in the code.
        /// </summary>
        public float Scale;

        /// <summary>
        /// Where the Sprite starts to fade in.
        /// </summary>
        public Vector2 FadeInPos;
        /// <summary>
        /// Where the Sprite starts its jurney.
        /// </summary>
        public Vector2 StartPos;
        /// <summary>
        /// Where the Sprite will fade out.
        /// </summary>
        public Vector2 EndPos;
        /// <summary>
        /// Where the Sprite stops to fade out.
        /// </summary>
        public Vector2 FadeOutPos;

        /// <summary>
        /// The scaling at the fadein position.
        /// </summary>
        public float FadeInScale;
        /// <summary>
        /// The scaling at the start position.
        /// </summary>
        public float StartScale;
        /// <summary>
        /// The scaling at the end position.
        /// </summary>
        public float EndScale;
        /// <summary>
        /// The scaling when the Sprite fadeout finished. 
        /// </summary>
        public float FadeOutScale;

        /// <summary>
        /// The color at the fadein position.
        /// </summary>
        public Vector4 FadeInColor;
        /// <summary>
        /// The color at the start position.
        /// </summary>
        public Vector4 StartColor;
        /// <summary>
        /// The color at the end position.
        /// </summary>
        public Vector4 EndColor;
        /// <summary>
        /// The color when the Sprite fadeout finished.
        /// </summary>
        public Vector4 FadeOutColor;

        /// <summary>
        /// The time the sprite exists.
        /// </summary>
        public float LifeTime;
        /// <summary>
        /// Time for fade in and out.
        /// </summary>
        public float FadeTime;
        /// <summary>
        /// Timer in ms.
        /// </summary>
        public float Timer;

        public Texture2D Texture;
        public string Text;

        /// <summary>
        /// Phases:
        /// 0 fade in to start
        /// 1 start to end
        /// 2 end to fade out
        /// </summary>
        public int Phase;
    }

    /// <summary>
    /// Time is in seconds. On stays true until the event has fired.
    /// </summary>
    public struct TimeEvent
    {
        public float Time;
        public bool On;
    }

    public struct Cone
    {
        public Vector3 vStart;
        public Vector3 vStartSmall;
        public Vector3 vDir;
        public float fTheta;
        public float fCosThetaSqr;
        public float fCosThetaSqrSmall;
        public float d1, d2;
        public Vector3 vGradStart, vGradEnd;
        public float fUStart;

        public bool bCylinder;
    }

    public struct Laser
    {
        public Vector3 vStart;
        public Vector3 vEnd;
        public Vector3 vOrientation;
        public Vector3 vUp;
        public Vector3 vSide;
        public float fWidth;
        public Color cColor;

        public float fPulse;
        public bool bActive;
    }

    namespace Lasers
    {
        public struct Projectile
        {
            public Vector3 vPosition;
            public Vector3 vDirection;
            public int iLaserID;
            public Vector3 vDestination;
            public float fTraveled;
            public float fTravelTime;
            public float fSpeed;
            public float fStickyTime;
            public float fLength;
            public bool bOn;

            public int[] aiTraveledSplines;
            public float[] afTimeToSpline;
            public int iSplineNum;

            public Entity stickyOn;
            public Vector3 vStickyNormal;

            public bool bHoming;
            public Entity entTarget;


            public float u, a;
            public VeinPart p;
        }
    }

    public struct SplinePosition {
        public float U;
        public float A;
        public float H;
        public float SpeedU;
        public float SpeedA;
        public int SplineNum;
    }


    /* This ist for Interpolating*/
    public struct CamPoint
    {
        public Vector3 Position;
        public Vector3 LookAt;
        public float InterpolationTime;
    }

    
    /// <summary>
    /// Cubic polynomial coefficients with one float per term.
    /// </summary>
    internal struct CubicPolynomial1D
    {
        public float a;
        public float b;
        public float c;
        public float d;
    }

    /// <summary>
    /// The same cubic polynomial with a vector per term, one component per axis.
    /// </summary>
    internal struct CubicPolynomial3D
    {
        public Vector3 a;
        public Vector3 b;
        public Vector3 c;
        public Vector3 d;
    }

    // holds some effects
    public static class Eff {
        public static Effect perPixelSpotFX, postProcessing;
    }

    /// <summary>
    /// A struct to store a list of all entities that have the same types of shining like the effect, the texture, and so on.
    /// </summary>
    public struct EntityGroup {
        public List<Entity> Entities;
        public Effect Effect;
        public EffectTechnique EffectTechnique;
        public EffectTechnique ShadowEffectTechnique;
        public Texture Texture;
    }
}
