/*
 * Gives the turn to one living unit at a time, as the sequential order does, but each turn ends
 * when a timer of turnLength runs out. Start activates a random unit and starts the timer with
 * ActivateNextUnit as its callback. ActivateNextUnit passes the turn to the next living unit and
 * restarts the timer, so turns change only through that callback.
 */
using System;
using Scorched.Core;
using System.Collections.Generic;
using Scorched.Core.Evaluate;
using CyviLin.Util;
using Scorched.Units;

namespace Scorched.Scenes.Battle.Control
{
    public class TimedBattleController:BattleController {

        List<Unit> units;
        private readonly int turnLength;
        private int index;

        public TimedBattleController(int turnLength) {
            this.turnLength = turnLength;
        }

        public override void Start() {
            units = SceneController.Instance<BattleSceneController>().UnitManager.Units;
            passButton = SceneController.Instance<BattleSceneController>().PassTurnButton;
            index = Rnd.Range(0,units.Count);
            units[index].Active = true;
            Objective.Instance.ChangeActiveUnit(units[index]);
            SetButtonVisibility(units[index]);
            SceneController.Instance<BattleSceneController>().Timer.StartTimer(turnLength,ActivateNextUnit);
        }

        public override void Next(bool forced) {
            // Unforced calls have no effect.
            if (forced) SceneController.Instance<BattleSceneController>().Timer.StopTimer(false); //if timer expires next call is made by ActivateNextUnit
        }

	    private void ActivateNextUnit() {
            // Once the result is decided, no new timer is started, so turns stop.
            if (Objective.Instance.Result != Result.Ongoing) return;
            units[index].Active = false;
            do {
                index++;
                if (index == units.Count) index = 0;
            } while (!units[index].Alive);
            units[index].Active = true;
            Objective.Instance.ChangeActiveUnit(units[index]);
            SetButtonVisibility(units[index]);
            SceneController.Instance<BattleSceneController>().Timer.StartTimer(turnLength, ActivateNextUnit);
        }
    }
}
