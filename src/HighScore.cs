/*
 * Collects counters from one play session and turns them into a numeric score and a Grade band.
 */
using System;
using System.Linq;

namespace Inject
{
    public enum Grade { WTF = -1, Excellent = 0, Good = 1, Ok = 2, Bad = 3, Weak = 4 };

    public class HighScore
    {
        public HighScore()
        {
        }

        #region Properties
        public float CMTraveled { get; set; }

        public int EnemiesHarvested { get; set; }

        public int EnemiesKilled { get; set; }

        public float TimePlayed { get; set; }

        public int BloodCellsKilled { get; set; }

        public int MLSlimeFired { get; set; }
        #endregion

        #region Methods
        public Grade ComputeGrade()
        {
            int score = ComputeScore();
            // Thresholds are checked from the highest down and use strict comparisons. A score of
            // exactly 60000 is Ok, and 55000 is also Ok.
            if (score > 3000000)
                return Grade.WTF;
            else if (score > 1000000)
                return Grade.Excellent;
            else if (score > 60000)
                return Grade.Good;
            else if (score > 50000)
                return Grade.Ok;
            else if (score > 20000)
                return Grade.Bad;
            else 
                return Grade.Weak;
        }

        public int ComputeScore()
        {
            // The time bonus falls linearly from 100000 at zero seconds to 0 at 300 seconds or
            // more. For example, 150 seconds gives 50000 before the weighted counters are added.
            // The sum is truncated to an int.
            return (int)(Math.Max(0, 1 - TimePlayed / 300) * 100000 + CMTraveled * 10 + EnemiesHarvested * 100 + BloodCellsKilled*100 + MLSlimeFired*10 + EnemiesKilled*10);
        }
        #endregion
    }
}
