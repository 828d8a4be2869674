/*
 * Controls one pooled shell from launch to explosion. Shoot sets the owner, a fresh UID, the start
 * position at the unit's muzzle and the launch velocity. Update then removes the shell when it
 * leaves the stage, pans the camera for a followed shot, detects the top of the arc once, and
 * shows a pooled Tracker while the shell is above the visible top. On collision it damages each
 * HitTarget within a radius set by weapon power, scaled by distance, and Dissolve returns the
 * shell and its helpers to the pool.
 */
using Scorched.Audio;
using Scorched.Core;
using Scorched.Core.Battle;
using Scorched.Core.Evaluate;
using Scorched.Scenes.Battle;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Scorched.Units.Armament
{
    /// <summary>
    /// 砲弾など、飛び道具を管理するクラス
    /// </summary>
    public class Projectile : MonoBehaviour
    {

        public Guid UID { get; set; }

        public Unit Unit { get; set; }

        public Weapon Weapon { get; set; }

        public Trail Trail;

        private Tracker Tracker;

        public Rigidbody2D body { get; set; }

        public BoxCollider2D ownCollider { get; set; }

        public bool FollowedByCamera { get; set; }

        private float leftLimiter;

        private float rightLimiter;

        private int layerMask;

        private int screenTopEdge;
        private int screenClearance;

        private float maxHeight;

        private bool hitZenith;

        private BattleSceneController scene;

        /// <remarks>
        /// 火力と威力の計算式は<see cref="GameMechanics.CalcWeaponPower"/>を参照
        /// </remarks>
        public float GetPower()
        {
            // The same value is the blast radius in OverlapCircleAll and the base of the distance
            // falloff; with no weapon it is 0.
            if (Weapon == null)
            {
                return 0;
            }
            return GameMechanics.CalcWeaponPower(Weapon.Grade, Weapon.Power) * Unit.GetProjectilePowerModifier();
        }

        public virtual void Awake()
        {
            ownCollider = GetComponent<BoxCollider2D>();
            body = GetComponent<Rigidbody2D>();
            body.simulated = false;
            layerMask = LayerMask.GetMask(new string[] { "ProjectileAffected", "Ground" });

            // The stage is centred on zero: for a ground width of 200 the limits are -100 and 100.
            leftLimiter = -Ground.Instance.Width / 2;
            rightLimiter = Ground.Instance.Width  + leftLimiter;

            // orthographicSize times aspect is half the view width, so the clearance is three
            // fifths of that, truncated; size 5 at aspect 16:9 gives 5.33, stored as 5.
            screenClearance = (int)(Camera.main.orthographicSize * Camera.main.aspect * 3f / 5f);

            scene = SceneController.Instance<BattleSceneController>();

        }

        /// <summary>
        /// 砲弾を発射する
        /// </summary>
        /// <param name="unit">爆撃種族</param>
        /// <param name="speed">発射速度</param>
        /// <param name="follow">カメラで追尾するか</param>
        public void Shoot(Unit unit, float speed, bool follow)
        {
            // Each shot gets a new UID; MultiHead copies it to its sub-rockets so collisions among
            // them are skipped.
            UID = Guid.NewGuid();
            Unit = unit;
            Weapon = unit.ActiveWeapon;
            FollowedByCamera = follow;
            if (FollowedByCamera)
            {
                scene.FollowedProjectile = this;
            }
            maxHeight = 0f;
            hitZenith = false;

            GetComponent<SpriteRenderer>().enabled = true;
            transform.position = new Vector3(unit.Muzzle.transform.position.x, unit.Muzzle.transform.position.y, unit.transform.position.z - 30);
            transform.rotation = unit.Muzzle.transform.rotation;

            // Translate works in local space, so the shell is pushed half its scaled collider
            // width along the muzzle's rotated x axis, toward the facing side.
            if (Unit.Direction == Unit.UnitDirection.Left)
            {
                transform.Translate(Vector3.left * ownCollider.size.x / 2 * transform.localScale.x);
            }
            else
            {
                transform.Translate(Vector3.right * ownCollider.size.x / 2  * transform.localScale.x);
            }


            body.simulated = true;
            // Launch speed is scaled by 10 and rotated by the muzzle angle: speed 5 at 30 degrees
            // gives a velocity of about (43.3, 25).
            Vector2 force = new Vector2(speed * 10, 0);
            Vector2 q = Quaternion.AngleAxis(transform.eulerAngles.z, Vector3.forward) * force;
            body.velocity = new Vector2(q.x, q.y);


            if (Unit.MuzzleSmoke != null)
            {
                Unit.MuzzleSmoke.Play();
            }
            if (Trail != null)
            {
                Trail.StartTrail();
            }

            AudioController.Instance.PlaySound(Weapon.ShootSound, 0.15f);
        }

        private void Update()
        {
            var vector = body.velocity;
            var angle = Mathf.Atan2(vector.y, vector.x) * Mathf.Rad2Deg;

            transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);

            // Because leftLimiter is added on both sides, the test keeps local x between 0 and the
            // ground width: with width 200, local x 201 gives 101 and the shell dissolves.
            var stageX = transform.localPosition.x + leftLimiter;

            if (stageX < leftLimiter || stageX > rightLimiter)
            {
                Dissolve();
                return;
            }
           
            if (transform.localPosition.y < -100)
            {
                Dissolve();
                return;
            }

            if (FollowedByCamera)
            {
                // The camera pans only in the firing direction, by the distance the shell has gone
                // past the clearance line; the sign of that amount follows the direction.
                if (Unit.Direction == Unit.UnitDirection.Left)
                {
                    if (transform.position.x < Camera.main.transform.position.x - screenClearance)
                    {
                        scene.CameraPan(Camera.main.transform.position.x - screenClearance - transform.position.x);
                    }
                }
                else if (Unit.Direction == Unit.UnitDirection.Right)
                {
                    if (transform.position.x > Camera.main.transform.position.x + screenClearance)
                    {
                        scene.CameraPan(Camera.main.transform.position.x + screenClearance - transform.position.x);
                    }
                }
            }

            // Height is recorded while the shell rises; the first frame with a lower local y than
            // the highest so far counts as the zenith, and the flag blocks a second call.
            if (!hitZenith)
            {
                if (transform.localPosition.y >= maxHeight)
                {
                    maxHeight = transform.localPosition.y;
                }
                else
                {
                    HitZenith();
                }
            }


            screenTopEdge = (int)(Config.MaintainedGameAreaHeight - Dashboard.Height + Camera.main.transform.localPosition.y - 0.25f);

            if (transform.localPosition.y >= screenTopEdge)
            {
                // One Tracker is spawned when the shell crosses the top edge and reused while it
                // stays above. It is pinned to the edge at the shell's x and recycled once the
                // shell comes back down.
                if (Tracker == null)
                {
                    Tracker = CyviLin.Util.ObjectPool.Instance.Spawn<Tracker>("Tracker", Ground.Instance.transform);
                }
                Tracker.SetPosition(new Vector3(transform.localPosition.x, screenTopEdge, transform.localPosition.z));
            }
            else if (Tracker != null)
            {
                CyviLin.Util.ObjectPool.Instance.Recycle(Tracker.gameObject);
                Tracker = null;
            }
        }

        protected virtual void HitZenith()
        {
            // Stopping the trail here ends it at the apex; MultiHead overrides this method to
            // split, calling this base first.
            hitZenith = true;
            if (Trail != null)
            {
                Trail.StopTrail();
            }

        }
        private void OnCollisionEnter2D(Collision2D collision)
        {
            // Sibling projectiles sharing this UID pass through each other without stopping or
            // exploding.
            if (collision.gameObject.tag == "Projectile" &&
                collision.gameObject.GetComponent<Projectile>().UID == UID)
            {
                return;
            }
            // The shell stops and is hidden at once, even when the battle is already decided and
            // no damage follows.
            body.velocity = Vector2.zero;
            body.simulated = false;
            GetComponent<SpriteRenderer>().enabled = false;

            //Evaluate.Objectiveクラスが砲撃をヒットとして認識してしまうと
            //戦闘は終了しているのに取得対象の箱を砲撃で破壊しても勝利としてしまっていた。
            if (Objective.Instance.Result == Result.Ongoing)
            {
                AudioController.Instance.PlaySound(Weapon.HitSound, 0.15f);

                Dictionary<int, HitInfo> hits = new Dictionary<int, HitInfo>();

                var targetExplosion = Weapon.ExplosionAnimation;
                // 爆発範囲の中のオブジェクトにダメージを与える
                Collider2D[] hitObjects = Physics2D.OverlapCircleAll(transform.position, GetPower(), layerMask);
                // Colliders are gathered from the ProjectileAffected and Ground layers within
                // GetPower; one target can own several colliders, so results are merged by its uid
                // below.
                for (int i = 0; i < hitObjects.Length; i++)
                {
                    var target = hitObjects[i].GetComponent<HitTarget>();
                    if (target == null)
                    {
                        continue;
                    }

                    // When the shell struck a Box or another projectile, units inside the radius
                    // take no damage from this blast.
                    if (collision.gameObject.tag == "Box" ||
                       collision.gameObject.tag == "Projectile")
                    {
                        //ロケットランチャーは弾速が通常のものより早い。
                        //宝箱のトラップで発射できるため、Boxに当たるまで
                        //爆発アニメーションが行われずに見えない為、専用の
                        //エフェクトを使用する。
                        targetExplosion = "WFXMR_Explosion_Small";

                        if (hitObjects[i].gameObject.tag == "Unit")
                        {
                            continue;
                        }
                    }
                    // Falloff uses a radius 3 larger than the search radius: with power 5 the
                    // radius is 8, so a GetDistance of 2 gives 0.75 and 10 is clamped to 0; the
                    // collider actually struck gets full effect.
                    var radius = GetPower() + 3;
                    var effect = (radius - target.GetDistance(this)) / radius;
                    if (effect > 1 || collision.collider == hitObjects[i])
                    {
                        effect = 1;
                    }
                    if (effect < 0)
                    {
                        effect = 0;
                    }

                    // When several colliders belong to one target, only the strongest effect is
                    // kept.
                    if (!hits.ContainsKey(target.GetUid()))
                    {
                        hits.Add(target.GetUid(), new HitInfo(hitObjects[i].gameObject.tag, target, effect));
                    }
                    else
                    {
                        HitInfo hit = hits[target.GetUid()];

                        if (hit.effectiveness < effect)
                        {

                            hits[target.GetUid()].effectiveness = effect;
                        }
                    }
                }
                // Hits are applied after the scan, so each target gets one merged hit carrying
                // this projectile and its owning unit.
                foreach (var targetInfo in hits)
                {
                    var info = targetInfo.Value;

                    info.target.Hit(Unit, this, info.effectiveness);
                }
                // No explosion effect plays when no target was recorded.
                if (hits.Count > 0)
                {
                    PlayExplosion(targetExplosion);
                }
            }
            // Dissolve runs whether or not damage was dealt, returning the shell to the pool.
            Dissolve();
        }



        private void ClearFollowedProjectile()
        {
            // The camera follow is cleared only if it still points here, so a newer followed shell
            // is not dropped.
            if (scene.FollowedProjectile == this)
            {
                scene.FollowedProjectile = null;
            }
        }

        private void ClearAttachedObjects()
        {
            if (Tracker != null)
            {
                CyviLin.Util.ObjectPool.Instance.Recycle(Tracker.gameObject);
                Tracker = null;
            }
        }

        protected virtual void Dissolve()
        {
            // The Tracker and the camera reference are released before the object is recycled, so
            // a reused shell carries neither.
            ClearAttachedObjects();
            ClearFollowedProjectile();
            CyviLin.Util.ObjectPool.Instance.Recycle(gameObject);
        }

        public void PlayExplosion(string explosionName)
        {
            var explosion = CyviLin.Util.ObjectPool.Instance.Spawn<Explosion>(explosionName);
            explosion.transform.position = transform.position;
            explosion.Ignition(Color.clear);
        }
    }
    /// <summary>
    /// Record for one target during a single collision: the tag of the first collider seen, the
    /// target and the strongest effect found.
    /// </summary>
    class HitInfo
    {
        public string tag;
        public HitTarget target;
        public float effectiveness;
        public HitInfo(string tag, HitTarget target, float effectiveness)
        {
            this.tag = tag;
            this.target = target;
            this.effectiveness = effectiveness;
        }
    }
}
