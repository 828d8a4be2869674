/*
 * Abstract base for AI behaviour: a subclass drives its Unit from Update, reacts to Notify, and
 * sends orders through the SendCommand callback.
 */
using System;
using UnityEngine;

namespace Scorched.Units.AI
{
    public abstract class Strategy
    {
        public Unit Unit { get; set; }

        public Action<Command> SendCommand { get; set; }

        public abstract void Update();

        public abstract void Notify(Notification notification, Vector3 position = default(Vector3));
    }
}
