/*
 * Holds one objective's state in public fields with no logic: two points, two texts, a squared
 * activation distance, an ID and two flags.
 */
using Microsoft.Xna.Framework;

namespace Inject
{
    public class Objective
    {
        public Vector3 Destination;
        public Vector3 Start;
        public string MissionText;
        public string CompleteText;
        public float ActivationDistanceSqr;
        public int CompassID;
        public bool Activated;
        public bool Completed;
    }
}
