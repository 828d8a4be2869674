/*
 * Strategy that does nothing: neither per-frame updates nor notifications lead to any action.
 */
using UnityEngine;
using Scorched.Core;

namespace Scorched.Units.AI
{
    public class DummyAttackingStrategy : Strategy
    {
        public override void Update()
        {
        }

        public override void Notify(Notification notification, Vector3 position = default(Vector3))
        {

        }
    }
}
