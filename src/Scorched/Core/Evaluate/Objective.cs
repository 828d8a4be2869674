/*
 * Tracks one battle's outcome in a singleton that Initialize replaces each time, pairing a Result
 * with the level's Challenge handler. Evaluate derives the result from which side still has living
 * units, and TimeIsUp settles it when the clock runs out; both stop the battle timer and the
 * challenge. LevelStarted, ChangeActiveUnit and UnitDestroyed add up LevelTime in real seconds,
 * counting only the stretches while a player unit is active. A StartTime of zero means no stretch
 * is running.
 */
using Scorched.Audio;
using Scorched.Scenes.Battle;
using Scorched.Units;
using Newtonsoft.Json;
using UnityEngine;

namespace Scorched.Core.Evaluate {
    public class Objective {

        private static Objective instance;

        private Objective() {
            Result = Result.Ongoing;
        }

        public Result Result { get; set; }
        public Challenge Challenge { get; set; }

        /// <summary>
        /// Null until Initialize has been called once.
        /// </summary>
        public static Objective Instance { get { { return instance; } } }

        public static void Initialize(BattleProgress progress, ChallengeType challengeType) {
            instance = new Objective();
            instance.Challenge = challengeType.Processor(progress);
            instance.Challenge.Init();
        }

        private float StartTime { get; set; }
        public float LevelTime { get; set; }

        public void Evaluate() {
            UnitManager manager = SceneController.Instance<BattleSceneController>().UnitManager;
            bool playerUnitAlive = false;
            bool enemyUnitAlive = false;
            foreach (var u in manager.Units) {
                if (u.IsPlayerControlled && u.Alive) {
                    playerUnitAlive = true;
                }
                if (!u.IsPlayerControlled && u.Alive) {
                    enemyUnitAlive = true;
                }
            }

            if (playerUnitAlive && enemyUnitAlive) {
                Result = Result.Ongoing;
            } else {
                // If neither side has a living unit, the result is Failed, because Success needs a
                // living player unit.
                Result = playerUnitAlive ? Result.Success : Result.Failed;
                SceneController.Instance<BattleSceneController>().Timer.StopTimer(true);
                Challenge.Stop();
            }
        }

        public void LevelStarted() {
            LevelTime = 0.0f;
            StartTime = 0.0f;
            Challenge.Start();
            // In continuous-order levels the clock starts at once; otherwise it starts when a
            // player unit becomes active.
            if (Session.Instance.ActiveMission.ActiveLevel.Order == Core.BattleOrder.Continuous) {
                StartTime = Time.realtimeSinceStartup;
            }
        }

        public void ChangeActiveUnit(Unit unit) {
            Challenge.ChangeActiveUnit(unit);
            // A player unit becoming active sets StartTime to now. A non-player unit closes any
            // running stretch into LevelTime. For example, a start at 12.0 s and a switch at 20.5
            // s add 8.5.
            if (unit.IsPlayerControlled) {
                StartTime = Time.realtimeSinceStartup;
            } else {
                if (StartTime > 0.0f) {
                    LevelTime += Time.realtimeSinceStartup - StartTime;
                    StartTime = 0.0f;
                }
            }
        }

        /// <summary>
        /// Evaluate runs first, so the final stretch is only added once a result other than Ongoing
        /// has been set.
        /// </summary>
        public void UnitDestroyed() {
            Evaluate();
            if (Result != Result.Ongoing) {
                // Adds the final running stretch once the battle ends; StartTime is cleared, so a
                // second call does not count it again.
                if (StartTime > 0.0f) {
                    LevelTime += Time.realtimeSinceStartup - StartTime;
                    StartTime = 0.0f;
                }
            }
        }

        /// <summary>
        /// The progress bar's clock has run out (its OnDone): surviving until then wins, any other
        /// timed challenge is lost.
        /// </summary>
        public void TimeIsUp() {
            Result = Challenge.Type == ChallengeType.Survive ? Result.Success : Result.Failed;
            SceneController.Instance<BattleSceneController>().Timer.StopTimer(true);
            Challenge.Stop();
        }
    }
}
