/*
 * Groups the rocks of one castle so that the first valid hit on any rock makes the whole structure
 * collapse under physics.
 */
using System.Collections.Generic;
using Scorched.Audio;
using Scorched.Core.Evaluate;
using Scorched.Units;
using Scorched.Units.Armament;
using UnityEngine;
using CyviLin.Util;

namespace Scorched.Scenes.Battle 
{
    public class Castle : MonoBehaviour
    {
        private readonly List<CastleRock> rocks = new List<CastleRock>();

        private bool AlreadyHit { get; set; }

        private void Start() {
            AlreadyHit = false;
        }

        public void Add(CastleRock rock) {
            rocks.Add(rock);
            rock.Castle = this;
        }


        public void Hit() {
            if (AlreadyHit) return;
            // Rocks with simulation off, such as the one just hit, stay put, and the rest turn
            // dynamic and fall. AlreadyHit makes later hits do nothing.
            foreach(CastleRock rock in rocks) {
                if (rock.Body.simulated) rock.Body.bodyType = RigidbodyType2D.Dynamic;
            }
            AlreadyHit = true;
        }
    }
}
