using System;
using Xunit;

namespace Inject.Tests
{
    /// <summary>
    /// The rules that moving and locking on rest on, checked inside a started game.
    /// </summary>
    public class PlayRuleTests
    {
        [Fact]
        public void AtTheFirstForkTheAngleChoosesTheBranchAndTheTwinTubeTakesOver()
        {
            GameScript.Run(GameScript.StartGame + "# act\n", core =>
            {
                VeinManager veins = core.Game.VeinManager;
                VeinPart fork = veins.GetVeinPart(4);
                Assert.Equal(9, fork.ChooseChild(0.1f));
                Assert.Equal(9, fork.ChooseChild(5.5f));
                Assert.Equal(5, fork.ChooseChild((float)Math.PI));

                VeinPart deadEndWay = veins.GetVeinPart(5);
                Assert.Equal(9, deadEndWay.ChooseSpline(veins.GetVeinPart(9).getCenter(0.5f), 0.5f, 0));
                Assert.Equal(5, deadEndWay.ChooseSpline(deadEndWay.getCenter(0.5f), 0.5f, 0));
            });
        }

        [Fact]
        public void LockOnPrefersImmuneCellsAheadAndCyclesPastTheCurrentTarget()
        {
            GameScript.Run(GameScript.StartGame + "# act\n", core =>
            {
                EntityManager entities = core.Game.EntityManager;
                Player player = core.Game.Player;
                Entity[] all = entities.GetEntities();
                Entity behind = GameScript.SpawnAloneAhead(core, EntityType.ImmuneCell, 0.05f);
                Entity cell = all[entities.Spawn(EntityType.RedBloodCell, 0, 0.6f, player.getAngle(), true)];
                Entity immune = all[entities.Spawn(EntityType.ImmuneCell, 0, 0.6f, player.getAngle(), true)];

                Assert.Same(immune, entities.getNextEntity(player, null, -3, 3, 40.0f, 3.0f, 0.0f, 1.0f));
                Assert.Same(cell, entities.getNextEntity(player, immune, -10.0f, 10.0f, 20.0f, 5.0f, 0.3f, 1.0f));
                Assert.NotSame(behind, entities.getNextEntity(player, cell, -10.0f, 10.0f, 20.0f, 5.0f, 0.3f, 1.0f));
            });
        }
    }
}
