/*
 * AI that fires at a random angle and power with a random weapon, on the first update and then
 * whenever the ShootingInterval default has passed since the last shot. It rescans and picks a new
 * target only when it has none or the current target has died.
 */
using UnityEngine;
using Scorched.Core;
using Scorched.Core.Data;
using System;
using CyviLin.Util;

namespace Scorched.Units.AI
{
    public class RandomAttackingStrategy : Strategy
    {
        private float lastShoot = 0f;
        private bool firstShoot = true;
        private Unit targetUnit;

        public override void Update()
        {
            if (firstShoot || Time.time - lastShoot > Defaults.Get<float>("AIStrategy.ShootingInterval"))
            {
                firstShoot = false;

                if (targetUnit == null || !targetUnit.Alive)
                {
                    Scanner.Instance.Scanning();
                    SelectTarget();
                }

                Fire();
                lastShoot = Time.time;
            }
        }

        private void SelectTarget()
        {
            var environment = Scanner.Instance.GetEnvironment();

            // The loop does not stop at a match, so the last living player-controlled unit becomes
            // the target and decides the final facing.
            foreach (var unit in environment.Units)
            {
                if (!unit.IsPlayerControlled || !unit.Alive) continue;
                targetUnit = unit;

                if (targetUnit.transform.localPosition.x < Unit.transform.localPosition.x) Unit.TurnLeft(false);
                else Unit.TurnRight(false);
            }
        }

        private void Fire()
        {
            // Angle ranges from 15 up to the unit's upper angle limit, and power from 40 to 100.
            float angle = Rnd.Range(15f, Unit.WeaponAngleLimits.y);
            float power = Rnd.Range(40f, 100f);

            Unit.ActiveWeapon = Unit.Weapons[Rnd.Range(0, Unit.Weapons.Count)];
            SendCommand(new FireCommand() { Angle = angle, Power = power });
        }

        public override void Notify(Notification notification, Vector3 position = default(Vector3))
        {
        }
    }
}
