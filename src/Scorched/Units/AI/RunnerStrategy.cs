/*
 * Strategy that orders a single move to position 20 on its first update; the Moved flag ensures
 * the command is sent only once, after which nothing further happens.
 */
using UnityEngine;
using Scorched.Core;

namespace Scorched.Units.AI
{
    public class RunnerStrategy : Strategy
    {
        private bool Moved = false;

        public override void Update()
        {
            if (!Moved)
            {
                SendCommand(new MoveCommand() { Position = 20f });
                Moved = true;
            }
        }

        public override void Notify(Notification notification, Vector3 position = default(Vector3))
        {
        }
    }
}
