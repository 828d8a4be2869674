/*
 * Base for missions stored through Persistent: it holds the level list, derives per-level random
 * seeds and a repeating challenge schedule from fixed defaults, and lays out each level's stop
 * position and control point. InitLevels must run before the seed, challenge and position members
 * are used. Seeds and Challenges are not serialized; they are rebuilt from Levels.RootSeed each
 * time, so the same defaults give the same map and schedule. Subclasses supply StartScene, which
 * both StartMission and Retreat call. ConvertAchievements moves star ratings from the older Levels
 * list into LevelData and saves the mission.
 */
using Scorched.Core.Battle;
using Scorched.Core.Data;
using Scorched.Core.Evaluate;
using Scorched.Core.Player;

using System.Collections.Generic;

using UnityEngine;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using CyviLin.Util;
using Achievement = Scorched.Core.Evaluate.Achievement;
using Debug = UnityEngine.Debug;

namespace Scorched.Core {

    public abstract class Mission : Persistent {
        [JsonIgnore]
        private const int maxSeedCount = 250;
        /// <summary>
        /// Levels below UpperGap are always Time challenges, and every UpperGap-th slot of the
        /// schedule is reserved for Time too.
        /// </summary>
        protected const int UpperGap = 10;

        [JsonIgnore]
        public int[] Seeds;
        [JsonIgnore]
        private int maxChallengeCount;
        [JsonIgnore]
        public ChallengeType[] Challenges;

        [JsonIgnore]
        public CareerMission AsCareer { get { return (CareerMission)this; } }

        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        [JsonIgnore]
        public string PersistentName { get { return string.Format(Config.MissionFilePrefix, Id); } }

        public bool MultiplayerEnabled { get; set; }

        public MissionPlayer Player { get; set; }

        /// <summary>
        /// Loads a bundled JSON mission from Resources, builds it as a CareerMission with a fresh
        /// player and multiplayer on, and saves it at once under its Id-based file name.
        /// </summary>
        public static Mission ReadFromDefault(string name) {
            TextAsset txt = Resources.Load<TextAsset>("Missions/" + name);
            var jobject = JObject.Parse(txt.text);
            var mission = CareerMission.Create(jobject);
            mission.Player = new MissionPlayer();
            mission.MultiplayerEnabled = true;
            mission.Save(mission.PersistentName, true);
            return mission;
        }

        [JsonIgnore]
        public virtual Level ActiveLevel { get; set; }

        protected abstract void StartScene();

        public virtual void StartMission() {
            StartScene();
        }

        public virtual void InitiateBattle() {
            Session.Instance.Restarted = false;
        }

        public virtual void EvaluateBattle() {

        }

        /// <summary>
        /// Counts the retreat and goes back to the mission scene without evaluating the battle.
        /// </summary>
        public void Retreat() {
            Player.RetreatedBattles++;
            StartScene();
        }

        public int LevelIndex { get; set; }
        public List<LevelData> LevelData { get; set; }
        //backward compatibility
        public List<LevelHead> Levels { get; set; }

        [JsonIgnore]
        public LevelData ActiveLevelData { get { return LevelData[LevelIndex]; } }
        [JsonIgnore]
        public int LevelSeed { get { return Seeds[LevelIndex % maxSeedCount]; } }
        [JsonIgnore]
        public ChallengeType ChallengeType { get { return LevelIndex < UpperGap ? ChallengeType.Time : Challenges[LevelIndex % maxChallengeCount]; } }
        [JsonIgnore]
        public int LevelCount { get { return LevelData.Count; } }
        [JsonIgnore]
        public int TopAvailableLevel {
            get {
                for (int levelIndex = LevelIndex; levelIndex < LevelCount; levelIndex++) {
                    if (!LevelData[levelIndex].Available) {
                        if (LevelData[levelIndex - 1].Available) {
                            return levelIndex - 1;
                        }
                    }
                }

                return LevelIndex;
            }
        }

