/*
 * Creates and tracks the battle's units. DropUnits places a level's unit definitions at evenly
 * spaced positions across a span of 100, starting from a random definition and wrapping around,
 * and reserves the middle slot for a castle when the challenge is of the Destroy type. Each placed
 * unit is instantiated from a prefab and added to Units, which the other instance methods walk to
 * apply one action to every unit, so DropUnits must run before them. The static PurchaseUnit and
 * AddWeapon build a new player-owned definition with full stats and a type-specific weapon set.
 */
using System.Collections.Generic;
using UnityEngine;
using Scorched.Core;
using Scorched.Core.Battle;
using Scorched.Core.Evaluate;
using Scorched.Scenes.Battle;
using CyviLin.Util;

namespace Scorched.Units
{
    public class UnitManager : MonoBehaviour
    {
        public List<Unit> Units { get; set; }

        /// <summary>
        /// Set to the last Player-owned definition placed by DropUnits; it is not reset, so it
        /// keeps its old value if none is Player-owned.
        /// </summary>
        public Unit PlayerUnit { get; set; }

        /// <summary>
        /// Builds a new list on each read and filters by IsPlayerControlled, not by the
        /// definition's Owner.
        /// </summary>
        public List<Unit> PlayerUnits
        {
            get
            {
                var result = new List<Unit>();
                foreach (var unit in Units)
                    if (unit.IsPlayerControlled)
                        result.Add(unit);
                return result;
            }
        }

        public void DropUnits(Level level)
        {
            Units = new List<Unit>();
            var defs = level.Units;
            int count = defs.Count;
            bool hasCastle = false;
            if (Objective.Instance.Challenge.Type == ChallengeType.Destroy)
            {
                hasCastle = true;
                count++;
            }

            // Example: four definitions plus a castle give count 5, distance 20 and slots at 10,
            // 30, 50, 70 and 90, with the castle at 50.
            int distance = Mathf.RoundToInt(100f / count);
            int x = Mathf.RoundToInt(distance / 2f);
            // A random starting definition varies which unit lands in which slot, while their
            // cyclic order stays fixed.
            int n = Rnd.Range(0, defs.Count);
            for (int i = 0; i < count; i++)
            {
                // count / 2 is integer division, so with an even count the castle takes the slot
                // just after the middle, e.g. i = 2 when count is 4.
                if (hasCastle && i == count / 2)
                {
                    var challenge = (DestroyChallenge)Objective.Instance.Challenge;
                    CastleBuilder.Build(challenge.BoxCount, x);
                }
                else
                {
                    // Writes the slot position into the shared definition before the unit is built
                    // from it.
                    defs[n].Insertion = x;
                    var unit = InstantiateUnit(defs[n]);
                    Units.Add(unit);
                    if (defs[n].Owner == Owner.Player)
                        PlayerUnit = unit;
                    n++;
                    if (n == defs.Count)
                        n = 0;
                    SceneController.Instance<BattleSceneController>().BattleStat.ReportAggregated("Units", 1f);
                }
                x += distance;
            }
        }

        private Unit InstantiateUnit(UnitDef def)
        {
            // The prefab path is the unit type's name under Prefabs/Battle, and the new object is
            // parented to this manager.
            var obj = Instantiate(Resources.Load("Prefabs/Battle/" + def.Type), transform) as GameObject;
            obj.gameObject.name = def.Type.ToString();
            Unit unit = obj.GetComponent<Unit>();
            unit.Setup(def);
            return unit;
        }

        public void ActivateParachutes()
        {
            foreach (var unit in Units)
                unit.ParachuteEnabled = true;
        }

        public void ShutdownAllUnit()
        {
            foreach (var unit in Units)
            {
                unit.StopMoving();
                // Weaponry can be absent, so its graphics are cleaned only when it is present.
                if (unit.Weaponry != null)
                    unit.Weaponry.CleanTargetGraphics();
            }
        }

        public void ReloadUnits()
        {
            foreach (var unit in Units)
                unit.ReloadFromPersistent();
        }

        /// <summary>
        /// Every purchased unit starts with full armour and strength of 100, fuel of 25 and
        /// parachute of 10, each at grade 1. A type other than the three listed keeps the default
        /// colour and engine grade and gets no weapons.
        /// </summary>
        public static UnitDef PurchaseUnit(UnitType utype)
        {
            var def = new UnitDef();
            def.Owner = Owner.Player;
            def.Type = utype;
            def.Name = def.Type.ToString();

            switch (utype)
            {
                case UnitType.Cannon:
                    def.Color = Config.CannonColor;
                    def.EngineGrade = 0;
                    break;

                case UnitType.Rocket:
                    def.Color = Config.RocketColor;
                    def.EngineGrade = 1;
                    break;

                case UnitType.Tank:
                    def.Color = Config.TankColor;
                    def.EngineGrade = 1;
                    break;
            }

            def.Armour = new Amount();
            def.Armour.Maximum = 100f;
            def.Armour.Value = def.Armour.Maximum;
            def.ArmourGrade = 1;

            def.Strength = new Amount();
            def.Strength.Maximum = 100f;
            def.Strength.Value = def.Strength.Maximum;
            def.StrengthGrade = 1;

            def.Fuel = new Amount();
            def.Fuel.Maximum = 25f;
            def.Fuel.Value = def.Fuel.Maximum;
            def.FuelGrade = 1;

            def.Parachute = new Amount();
            def.Parachute.Maximum = 10f;
            def.Parachute.Value = def.Parachute.Maximum;
            def.ParachuteGrade = 1;

            def.Weapons = new List<Weapon>();
            // The first weapon of each set is grade 1 with random starting ammo; the rest are
            // grade 0 and start empty.
            if (def.Type == UnitType.Tank)
            {
                AddWeapon(def, 1, "Shell", 50, 50);
                AddWeapon(def, 0, "Big Shell", -1, 40);
            }
            else if (def.Type == UnitType.Cannon)
            {
                AddWeapon(def, 1, "Shell", 50, 50);
                AddWeapon(def, 0, "Big Shell", -1, 40);
                AddWeapon(def, 0, "Bomb", -1, 30);
                AddWeapon(def, 0, "Nuke", -1, 20);
            }
            else if (def.Type == UnitType.Rocket)
            {
                AddWeapon(def, 1, "Rocket", 30, 50);
                AddWeapon(def, 0, "Big Rocket", -1, 40);
                AddWeapon(def, 0, "Multihead", -1, 30);
                AddWeapon(def, 0, "Nuke Rocket", -1, 20);
                AddWeapon(def, 0, "Big Daddy", -1, 10);
            }
            return def;
        }

        /// <summary>
        /// Sets the ammo maximum to max. A negative min means the weapon starts with no ammo;
        /// otherwise starting ammo is drawn with Rnd.Range from min up to that maximum, e.g. 30 and
        /// 50 for the Rocket.
        /// </summary>
        public static void AddWeapon(UnitDef def, int grade, string name, int min, int max)
        {
            Weapon weapon = Armament.WeaponFactory.Instance.GetWeapon(name);
            weapon.Ammo.Maximum = max;
            weapon.Ammo.Value = min < 0 ? 0 : Rnd.Range(min, (int)weapon.Ammo.Maximum);
            weapon.Grade = grade;
            def.Weapons.Add(weapon);
        }
    }
}
