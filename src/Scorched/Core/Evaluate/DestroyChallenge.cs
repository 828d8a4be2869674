using Scorched.Scenes.Battle;
using UnityEngine;

namespace Scorched.Core.Evaluate {

    /// <summary>
    /// Destroy the enemy's castles.
    /// 
    /// Boxes required = 9, 12 after level 50, 15 after level 100.
    /// 
    /// Star 3 = Destroy ALL
    /// Star 2 = 75% of total boxes
    /// Star 1 = 50% of total boxes
    /// </summary>
    public class DestroyChallenge : Challenge {

        public DestroyChallenge() {
            Type = ChallengeType.Destroy;
        }

        /// <summary>
        /// Init overwrites any value set before it runs.
        /// </summary>
        public int BoxCount { get; set; }

        /// <summary>
        /// The box count depends only on the level index, not on units or rank. Example: level 60
        /// gives 12, so the stars sit at 6, 9 and 12.
        /// </summary>
        public override void Init() {
            BoxCount = 9;
            // This is checked first so that levels above 100 do not stop at 12.
            if (Session.Instance.ActiveMission.LevelIndex > 100) {
                BoxCount = 15;
            } else if (Session.Instance.ActiveMission.LevelIndex > 50) {
                BoxCount = 12; // the requirement rises
            }

            Progress.MaxValue = BoxCount;
            Progress.Value = 0f;
            Progress.Star3Trigger = Progress.MaxValue; // ALL Castles
            Progress.Star2Trigger = Progress.MaxValue * 0.75f;
            Progress.Star1Trigger = Progress.MaxValue * 0.5f;
        }

        public override void Start() {
            Progress.Visible = true;
        }

        public override void Consumed(Asset asset, float amount) {
            if (asset == Asset.Castle) {
                Progress.Value += amount;
            }
        }

    }

}