        protected void InitLevels() {
            // Random level params
            Rnd.SetSeed(Defaults.Get<int>("Levels.RootSeed"));
            Seeds = new int[maxSeedCount];
            for (int i = 0; i < maxSeedCount; i++) {
                Seeds[i] = Rnd.Range(0, int.MaxValue);
            }

            maxChallengeCount = Defaults.Get<int>("Challenges.Range");
            InitChallenges();

            // A mission with no saved level data gets 20 default levels.
            if (LevelData == null) {
                LevelData = new List<LevelData>();
                for (int i = 0; i < 20; i++) {
                    var levelData = new LevelData();
                    LevelData.Add(levelData);
                }
            }

            // Levels must be initialized in ascending order, because each stop position reads the
            // positions of the two levels before it.
            for (int i = 0; i < LevelData.Count; i++) {
                InitLevel(i);
            }
        }

        private void InitChallenges() {
            Challenges = new ChallengeType[maxChallengeCount];
            for (int i = 0; i < maxChallengeCount; i++) {
                Challenges[i] = ChallengeType.None;
            }

            // Reserves indices UpperGap−1, 2·UpperGap−1 and so on for Time; with a range of 40
            // these are 9, 19, 29 and 39.
            for (int i = UpperGap - 1; i < maxChallengeCount; i += UpperGap) {
                Challenges[i] = ChallengeType.Time;
            }

            List<ChallengeType> clist = new List<ChallengeType>();
            // Each key is a percentage of the schedule length, rounded down by integer division. A
            // range of 40 with Ammo 15 gives 6 Ammo entries.
            int chNum = (maxChallengeCount * Defaults.Get<int>("Challenges.Ammo")) / 100;
            for (int i = 0; i < chNum; i++) {
                clist.Add(ChallengeType.Ammo);
            }
            chNum = (maxChallengeCount * Defaults.Get<int>("Challenges.Collect")) / 100;
            for (int i = 0; i < chNum; i++) {
                clist.Add(ChallengeType.Collect);
            }
            chNum = (maxChallengeCount * Defaults.Get<int>("Challenges.Destroy")) / 100;
            for (int i = 0; i < chNum; i++) {
                clist.Add(ChallengeType.Destroy);
            }
            chNum = (maxChallengeCount * Defaults.Get<int>("Challenges.Survive")) / 100;
            for (int i = 0; i < chNum; i++) {
                clist.Add(ChallengeType.Survive);
            }
            chNum = (maxChallengeCount * Defaults.Get<int>("Challenges.Multiplayer")) / 100;
            for (int i = 0; i < chNum; i++) {
                clist.Add(ChallengeType.Multiplayer);
            }

            // Places the pooled types at even spacing, starting half a gap in. A range of 40 with
            // 8 pooled entries gives a gap of 5 and slots 2.5, 7.5, 12.5 and so on, truncated to
            // 2, 7, 12. With an empty pool the gap is infinity and the loop is skipped, leaving
            // everything to the fill below.
            float slotGap = (float)maxChallengeCount / clist.Count;
            float slot = slotGap / 2.0f;
            while (slot < maxChallengeCount) {
                int slotInt = (int)slot;
                // An occupied slot moves forward to the next free one, wrapping to 0 at the end.
                // This requires at least one None slot to remain.
                while (Challenges[slotInt] != ChallengeType.None) {
                    slotInt++;
                    if (slotInt >= maxChallengeCount) {
                        slotInt = 0;
                    }
                }
                // Each slot takes a random remaining type, and removing it ensures every pooled
                // entry is placed exactly once.
                int clistIndex = Rnd.Next(clist.Count);
                Challenges[slotInt] = clist[clistIndex];
                clist.RemoveAt(clistIndex);
                if (clist.Count == 0) {
                    break;
                }
                slot += slotGap;
            }
            // Fill the rest
            for (int i = 0; i < maxChallengeCount; i++) {
                if (Challenges[i] == ChallengeType.None) {
                    Challenges[i] = ChallengeType.Time;
                }
            }
        }

        /// <summary>
        /// Applies the ChallengeType rule to any level index, not just the active one.
        /// </summary>
        public ChallengeType GetChallengeOf(int index) {
            return index < UpperGap ? ChallengeType.Time : Challenges[index % maxChallengeCount];
        }

