using Scorched.Scenes.Battle;
using Scorched.Units;

namespace Scorched.Core.Evaluate {

    /// <summary>
    /// Survive until the battle timer reaches the end.
    /// 
    /// On your turn, time does not grow. On the enemy turn, time grows.
    /// Survive the attack of the enemy and wait for the time to run out.
    /// 
    /// Time required = Rank-adjusted max time. 
    /// Note: apply modifiers for your current rank in the game. 
    ///       You can calculate the time required on your own based on the amount of ammo required.
    /// </summary>
    public class SurviveChallenge : Challenge {

        public SurviveChallenge() {
            Type = ChallengeType.Survive;
        }

        /// <summary>
        /// Value counts up from zero, unlike the time challenges, and the rank adjustment is called
        /// with true instead of false. Example: 40 seconds becomes 60 with the 50% extra, so the
        /// stars sit at 30, 45 and 60.
        /// </summary>
        public override void Init() {
            // Call GameMechanics here to calculate the time based on # of ammo.
            float maxTime = GameMechanics.CalculateLevelTime(Session.Instance.ActiveMission.ActiveLevel);

            // Adjust the time based on your current rank.
            float newMaxTime = GameMechanics.GetDifficultyModifiedValue(maxTime, Session.Instance.ActiveMission.Player.Rank, true);

            Progress.MaxValue = newMaxTime * 1.5f; // allow 50% extra time
            Progress.Value = 0f;
            Progress.Star1Trigger = Progress.MaxValue * 0.5f; // 50% of the total time required
            Progress.Star2Trigger = Progress.MaxValue * 0.75f; // 75% of the total time
            Progress.Star3Trigger = Progress.MaxValue; // 100%
        }

        public override void Start() {
            Progress.Visible = true;
            // On continuous levels time grows from the start instead of waiting for a turn change.
            if (Session.Instance.ActiveMission.ActiveLevel.Order == BattleOrder.Continuous) {
                Progress.TimeBased = BattleProgress.TimeBase.Grow; // only running out of time will end this
            }
        }

        /// <summary>
        /// Time grows only while a unit that is not player-controlled is active, so it advances on
        /// enemy turns.
        /// </summary>
        public override void ChangeActiveUnit(Unit unit) {
            if (unit.IsPlayerControlled) {
                Progress.TimeBased = BattleProgress.TimeBase.None;
            } else {
                Progress.TimeBased = BattleProgress.TimeBase.Grow; // only running out of time will end this
            }
        }

        /// <summary>
        /// A successful objective always earns three stars, whatever the progress. Otherwise the
        /// count comes from Progress.
        /// </summary>
        public override int GetStarCount() {
            // Win
            if (Objective.Instance.Result == Result.Success) {
                return 3;
            }

            return Progress.ActiveStarCount;
        }

    }

}
