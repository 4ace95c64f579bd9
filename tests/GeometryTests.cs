/*
 * Checks the MathHelper intersection and distance helpers on small hand-picked cases, mostly
 * against the plane through the origin with normal Up. A final test then runs the game and checks
 * that a wall hit on a vein part maps back to its u.
 */
using Inject;
using Microsoft.Xna.Framework;
using Xunit;

namespace Inject.Tests
{
    /// <summary>
    /// The geometry rules that the lasers, the camera and the veins rest on.
    /// </summary>
    public class GeometryTests
    {
        private static readonly Vector3 Up = Vector3.Up;

        [Fact]
        public void LineHitsPlaneIsUnclampedAndParallelLinesHitOnlyInThePlane()
        {
            // The segment from y = 2 to y = 1 never reaches y = 0, yet a hit is returned: the line
            // is extended past its end.
            Assert.Equal(new Vector3(1, 0, 1), MathHelper.lineHitsPlane(new Vector3(1, 2, 1), new Vector3(1, 1, 1), Up, Vector3.Zero));
            // A parallel line above the plane gives null, while a parallel line lying in the plane
            // returns its start point.
            Assert.Null(MathHelper.lineHitsPlane(new Vector3(0, 1, 0), new Vector3(5, 1, 0), Up, Vector3.Zero));
            Assert.Equal(new Vector3(2, 0, 0), MathHelper.lineHitsPlane(new Vector3(2, 0, 0), new Vector3(5, 0, 0), Up, Vector3.Zero));
        }

        [Fact]
        public void LineHitsPlaneCappedOnlyCountsHitsOnTheSegment()
        {
            // This is the same segment that hit when unclamped. Capped, it gives null, and only a
            // segment crossing y = 0 hits.
            Assert.Null(MathHelper.lineHitsPlaneCapped(new Vector3(1, 2, 1), new Vector3(1, 1, 1), Up, Vector3.Zero));
            Assert.Equal(new Vector3(1, 0, 1), MathHelper.lineHitsPlaneCapped(new Vector3(1, 2, 1), new Vector3(1, -2, 1), Up, Vector3.Zero));
        }

        [Fact]
        public void RayHitsPlaneScalesTheStepByTheDirection()
        {
            // A direction of length 10 lands on the same point as a unit one would, so the hit
            // does not depend on the direction's length.
            Assert.Equal(new Vector3(0, 0, 0), MathHelper.RayHitsPlane(new Vector3(0, 3, 0), new Vector3(0, -10, 0), Up, Vector3.Zero));
            // Starting below the plane and pointing away from it still returns the origin, so a
            // negative step along the direction is accepted.
            Assert.Equal(new Vector3(0, 0, 0), MathHelper.RayHitsPlane(new Vector3(0, -3, 0), new Vector3(0, -1, 0), Up, Vector3.Zero));
            Assert.Null(MathHelper.RayHitsPlane(new Vector3(0, 1, 0), Vector3.Right, Up, Vector3.Zero));
        }

        [Fact]
        public void PointLineDistanceIsClampedToTheEndPoints()
        {
            Vector3 a = Vector3.Zero, b = new Vector3(10, 0, 0);
            // The point (5,2,0) is above the middle of the segment, so the distance is the
            // perpendicular one: 2 squared gives 4.
            Assert.Equal(4f, MathHelper.PointLineDistSqr(new Vector3(5, 2, 0), a, b), 4);
            // The point lies before a, so it is measured to a: 3² + 1² = 10.
            Assert.Equal(9f + 1f, MathHelper.PointLineDistSqr(new Vector3(-3, 1, 0), a, b), 4);
            Assert.Equal(4f, MathHelper.PointLineDistSqr(new Vector3(12, 0, 0), a, b), 4);
        }

        [Fact]
        public void LineLineDistanceFindsTheNearestApproachOrMissesOrFailsWhenParallel()
        {
            Vector3? vHit;
            // The second segment crosses over x = 1 at height 3. The nearest approach is 3,
            // squared to 9, and the hit is reported on the first segment.
            float fDist = MathHelper.LineLineDistSqr(new Vector3(-5, 0, 0), new Vector3(5, 0, 0), new Vector3(1, 3, -5), new Vector3(1, 3, 5), out vHit);
            Assert.Equal(9f, fDist, 4);
            Assert.Equal(new Vector3(1, 0, 0), vHit.Value);

            // At x = 8 the nearest point would lie past the first segment's end at x = 5. The
            // result is then the 99999 sentinel with no hit.
            fDist = MathHelper.LineLineDistSqr(new Vector3(-5, 0, 0), new Vector3(5, 0, 0), new Vector3(8, 3, -5), new Vector3(8, 3, 5), out vHit);
            Assert.Equal(99999f, fDist);
            Assert.Null(vHit);

            // Parallel segments have no common perpendicular: the plane normals become NaN.
            fDist = MathHelper.LineLineDistSqr(Vector3.Zero, new Vector3(5, 0, 0), new Vector3(0, 1, 0), new Vector3(5, 1, 0), out vHit);
            Assert.True(float.IsNaN(fDist));
        }

        [Fact]
        public void AWallHitRecordsItsPieceAndMapsBackToItsUWhicheverWayThePiecesAreWalked()
        {
            GameScript.Run(GameScript.StartGame + "# act\n", core =>
            {
                VeinPart part = core.Game.VeinManager.GetVeinPart(2);
                Vector3 vCenter = part.getCenter(0.45f);
                // vEnd lies twice as far from the centre as the wall point at u 0.45, a 0.5, so
                // the segment is sure to cross the wall.
                Vector3 vEnd = vCenter + (part.GetExactSplinePosition(0.45f, 0.5f) - vCenter) * 2;
                // Both walk directions must record the same piece, 4, and give back u = 0.45 to
                // two places.
                foreach (bool bReverse in new[] { false, true })
                {
                    float t, u, a;
                    Vector3 vHit = part.LineIntersection(ref vCenter, ref vEnd, out t, bReverse, false).Value;
                    Assert.Equal(4, part.LastHitCone);
                    part.GetUAByCone(part.LastHitCone, ref vHit, out u, out a);
                    Assert.Equal(0.45f, u, 2);
                }
            });
        }
    }
}
