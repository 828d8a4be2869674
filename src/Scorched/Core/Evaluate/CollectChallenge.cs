using Scorched.Scenes.Battle;
using Scorched.Units;

namespace Scorched.Core.Evaluate {

    /// <summary>
    /// Collect lots of stuff.
    /// 
    /// Currency required = #enemies.
    /// Note: stage 1 is 5 enemies; stage 2 is 10 enemies; stage 3 is 15 enemies.
    /// 
    /// Star 3 = ALL
    /// Star 2 = 75%
    /// Star 1 = 50%
    /// </summary>
    public class CollectChallenge : Challenge {

        public CollectChallenge() {
            Type = ChallengeType.Collect;
        }

        /// <summary>
        /// The requirement is one per unit, doubled above level index 50 and tripled above 100.
        /// Example: 10 units at level 75 give 20, so the stars sit at 10, 15 and 20.
        /// </summary>
        public override void Init() {
            int score = Session.Instance.ActiveMission.ActiveLevel.Units.Count;
            // The higher bound is checked first because any index above 100 also passes the test
            // for 50.
            if (Session.Instance.ActiveMission.LevelIndex > 100) {
                score *= 3;
            } else if (Session.Instance.ActiveMission.LevelIndex > 50) {
                score *= 2; // the requirement rises with every 50
            }

            // Score requirement
            Progress.MaxValue = score;
            Progress.Value = 0f;
            Progress.Star3Trigger = Progress.MaxValue; // ALL
            Progress.Star2Trigger = Progress.MaxValue * 0.75f;
            Progress.Star1Trigger = Progress.MaxValue * 0.5f;
        }

        public override void Start() {
            Progress.Visible = true;
        }

        public override void Consumed(Asset asset, float amount) {
            // Collectibles and booty both add to the same total.
            if (asset == Asset.Box || asset == Asset.Booty) {
                Progress.Value += amount;
            }
        }

    }

}
