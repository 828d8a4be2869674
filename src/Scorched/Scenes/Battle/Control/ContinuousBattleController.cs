/*
 * Lets every unit act at the same time. Start activates all units once, and Next has nothing to
 * change because there is no turn to pass.
 */
using Scorched.Core;
using System.Collections.Generic;
using Scorched.Core.Evaluate;
using Scorched.Units;

namespace Scorched.Scenes.Battle.Control {
    public class ContinuousBattleController:BattleController {

        public override void Start() {
            List<Unit> all = SceneController.Instance<BattleSceneController>().UnitManager.Units;
            for (int i = 0; i < all.Count; i++) {
                all[i].Active = true;
            }
        }

        public override void Next(bool forced) {
            //nothing to do
        }
    }
}
