/*
 * Collects shared random helpers and vector geometry for lines, rays and planes. The intersection
 * routines solve start + t·direction against the plane n·P = n·planePoint. A direction within
 * 0.0001 of parallel counts as a hit only if the start already lies on the plane. The distance
 * routines reuse the formula with a plane through the query point, which makes t the projection of
 * that point onto the line.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Inject
{
    public static class MathHelper
    {
        /// <summary>
        /// Single generator shared by every helper here and by callers elsewhere in the game.
        /// </summary>
        public static Random Rnd = new Random();

        public const float TwoPi = (float)(Math.PI * 2.0);
        public const float PiOver2 = (float)(Math.PI / 2.0);

        public static float Min(float value1, float value2)
        {
            return Math.Min(value1, value2);
        }

        public static float Max(float value1, float value2)
        {
            return Math.Max(value1, value2);
        }

        public static Color RndColor()
        {
            return new Color((float)Rnd.NextDouble(), (float)Rnd.NextDouble(), (float)Rnd.NextDouble());
        }

        public static Vector3 RndVector()
        {
            // Each component is uniform in [-1, 1), so the vector lies anywhere in a cube, not on
            // a sphere.
            return new Vector3((float)(Rnd.NextDouble() * 2.0d - 1.0d), (float)(Rnd.NextDouble() * 2.0d - 1.0d), (float)(Rnd.NextDouble() * 2.0d - 1.0d));
        }

        public static Vector3 RndVectorNorm()
        {
            Vector3 vVec = new Vector3((float)(Rnd.NextDouble() * 2.0d - 1.0d), (float)(Rnd.NextDouble() * 2.0d - 1.0d), (float)(Rnd.NextDouble() * 2.0d - 1.0d));
            vVec.Normalize();
            return vVec;
        }

        public static Vector3 RndPositiveVector()
        {
            return new Vector3((float)Rnd.NextDouble(), (float)Rnd.NextDouble(), (float)Rnd.NextDouble());
        }

        public static Vector3 lineNearestPointToPoint(ref Vector3 vStart, ref Vector3 vEnd, ref Vector3 vMiddle)
        {
            // Using the line direction as the normal of a plane through vMiddle makes the hit the
            // foot of the perpendicular from vMiddle on the infinite line. Vector3.Zero comes back
            // when there is no hit.
            Vector3 vNormal = vEnd - vStart;
            vNormal.Normalize();
             Vector3? vHit = MathHelper.lineHitsPlane(vStart, vEnd, vNormal, vMiddle);

             if (!vHit.HasValue)
                 return Vector3.Zero;

            return (Vector3)vHit;
        }

        public static Vector3? lineHitsPlane(Vector3 vStart, Vector3 vEnd, Vector3 vPlaneNormal, Vector3 vPlanePoint)
        {
            Vector3 vNormal = (vEnd - vStart);

            float fPlaneDist = Vector3.Dot(vPlanePoint, vPlaneNormal);
            float fNumerator = Vector3.Dot(vPlaneNormal, vNormal);

            if (Math.Abs(fNumerator) < 0.0001f)
            {
                if (Math.Abs(Vector3.Dot(vStart, vPlaneNormal) - fPlaneDist) < 0.0001f)
                    return vStart;
                else
                    return null;
            }

            // Worked case: start (0,0,0), end (0,0,2), normal (0,0,1) and plane point (0,0,1) give
            // distance 1, numerator 2, t = (0-1)/-2 = 0.5 and hit (0,0,1). t is not limited, so
            // hits beyond either end are returned.
            float fStep = ((Vector3.Dot(vStart, vPlaneNormal) - fPlaneDist) / -fNumerator);

            return vStart + fStep * vNormal;
        }

        public static Vector3? RayHitsPlane(Vector3 vStart, Vector3 vDir, Vector3 vPlaneNormal, Vector3 vPlanePoint)
        {
            float fPlaneDist = Vector3.Dot(vPlanePoint, vPlaneNormal);
            float fNumerator = Vector3.Dot(vPlaneNormal, vDir);

            if (Math.Abs(fNumerator) < 0.0001f)
            {
                if (Math.Abs(Vector3.Dot(vStart, vPlaneNormal) - fPlaneDist) < 0.0001f)
                    return vStart;
                else
                    return null;
            }

            // Same formula as lineHitsPlane with vDir as the step, so t may be negative and points
            // behind the start are returned.
            float fStep = ((Vector3.Dot(vStart, vPlaneNormal) - fPlaneDist) / -fNumerator);
            return vStart + fStep * vDir;
        }

        public static Vector3? lineHitsPlaneCapped(Vector3 vStart, Vector3 vEnd, Vector3 vPlaneNormal, Vector3 vPlanePoint)
        {
            Vector3 vNormal = vEnd - vStart;

            float fPlaneDist = Vector3.Dot(vPlanePoint, vPlaneNormal);
            float fNumerator = Vector3.Dot(vPlaneNormal, vNormal);

            if (Math.Abs(fNumerator) < 0.0001f)
            {
                if (Math.Abs(Vector3.Dot(vStart, vPlaneNormal) - fPlaneDist) < 0.0001f)
                    return vStart;
                else
                    return null;
            }

            float fStep = ((Vector3.Dot(vStart, vPlaneNormal) - fPlaneDist) / -fNumerator);

            // Keeps only hits between vStart (t = 0) and vEnd (t = 1), turning the line into a
            // segment test.
            if (fStep < 0.0f || fStep > 1.0f) // Cap hit in set interval [0;1]
                return null;

            return vStart + fStep * vNormal;
        }

        public static float PointLineDistSqr(Vector3 vPos, Vector3 vStart, Vector3 vEnd)
        {
            Vector3 vNormal = vEnd - vStart;
            Vector3 vPlaneNormal = vNormal;
            vPlaneNormal.Normalize();

            float fPlaneDist = Vector3.Dot(vPos, vPlaneNormal);
            float fNumerator = Vector3.Dot(vPlaneNormal, vNormal);

            // With a unit normal, fNumerator is the segment length and t = normal·(vPos − vStart)
            // / length is the fraction along the segment. For example, start (0,0,0), end (4,0,0)
            // and vPos (1,3,0) give t = 0.25, nearest point (1,0,0) and result 9.
            float fStep = ((Vector3.Dot(vStart, vPlaneNormal) - fPlaneDist) / -fNumerator);

            // Nearest is start or end point

            if (fStep < 0) // Nearest to start
            {
                return Vector3.DistanceSquared(vPos, vStart);
            }
            if (fStep > 1) // Nearest to end
            {
                return Vector3.DistanceSquared(vPos, vEnd);
            }
            
            Vector3 vResult = vStart + (vNormal * fStep);
            return Vector3.DistanceSquared(vPos, vResult);
        }

        public static float PointRayDistSqr(Vector3 vPos, Vector3 vStart, Vector3 vDir)
        {
            Vector3 vPlaneNormal = vDir;

            float fPlaneDist = Vector3.Dot(vPos, vPlaneNormal);
            float fNumerator = Vector3.Dot(vPlaneNormal, vDir);

            // vDir is not normalized, so fNumerator is its squared length and t is the projection
            // factor. t is not clamped: vStart (0,0,0), vDir (2,0,0) and vPos (-1,1,0) give t =
            // -0.5, point (-1,0,0) and result 1.
            float fStep = ((Vector3.Dot(vStart, vPlaneNormal) - fPlaneDist) / -fNumerator);

            Vector3 vResult = vStart + (vDir * fStep);
            return Vector3.DistanceSquared(vPos, vResult);
        }

        public static Vector4 PointLineDistHit(Vector3 vPos, Vector3 vStart, Vector3 vEnd)
        {
            Vector3 vNormal = vEnd - vStart;
            Vector3 vPlaneNormal = vNormal;
            vPlaneNormal.Normalize();

            float fPlaneDist = Vector3.Dot(vPos, vPlaneNormal);
            float fNumerator = Vector3.Dot(vPlaneNormal, vNormal);

            // Same t as PointLineDistSqr. The w component of the result holds the plain, unsquared
            // distance to the clamped nearest point.
            float fStep = ((Vector3.Dot(vStart, vPlaneNormal) - fPlaneDist) / -fNumerator);
            Vector3 vResult = vStart + (vNormal * fStep); // vResult = nearest point on CapsuleLine
            float fDist = Vector3.Distance(vPos, vResult);
            // Nearest is start or end point

            if (fStep < 0) // Nearest to start
            {
                vResult = vStart;
                fDist = Vector3.Distance(vPos,vStart);
            } else if (fStep > 1) // Nearest to end
            {
                vResult = vEnd;
                fDist = Vector3.Distance(vPos, vEnd);
            }
            return new Vector4(vResult, fDist);
        }


        public static float LineLineDistSqr(Vector3 vStart1, Vector3 vEnd1, Vector3 vStart2, Vector3 vEnd2, out Vector3? vHit)
        {
            Vector3 vNormal1 = vEnd1 - vStart1;
            Vector3 vNormal2 = vEnd2 - vStart2;

            // The cross product is perpendicular to both segments, and each plane below contains
            // one segment and this common perpendicular.
            Vector3 vOrtho1 = Vector3.Cross(vNormal1, vNormal2);

            Vector3 vPlane1 = Vector3.Cross(vOrtho1, vNormal1);
            Vector3 vPlane2 = Vector3.Cross(vOrtho1, vNormal2);

            vPlane1.Normalize();
            vPlane2.Normalize();

            // Cutting segment 1 with the plane holding segment 2 gives the point on segment 1
            // closest to segment 2; the second call gives its partner.
            Vector3? vNearest1 = lineHitsPlaneCapped(vStart1, vEnd1, vPlane2, vStart2);
            Vector3? vNearest2 = lineHitsPlaneCapped(vStart2, vEnd2, vPlane1, vStart1);

            if (!vNearest1.HasValue || !vNearest2.HasValue)
            {
                vHit = null;
                // 99999 is a large sentinel for when either closest point falls outside its
                // segment, and vHit is then null.
                return 99999f;
            }
            
            // vHit reports the closest point on the first segment.
            vHit = vNearest1;
            return Vector3.DistanceSquared((Vector3)vNearest1, (Vector3)vNearest2);
        }

        public static Vector3? LineHitsBox(ref Vector3 vStart, ref Vector3 vEnd, ref Vector3 vPos, ref Vector3 vUp, ref Vector3 vSide, ref Vector3 vFront,
            float fWidth, float fLength, float fHeight)
        {
            return null;
        }
    }
}
