/*
 * Aims and fires a unit's active weapon for the AI. Execute hooks a per-frame update into the unit
 * and turns the barrel at constant speed to Angle, mirrored when the unit faces left. When aiming
 * ends, it waits 0.1 s, unhooks the update, launches a pooled projectile, clears itself from the
 * unit and passes the turn on.
 */
using Scorched.Scenes.Battle;
using System.Collections;
using UnityEngine;
using Scorched.Core;
using Scorched.Units.Armament;
using CyviLin.Util;

namespace Scorched.Units.AI
{
    public class FireCommand : Command
    {
        public float Power { get; set; }
        public float Angle { get; set; }
        private AnimatonFloat animAngle = new AnimatonFloat();

        public override void Execute()
        {
            if (!Unit.Alive) return;
            Unit.SubscibeForUpdate(Update);
            var lastAngle = Unit.GetLocalAngle();
            // Brings the angle from the 0–360 range into -180–180 to match the signed target
            // angle; for example, 350 becomes -10.
            if (lastAngle > 180) lastAngle -= 360f;
            animAngle.StartAnimation(Animaton.AnimType.ConstantSpeed, lastAngle, Unit.Direction == Unit.UnitDirection.Right ? Angle : -Angle, 40f, () =>
            {
                Unit.StartCoroutine(Fire());
            });
        }

        private void Update()
        {
            if (animAngle.IsAnimating) Unit.SetLocalAngle(animAngle.Actual);
        }

        private IEnumerator Fire()
        {
            yield return new WaitForSeconds(.1f);
            Unit.UnsubscribeForUpdate(Update);
            // The unit may have died while aiming; the turn is passed on either way.
            if (Unit.Alive)
            {
                var projectile = ObjectPool.Instance.Spawn<Projectile>(Unit.ActiveWeapon.PrefabName, Ground.Instance.transform);
                projectile.Shoot(Unit, Unit.Direction == Unit.UnitDirection.Left ? -Power : Power, false);
            }
            Unit.ClearActiveCommand(this);
            SceneController.Instance<BattleSceneController>().Controller.Next(false);
        }
    }
}
