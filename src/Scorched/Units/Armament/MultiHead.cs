/*
 * Splits at the top of its arc: when the base class reports the zenith, it switches to a rocket
 * sprite and spawns four pooled Rocket projectiles sharing its UID, so their collisions with each
 * other are ignored. Start caches the original sprite so Dissolve can restore it before the object
 * is recycled.
 */
using Scorched.Core;
using Scorched.Scenes.Battle;
using System;
using UnityEngine;

namespace Scorched.Units.Armament
{
    public class MultiHead : Projectile
    {


        private SpriteRenderer render;
        private Sprite original;

        private void Start()
        {
            render = GetComponent<SpriteRenderer>();
            original = render.sprite;
        }

        protected override void HitZenith()
        {
            base.HitZenith();
            render.sprite = Resources.Load<Sprite>("Images/Weapons/rocket");

            var rockets = 4;
            var kick = 0.2f;
            // Factors pair up around 1 with a growing spread: index 1 gives 1.2 and 0.8, index 2
            // gives 1.4 and 0.6, so the rockets fan out along the current velocity.
            var index = 1;
            while (rockets > 0)
            {

                CreateSubRocket(UID, body.velocity, 1f + index * kick);
                rockets--;

                if (rockets > 0)
                {

                    CreateSubRocket(UID, body.velocity, 1f - index * kick);
                    rockets--;
                }
                index++;
            }
        }

        private void CreateSubRocket(Guid uid, Vector2 velocity, float factor)
        {
            var projectile = CyviLin.Util.ObjectPool.Instance.Spawn<Projectile>("Rocket", Ground.Instance.transform);
            projectile.UID = uid;
            projectile.Unit = Unit;
            projectile.Weapon = Unit.ActiveWeapon;
            projectile.GetComponent<SpriteRenderer>().enabled = true;

            // Simulation is off while the transform is moved, so the pooled body starts from this
            // projectile's position and rotation.
            projectile.body.simulated = false;
            projectile.transform.position = transform.position;
            projectile.transform.rotation = transform.rotation;
            projectile.body.simulated = true;

            projectile.body.velocity = new Vector2(velocity.x * factor, velocity.y * factor);
        }
        protected override void Dissolve()
        {
            render.sprite = original;
            base.Dissolve();
        }
    }
}
