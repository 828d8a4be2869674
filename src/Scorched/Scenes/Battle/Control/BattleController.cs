/*
 * Base for the turn order of a battle, with a factory that returns the controller for a
 * BattleOrder; Continuous is also the fallback for any other value.
 */
using CyviLin.UI;
using CyviLin.Util;
using Scorched.Core;
using Scorched.Core.Evaluate;
using Scorched.Units;
using UnityEngine;

namespace Scorched.Scenes.Battle.Control {
    public abstract class BattleController {

        /// <summary>
        /// Assigned only by the sequential and timed controllers in Start, before their calls to
        /// SetButtonVisibility.
        /// </summary>
        protected ImageFader passButton;

        public static BattleController Create(BattleOrder order, int turnLength) {
            switch (order) {
                case BattleOrder.Timed: return new TimedBattleController(turnLength);
                case BattleOrder.Sequential: return new SequentialBattleController();
                case BattleOrder.Continuous:
                default: return new ContinuousBattleController();
            }
        }

        public abstract void Start();
        public abstract void Next(bool forced);

        protected void SetButtonVisibility(Unit unit) {
            if (unit.IsPlayerControlled) passButton.FadeIn();
            else passButton.FadeOut();
        }
    }
}
