/*
 * Plain data record for a valve: spline position U, world position and normal, openness, squared
 * size, two flags and four integer IDs.
 */
using Microsoft.Xna.Framework;

namespace Inject
{
    public class Valve
    {
        //where
        public float U;

        // and other infos is stored here
        public Vector3 Pos;
        public Vector3 Normal;
        public float Open;
        public float SizeSqr;
        public bool Semipermeable;
        public bool IsSlime;
        public int SrcID;
        public int SrcID2;
        public int PartnerID;
        public int PartnerValveID;

    }
}
