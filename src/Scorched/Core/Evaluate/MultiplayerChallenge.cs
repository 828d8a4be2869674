using Scorched.Scenes.Battle;
using Scorched.Units;

namespace Scorched.Core.Evaluate {

    /// <summary>
    /// Do the trick in the available time.
    /// 
    /// Time required = base required time (rank modified).
    /// Note: the more ammo you have, you are asked to hit more targets.
    ///       the time is related to the amount of ammo required.
    /// </summary>
    public class MultiplayerChallenge : Challenge {

        public MultiplayerChallenge() {
            Type = ChallengeType.Multiplayer;
        }

        /// <summary>
        /// Time counts down from the rank-adjusted level time plus 25%. Example: 40 seconds becomes
        /// 50, so three stars need 25 left, two need 12.5, and one only 0.05.
        /// </summary>
        public override void Init() {
            // Call GameMechanics here to calculate the time based on # of ammo.
            float maxTime = GameMechanics.CalculateLevelTime(Session.Instance.ActiveMission.ActiveLevel);

            // Adjust the time based on your current rank.
            float newMaxTime = GameMechanics.GetDifficultyModifiedValue(maxTime, Session.Instance.ActiveMission.Player.Rank, false);

            Progress.MaxValue = newMaxTime * 1.25f; // allow 25% extra time
            Progress.Value = Progress.MaxValue;
            Progress.Star3Trigger = Progress.MaxValue * 0.5f;
            Progress.Star2Trigger = Progress.MaxValue * 0.25f;
            Progress.Star1Trigger = 0.05f; // a tiny chance to barely complete the mission
        }

        public override void Start() {
            Progress.Visible = true;
            // Continuous levels start the clock at once. Otherwise TimeBased stays as it was until
            // ChangeActiveUnit sets it.
            if (Session.Instance.ActiveMission.ActiveLevel.Order == BattleOrder.Continuous) {
                Progress.TimeBased = BattleProgress.TimeBase.Wane; // only running out of time will end this
            }
        }

        /// <summary>
        /// The clock runs only while a player-controlled unit is active and stops on other turns.
        /// </summary>
        public override void ChangeActiveUnit(Unit unit) {
            if (unit.IsPlayerControlled) {
                Progress.TimeBased = BattleProgress.TimeBase.Wane; // only running out of time will end this
            } else {
                Progress.TimeBased = BattleProgress.TimeBase.None;
            }
        }

    }

}
