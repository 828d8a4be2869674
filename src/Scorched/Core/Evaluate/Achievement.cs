/*
 * Keeps a level's timing record: a reference time, the best time so far and the latest time, and
 * grades the latest time against cut fractions read from Defaults. SetLevelTime writes LevelTime
 * after construction and keeps BestLevelTime as the lowest nonzero time seen.
 */
using Scorched.Core.Data;
using Newtonsoft.Json;

namespace Scorched.Core.Evaluate {
    public class Achievement {

        public enum Level {
            Low,
            Middle,
            High
        }

        public Achievement() {
            DefaultLevelTime = 0.0f;
            BestLevelTime = 0.0f;
            LevelTime = 0.0f;
        }

        public Achievement(float defaultLevelTime, float bestLevelTime, float levelTime) {
            DefaultLevelTime = defaultLevelTime;
            BestLevelTime = bestLevelTime;
            LevelTime = levelTime;
        }

        public float DefaultLevelTime { get; set; }

        public float BestLevelTime { get; set; }

        public float LevelTime { get; private set; }

        /// <summary>
        /// Each cut is a fraction of DefaultLevelTime added to it. With dt 100, HighCut 0.1 and
        /// LowCut 0.5, a time of 110 or less is High, 150 or more is Low, and anything between is
        /// Middle. High is tested first, so it wins if the cuts overlap.
        /// </summary>
        public Level GetAchievementLevel() {
            float dt = DefaultLevelTime;
            if (LevelTime <= dt + dt * Defaults.Get<float>("Levels.Achievement.HighCut")) {
                return Level.High;
            } else if (LevelTime >= dt + dt * Defaults.Get<float>("Levels.Achievement.LowCut")) {
                return Level.Low;
            } else {
                return Level.Middle;
            }
        }

        /// <summary>
        /// Only a recorded time above one second counts as finished, so the zero left by the
        /// default constructor does not.
        /// </summary>
        [JsonIgnore]
        public bool Accomplished { get { return LevelTime > 1.0f; } }

        public void SetLevelTime(float time) {
            LevelTime = time;
            // The first time is the best one (zero means none yet); after that only a faster time
            // replaces it, and equal or slower times leave it unchanged.
            if (BestLevelTime == 0.0f || LevelTime < BestLevelTime) {
                BestLevelTime = time;
            }
        }
    }
}
