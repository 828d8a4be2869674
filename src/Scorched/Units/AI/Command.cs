/*
 * Base for one AI action aimed at the unit held in Unit, carried out by Execute.
 */
using Scorched.Scenes.Battle;
using UnityEngine;
using Scorched.Core;
using Scorched.Units.Armament;
using CyviLin.Util;

namespace Scorched.Units.AI
{
    public abstract class Command
    {
        public Unit Unit { get; set; }
        public abstract void Execute();
    }
}
