/*
 * Checks that HighScore.ComputeScore adds a time bonus to weighted counts, and that ComputeGrade's
 * thresholds each begin one point above a round number.
 */
using Inject;
using Xunit;

namespace Inject.Tests
{
    public class HighScoreTests
    {
        [Fact]
        public void ScoreAddsTheTimeBonusAndTheCounts()
        {
            HighScore score = new HighScore { TimePlayed = 150, CMTraveled = 10, EnemiesHarvested = 1, BloodCellsKilled = 2, MLSlimeFired = 3, EnemiesKilled = 4 };
            // 150 s earns 50000. Each centimetre and each enemy killed earns 10, each slime
            // millilitre 10, and each harvest or blood cell 100.
            Assert.Equal(50000 + 100 + 100 + 200 + 30 + 40, score.ComputeScore());
            // At 400 s the bonus is 0, not negative.
            Assert.Equal(0, new HighScore { TimePlayed = 400 }.ComputeScore());
        }

        [Theory]
        [InlineData(20000, Grade.Weak)]
        [InlineData(20001, Grade.Bad)]
        [InlineData(50000, Grade.Bad)]
        [InlineData(50001, Grade.Ok)]
        [InlineData(60000, Grade.Ok)]
        [InlineData(60001, Grade.Good)]
        [InlineData(1000001, Grade.Excellent)]
        [InlineData(3000001, Grade.WTF)]
        public void GradeBoundariesAreExclusive(int iScore, Grade expected)
        {
            // Ten points per slime millilitre and per decimetre travelled, with no time bonus past 300 s.
            HighScore score = new HighScore { TimePlayed = 300, MLSlimeFired = iScore / 10, CMTraveled = (iScore % 10) / 10f };
            // For example, 20001 gives 2000 ml × 10 + 0.1 cm × 10 = 20001.
            Assert.Equal(iScore, score.ComputeScore());
            Assert.Equal(expected, score.ComputeGrade());
        }
    }
}
