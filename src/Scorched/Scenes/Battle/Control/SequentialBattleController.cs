/*
 * Gives the turn to one living unit at a time in list order, starting from a random unit. Next
 * does nothing once the objective's result is no longer ongoing; forced and unforced calls advance
 * alike.
 */
using System;
using Scorched.Core;
using System.Collections.Generic;
using Scorched.Core.Evaluate;
using CyviLin.Util;
using Scorched.Units;
using CyviLin.UI;

namespace Scorched.Scenes.Battle.Control {
    public class SequentialBattleController:BattleController {

        List<Unit> units;
        private int index;

        public override void Start() {
            units = SceneController.Instance<BattleSceneController>().UnitManager.Units;
            passButton = SceneController.Instance<BattleSceneController>().PassTurnButton;
            index = Rnd.Range(0,units.Count);
            units[index].Active = true;
            Objective.Instance.ChangeActiveUnit(units[index]);
            SetButtonVisibility(units[index]);
        }

        public override void Next(bool forced) {
            if (Objective.Instance.Result != Result.Ongoing) return;
            units[index].Active = false;
            // Example: with four units, index 3 and unit 0 dead, the index wraps to 0, skips it,
            // and unit 1 becomes active.
            do {
                index++;
                if (index == units.Count) index = 0;
            } while (!units[index].Alive);
            units[index].Active = true;
            Objective.Instance.ChangeActiveUnit(units[index]);
            SetButtonVisibility(units[index]);
        }
    }
}