        protected void InitLevel(int index) {
            LevelData curLevelData = LevelData[index];
            curLevelData.Index = index;

            // Level n draws from the seed of level n−1, and level 0 uses Seeds[0] as well, so
            // levels 0 and 1 start from the same seed.
            if (index == 0) {
                Rnd.SetSeed(Seeds[index]);
                curLevelData.PreviousLevel = null;
            } else {
                Rnd.SetSeed(Seeds[(index - 1) % maxSeedCount]);
                curLevelData.PreviousLevel = LevelData[index - 1];
            }
            // Promoting levels raise the minimum stop height by 85.
            curLevelData.StopPosition = CalculateStopPosition(index, curLevelData.Promoting ? 85 : 0);
            curLevelData.ControlPoint = CalculateControlPoint(curLevelData.StopPosition);
        }

        // helper methods /////////////////////////////////////////////////////////////////////

        private Vector3 CalculateStopPosition(int index, float heightModifier) {
            float minHeight = LevelBasics.MinStopHeight + heightModifier;
            // A level with no predecessor compares against a point at x 10000, y 0.
            Vector3 prevPos = new Vector3(10000.0f, 0.0f, 0.0f);
            Vector3 prev2Pos = new Vector3(10000.0f, 0.0f, 0.0f);

            if (index - 1 >= 0) {
                prevPos = LevelData[index - 1].StopPosition;
            }
            if (index - 2 >= 0) {
                prev2Pos = LevelData[index - 2].StopPosition;
            }

            float x = index == 0 || index == LevelData.Count - 1 ?
                0 : Rnd.Range(-60.0f, 60.0f);

            float y = Rnd.Range(minHeight, LevelBasics.MaxStopHeight);
            var pos = new Vector3(x, y, 0.0f);

            int cnt = 0;
            // Distance is measured to the previous stop shifted left by SliceWidth; the height
            // check uses the stop two levels back.
            while (Distance(prevPos, pos) < LevelBasics.MinDistance || HeightDifference(prev2Pos.y, pos.y) < LevelBasics.MinHeightDiff) {
                pos.y = Rnd.Range(minHeight, LevelBasics.MaxStopHeight);
                if (++cnt > 20) {
                    Debug.Log("CSPos: give it up...");
                    break;
                }
            }
            return pos;
        }

        private static Vector3 CalculateControlPoint(Vector3 stopPosition) {
            Vector3 controlPoint = new Vector3(stopPosition.x, stopPosition.y, stopPosition.z);
            // The control point sits 70 to 100 units to the right of the stop and up to 100 above
            // or below it.
            controlPoint.x += Rnd.Range(70, 100);
            controlPoint.y += Rnd.Range(-100, 100);
            return controlPoint;
        }

        private static float Distance(Vector3 prevPos, Vector3 pos) {
            var shifted = new Vector3(prevPos.x - LevelBasics.SliceWidth, prevPos.y, prevPos.z);
            return Vector3.Distance(shifted, pos);
        }

        private static float HeightDifference(float value1, float value2) {
            // Compares magnitudes, so heights 30 and −30 differ by 0.
            return Mathf.Abs(Mathf.Abs(value1) - Mathf.Abs(value2));
        }

        /// <summary>
        /// Old entries with an accomplished achievement get stars by grade: Low 1, Middle 2, High
        /// 3. Others keep their current star count. Replacing Levels with an empty list and saving
        /// means a later call finds nothing to convert.
        /// </summary>
        public void ConvertAchievements() {
            if (Levels != null && Levels.Count > 0) {
                if (LevelData == null) {
                    LevelData = new List<LevelData>();
                }
                for (int i = 0; i < Levels.Count; i++) {
                    LevelData lvdata;
                    // An old level past the end of LevelData gets a new entry, appended below;
                    // the others are written into the entry already there.
                    if (LevelData.Count <= i) {
                        lvdata = new LevelData();
                    } else {
                        lvdata = LevelData[i];
                    }
                    if (Levels[i].Achievement.Accomplished) {
                        switch (Levels[i].Achievement.GetAchievementLevel()) {
                            case Achievement.Level.Low:
                                lvdata.StarCount = 1;
                                break;
                            case Achievement.Level.Middle:
                                lvdata.StarCount = 2;
                                break;
                            case Achievement.Level.High:
                                lvdata.StarCount = 3;
                                break;
                            default:
                                lvdata.Result = 0.0f;
                                break;
                        }
                    }
                    if (LevelData.Count <= i) {
                        LevelData.Add(lvdata);
                    }
                }
                Levels = new List<LevelHead>();
                Save(null, true);
            }
        }
    }
}
