/*
 * Drops supply boxes at random intervals during a battle, following a BoxDef. InitManager reads
 * the definition and schedules the first drop, StartManager lets Update begin counting, and each
 * elapsed delay calls Drop. Drop picks a box type and amount and spawns a Box from the object pool
 * at a random x position. A Count of -1 in the definition means drops never run out, while 0 or a
 * null definition means none happen.
 */
using CyviLin.Util;
using Scorched.Core;
using Scorched.Core.Battle;
using Scorched.Core.Data;
using UnityEngine;

namespace Scorched.Scenes.Battle {

    public class BoxManager : MonoBehaviour {

        public BoxBlower BoxBlower;

        private BoxDef definition { get; set; }
        /// <summary>
        /// Drops still to make. It stays 1 for an endless definition because Update only decrements
        /// it when definition.Count is not -1.
        /// </summary>
        private int Count { get; set; }
        /// <summary>
        /// Booty boxes already dropped, capped in Drop by the "Booty.MaxCount" default.
        /// </summary>
        private int BootyCount { get; set; }

        private float timeForChange;
        private float lastTime;
        private bool Running;

        public void InitManager(BoxDef def) {

            if (def == null) {
                Count = 0;
                return;
            }

            definition = def;

            Count = definition.Count;
            BootyCount = 0;
            // With Count 0 no delay is drawn, and Update stops at its Count check.
            if (definition.Count == 0) return;
            Count = definition.Count == -1 ? 1 : definition.Count;
            timeForChange = Rnd.Range(definition.DelayLow, definition.DelayHigh);
            lastTime = Time.time;
        }

        public void StartManager() {
            Running = true;
        }

        private void Update() {
            if (!Running) return;
            if (Count <= 0) return;
            // Example: with DelayLow 5 and DelayHigh 10 and a drawn delay of 7, the box drops once
            // 7 seconds have passed since init or the last drop.
            if (Time.time - lastTime > timeForChange) {
                Drop();
                //decrement Count if count is real
                if (definition.Count != -1) Count--;
                timeForChange = Rnd.Range(definition.DelayLow, definition.DelayHigh);
                lastTime = Time.time;
            }
        }


        public void Drop() {

            // Picks a type by weighted chance: with chances 30 and 70, result is drawn from 0..99
            // and values below 30 select the first type.
            float x = Rnd.Range(definition.LeftPosition, definition.RightPosition);
            // The first pass totals all chances, and the second walks the running sum until it
            // exceeds result. With chances 10, 0 and 5 and result 12, the sums 10 and 10 fail and
            // 15 passes, so j is 2; a zero-chance type is only taken in the all-zero case.
            int chance = 0;
            for (int i = 0; i < definition.Types.Count; i++) {
                chance += definition.Types[i].Chance;
            }

            int result = Rnd.Range(0, chance);
            chance = 0;
            int j = 0;
            for (int i = 0; i < definition.Types.Count; i++) {
                j = i;
                chance += definition.Types[i].Chance;
                // If all chances are zero, no type passes and the last one is taken.
                if (result < chance) break;
            }

            BoxType boxType = definition.Types[j].Type;
            // Booty replaces the chosen type, but the amount below still comes from the chosen
            // type's Amount range.
            if (BootyCount < Defaults.Get<int>("Booty.MaxCount") && Rnd.Range(0, 100) < Defaults.Get<int>("Booty.Chance")) {
                BootyCount++;
                boxType = BoxType.Booty;
            }
            int amount = Rnd.Range(definition.Types[j].Amount[0], definition.Types[j].Amount[1]);
            Box box = ObjectPool.Instance.Spawn<Box>("Box", transform);
            box.BoxBlower = this.BoxBlower;
            box.Drop(boxType, amount, x, definition.PutBackLost);
        }
    }
}
