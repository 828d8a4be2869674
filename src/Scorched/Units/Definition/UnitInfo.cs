/*
 * Settable data for a unit offered for sale. It has no logic, so any price, Reach or Range is kept
 * exactly as assigned.
 */
using System;
using Scorched.Core.Battle;

namespace Scorched.Units.Definition
{
    /// <summary>
    /// Represents a unit for sale
    /// </summary>
    public class UnitInfo
    {
        public string Name { get; set; }
        public UnitType Type { get; set; }
        public float Price { get; set; }
        public int Reach { get; set; }
        public int Range { get; set; }
    }
}
