/*
 * Shows the active unit's armour, strength, fuel and parachute as progress bars from 0 to their
 * maximum, and refreshes the weapon selector for that unit. A unit that cannot move shows an empty
 * fuel bar.
 */
using UnityEngine;
using Scorched.Core;
using Scorched.Core.Data;
using CyviLin.Util;
using Scorched.Units;
using Scorched.Units.Armament;
using Scorched.UI;

namespace Scorched.Scenes.Battle
{
    public class Dashboard : MonoBehaviour
    {
        /// <summary>
        /// CastleRock recycles rocks once they drop below y of minus this value plus 50.
        /// </summary>
        public static float Height = 120f;

        public WeaponSelector WeaponSelector;
        //Progress bars
        public Progress Armour;
        public Progress Strength;
        public Progress Fuel;
        public Progress Parachute;
    

        public void UpdateDashBoard(Unit unit) {
            Armour.SetPercent(0f,unit.Armour.Maximum,unit.Armour.Value);
            Strength.SetPercent(0f,unit.Strength.Maximum,unit.Strength.Value);
            if (unit.CanMove) Fuel.SetPercent(0f,unit.Fuel.Maximum,unit.Fuel.Value);
            else Fuel.SetPercent(0f, unit.Fuel.Maximum, 0f);
            Parachute.SetPercent(0f,unit.Parachute.Maximum,unit.Parachute.Value);
            WeaponSelector.Init(unit);
        }
    }
}
