/*
 * Plain data record for a spawn point: spline position, world placement, spawn timing, squared
 * size, entity type.
 */
using System;
using Microsoft.Xna.Framework;

namespace Inject
{
    public class SpawnHole
    {
        public float U;
        public float A;
        public Vector3 Pos;
        public Vector3 Normal;
        public int SpawnTime;
        public int SpawnTimer;
        public float SizeSqr;
        public EntityType Type;
    }
}
