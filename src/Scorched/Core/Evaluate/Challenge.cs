/*
 * Base for per-level challenge handlers. Subclasses supply Init and Start. Stop, unit changes,
 * consumption and star counting default to acting on the shared BattleProgress, which must be
 * assigned before any of them runs.
 */
using Scorched.Audio;
using Scorched.Scenes.Battle;
using Scorched.Units;
using Scorched.Units.Armament;
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Scorched.Core.Evaluate {
    public abstract class Challenge {
        public BattleProgress Progress { get; set; }

        public ChallengeType Type { get; protected set; }

        public string Pitch { get { return LangManager.GetText("Challenge." + Type.ToString() + "Pitch"); } }

        public abstract void Init();
        public abstract void Start();

        /// <summary>
        /// Turns off the progress bar's timing. An override that skips this base call leaves the
        /// timing running.
        /// </summary>
        public virtual void Stop() {
            Progress.TimeBased = BattleProgress.TimeBase.None;
        }

        public virtual void ChangeActiveUnit(Unit unit) {

        }

        public virtual void Consumed(Asset asset, float amount) {

        }

        public virtual int GetStarCount() {
            return Progress.ActiveStarCount;
        }
    }
}
