using Scorched.Scenes.Battle;
using Scorched.Units;

namespace Scorched.Core.Evaluate {

    /// <summary>
    /// We are given limited ammo to take down a small number of enemies.
    /// 
    /// Ammo required = #enemies x 10.
    /// 
    /// Increase the requirement based on rank.
    /// </summary>
    public class AmmoChallenge : Challenge {

        public AmmoChallenge() {
            Type = ChallengeType.Ammo;
        }

        /// <summary>
        /// Ammo counts down from full. Three stars need at least half left and two need a quarter.
        /// Example: 3 units give 30 before the rank adjustment, so the thresholds are 15 and 7.5.
        /// </summary>
        public override void Init() {
            // End when Ammo reaches zero.
            int maxValue = Session.Instance.ActiveMission.ActiveLevel.Units.Count * 10; // 10x # enemies
            int newMaxValue = (int) GameMechanics.GetDifficultyModifiedValue(maxValue, Session.Instance.ActiveMission.Player.Rank, false);
            Progress.MaxValue = newMaxValue;
            Progress.Value = Progress.MaxValue;
            Progress.Star3Trigger = Progress.MaxValue * 0.5f;
            Progress.Star2Trigger = Progress.MaxValue * 0.25f;
            // This is a fixed amount and does not scale with MaxValue.
            Progress.Star1Trigger = 0.05f; // avoid div by zero
        }

        public override void Start() {
            Progress.Visible = true;
        }

        public override void Consumed(Asset asset, float amount) {
            // Only ammo lowers the counter. Every other asset is ignored.
            if (asset == Asset.Ammo) {
                Progress.Value -= amount;
            }
        }

    }

}
