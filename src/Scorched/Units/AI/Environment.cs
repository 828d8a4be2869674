/*
 * Snapshot returned by Scanner.GetEnvironment for AI strategies, listing the units present.
 */
using System.Collections.Generic;
using UnityEngine;
using Scorched.Core;

namespace Scorched.Units.AI
{
    public class Environment
    {
        public List<Unit> Units;
    }
}
