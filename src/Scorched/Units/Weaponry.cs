/*
 * Handles a unit's aiming and firing. Aim converts a world point into pixel coordinates on a
 * square texture centred on the weapon and checks the angle against the unit's limits. It then
 * redraws the aim line, guide dots and markers, stores angle and power in a TargetData and, when
 * valid, turns the barrel and draws a predicted trajectory. Shoot consumes that stored target to
 * spawn a pooled projectile, use one round and hand the turn to the battle controller. All drawing
 * goes to one texture made in Awake, cleared and reapplied on each redraw.
 */
using UnityEngine;
using Scorched.Audio;
using Scorched.Core;
using Scorched.Core.Evaluate;
using Scorched.Scenes.Battle;
using Scorched.Units.Armament;
using Scorched.UI;
using CyviLin.Util;

namespace Scorched.Units
{
    public class Weaponry : MonoBehaviour
    {
        public SpriteRenderer Target;
        public SpriteRenderer PreviousTarget;

        private Unit unit;
        /// <summary>
        /// Aim lines are capped at half this value, 200 pixels, which is also the length for full
        /// power.
        /// </summary>
        private const int radius = 400;
        /// <summary>
        /// Texture side length: radius plus a 10-pixel margin, so 410.
        /// </summary>
        private int extradius;
        private Texture2D texture;
        private Vector2 angleLimits;
        private LineRenderer lineRenderer;

        /// <summary>
        /// Last aim result. Valid is recomputed on each Aim call, while angle, power and endpoint
        /// change only on valid aims.
        /// </summary>
        TargetData target = new TargetData();

        void Awake()
        {
            unit = GetComponentInParent<Unit>();
            angleLimits = unit.WeaponAngleLimits;
            // Prediction stays off when the level disables it, since DrawPrediction and
            // RemovePrediction do nothing without a LineRenderer.
            if (Session.Instance.ActiveMission.ActiveLevel.TrajectoryPrediction)
                lineRenderer = GetComponent<LineRenderer>();

            extradius = radius + 10;
            texture = new Texture2D(extradius, extradius, TextureFormat.ARGB32, false);
            texture.filterMode = FilterMode.Trilinear;
            texture.wrapMode = TextureWrapMode.Clamp;
            // One texture pixel per world unit with a centred pivot, so pixel (205, 205) sits on
            // the weapon's position.
            GetComponent<SpriteRenderer>().sprite =
                Sprite.Create(texture, new Rect(0, 0, extradius, extradius), new Vector2(0.5f, 0.5f), 1f);
            TextureUtil.FillUp(texture, Color.clear);
            texture.Apply();
            if (Session.Instance.IsPhone)
            {
                Target.transform.localScale = new Vector3(1.5f, 1.5f, 1f);
                PreviousTarget.transform.localScale = new Vector3(1.5f, 1.5f, 1f);
            }
            Target.enabled = false;
            PreviousTarget.enabled = false;
        }

        public void Aim(Vector3 point)
        {
            if (!unit.Alive) return;

            // Integer division puts the origin at pixel 205 on both axes.
            float ox = extradius / 2;   // origin
            float oy = extradius / 2;

            // Texture y is the world offset flipped, so a point above the weapon gets a smaller
            // py. Example: a point 100 units above gives px = 205, py = 105.
            float py = extradius - (point.y - transform.position.y) - extradius / 2;    // local point
            // The angle that follows is measured from the origin: the point 100 above gives
            // atan2(-100, 0) = -90 degrees, and a point 100 to the left at the same height gives
            // 0.
            float px = point.x - transform.position.x + extradius / 2;

            // calculate angle
            float angle = Mathf.Atan2(py - oy, ox - px) * Mathf.Rad2Deg;

            // rotate point to match orientation
            Vector3 rot = new Vector3(ox, oy);
            // Rotating by the unit's tilt makes pa relative to the unit's body. angle stays the
            // unrotated angle, and that is what is stored and applied.
            point = Quaternion.Euler(unit.transform.eulerAngles) * (new Vector3(px, py) - rot) + rot;
            px = point.x;
            py = point.y;

            // pa, in the unit's own frame, decides the facing switch and the validity checks
            // below.
            float pa = Mathf.Atan2(py - oy, ox - px) * Mathf.Rad2Deg;   // final point angle

            // change direction
            if (unit.Direction == Unit.UnitDirection.Right && ox < px)
                unit.TurnLeft(false);
            else if (unit.Direction == Unit.UnitDirection.Left && ox > px)
                unit.TurnRight(false);

            // Colour precedence: green when ready, yellow when the unit is inactive or its weapon
            // is not ready, and red for an invalid aim, which overrides yellow.
            target.Valid = true;
            var endpointColor = Color.green;
            if (!unit.Active || !unit.ActiveWeapon.IsReady(unit))
                endpointColor = Color.yellow;
            if (unit.Direction == Unit.UnitDirection.Right)
            {
                // Facing Right, valid angles run from angleLimits.x up through 0 to angleLimits.y.
                if (!(angleLimits.x <= pa && pa <= 0) && !(0 <= pa && pa <= angleLimits.y))
                {
                    target.Valid = false;
                    endpointColor = Color.red;
                    RemovePrediction();
                }
            }
            else if (unit.Direction == Unit.UnitDirection.Left)
            {
                // Facing Left, the limits are mirrored around ±180: pa must lie from -180 to -180
                // - angleLimits.x or from 180 - angleLimits.y to 180.
                if (!(-180f - angleLimits.x >= pa && pa >= -180f) && !(180f >= pa && pa >= 180f - angleLimits.y))
                {
                    target.Valid = false;
                    endpointColor = Color.red;
                    RemovePrediction();
                }
            }
            else if (unit.Direction == Unit.UnitDirection.Turning)
            {
                // Aiming is never valid while the unit is turning.
                target.Valid = false;
                endpointColor = Color.red;
                RemovePrediction();
            }

            float length = Mathf.Sqrt(Mathf.Pow(px - ox, 2) + Mathf.Pow(py - oy, 2));


            // Each call starts from a blank texture with both markers hidden, then draws only what
            // applies now.
            TextureUtil.FillUp(texture, Color.clear);
            Target.enabled = false;
            PreviousTarget.enabled = false;

            // After a shot, the last fired endpoint stays visible as a half-transparent white
            // marker until ClearTarget.
            if (target.Shot)
            {
                Color32 endpointPrevColor = new Color32(255, 255, 255, 128);
                DrawTarget(PreviousTarget, target.px, target.py, radius / 2, endpointPrevColor);
            }

            // guide dots along the aim line
            if (length > 50f)
            {
                // s is the fraction of the line where a dot 50 pixels out lies. Example: length = 200
                // gives s = 0.25.
                float s = 50 / length;
                float x = (1f - s) * ox + s * px;
                float y = (1f - s) * oy + s * py;
                TextureUtil.DrawCircle(texture, (int)x, (int)y, 3, Color.yellow);
            }
            if (length > 100f)
            {
                float s = 100 / length;
                float x = (1f - s) * ox + s * px;
                float y = (1f - s) * oy + s * py;
                TextureUtil.DrawCircle(texture, (int)x, (int)y, 3, Color.yellow);
            }
            if (length > 150f)
            {
                float s = 150 / length;
                float x = (1f - s) * ox + s * px;
                float y = (1f - s) * oy + s * py;
                TextureUtil.DrawCircle(texture, (int)x, (int)y, 3, Color.yellow);
            }

            // Power grows linearly up to 200 pixels, so length = 100 gives 50. Longer aims are cut to
            // 200 pixels at power 100.
            if (length <= radius / 2)
            {
                TextureUtil.DrawLine(texture, (int)ox, (int)oy, (int)px, (int)py, endpointColor, 3, 10, 5);
                DrawTarget(Target, px, py, radius / 2, endpointColor);
                // On an invalid aim the previous angle, power and endpoint are kept.
                if (target.Valid)
                {
                    target.Angle = angle;
                    target.Power = (length / (radius / 2) * 100);
                    target.tx = px;
                    target.ty = py;
                }
            }
            else
            {

                // Moves the endpoint along the line to the 200-pixel limit. Example: length 400
                // gives s = 0.5, the midpoint.
                float s = (radius / 2) / length;
                float x = (1 - s) * ox + s * px;
                float y = (1 - s) * oy + s * py;
                TextureUtil.DrawLine(texture, (int)ox, (int)oy, (int)x, (int)y, endpointColor, 3, 10, 5);
                DrawTarget(Target, x, y, radius / 2, endpointColor);
                if (target.Valid)
                {
                    target.Angle = angle;
                    target.Power = 100;
                    target.tx = x;
                    target.ty = y;
                }
            }
            // Uploads the drawn pixels so the changes become visible.
            texture.Apply();

            if (target.Valid)
            {
                // SetAngle receives the angle relative to the facing, so 180 is subtracted when
                // facing Left.
                if (unit.Direction == Unit.UnitDirection.Left)
                    unit.SetAngle(angle - 180);
                else
                    unit.SetAngle(angle);
            }

            if (target.Valid)
                DrawPrediction();
        }

        /// <summary>
        /// Plots 100 points of a path from the muzzle under a constant gravity of -10 and no other
        /// force. The launch speed is 2.6 times the stored power, negated when facing Left and
        /// turned by the muzzle's z rotation. delta makes the first step cover about 5 units: power
        /// 50 gives speed 130 and delta of about 0.038.
        /// </summary>
        void DrawPrediction()
        {
            if (lineRenderer == null) return;

            Vector3 force = new Vector3(0, 0);
            Vector3 gravity = new Vector3(0, -10);

            Vector3 position = unit.Muzzle.transform.position;
            Quaternion rotation = unit.Muzzle.transform.rotation;

            float velocity = (unit.Direction == Unit.UnitDirection.Left ? -target.Power : target.Power) * 2.6f;
            Vector2 dir = new Vector2(velocity, 0.100f);

            // rotate velocity vector to match muzzle rotation
            Vector2 p;
            p = Quaternion.AngleAxis(rotation.eulerAngles.z, Vector3.forward) * dir;
            Vector3 v = new Vector3(p.x, p.y);
            float delta = 5f / (v.magnitude);

            Vector3 acceleration = gravity + (force / 50.0f);

            lineRenderer.positionCount = 100;
            Vector3 p2 = position;
            Vector3 v2 = v;
            for (int i = 0; i < lineRenderer.positionCount; i++)
            {
                lineRenderer.SetPosition(i, p2);
                p2 = p2 + v2 * delta + acceleration * delta * delta;
                v2 += acceleration * delta;
            }
        }

        void RemovePrediction()
        {
            if (lineRenderer != null)
            {
                // Zero points hides the predicted path.
                lineRenderer.positionCount = 0;
            }
        }

        /// <summary>
        /// Always clears the aim graphics and prediction first. Fires only when the unit is alive
        /// and active, the aim is valid with power above 10 and the weapon is ready. Returns true
        /// only when a projectile is launched; with no ammo it plays the empty sound and returns
        /// false.
        /// </summary>
        public bool Shoot(bool nofollow)
        {
            RemovePrediction();
            TextureUtil.FillUp(texture, Color.clear);
            texture.Apply();
            Target.enabled = false;
            PreviousTarget.enabled = false;
            if (unit.Alive && unit.Active && target.Valid && target.Power > 10 && unit.ActiveWeapon.IsReady(unit))
            {
                // Freezes the current endpoint as the previous-target marker, even when the weapon
                // then turns out to be empty.
                target.Update();
                if (unit.ActiveWeapon.Ammo.Value > 0f)
                {
                    float current = unit.ActiveWeapon.Ammo.Percent;
                    unit.AdjustAmmunitionOfActiveWeapon(-1f);
                    // Warns only on the shot that takes ammo from above 5 percent to 5 percent or
                    // less.
                    if (current > 5 && unit.ActiveWeapon.Ammo.Percent <= 5)
                        QuickNote.Instance.ShowNote("Battle.AmmoRunningLow", 0f);
                    if (unit.ActiveWeapon.Ammo.Value < 0)
                        unit.ActiveWeapon.Ammo.Value = 0;

                    float power = target.Power * unit.GetShootPowerModifier();
                    var proj = ObjectPool.Instance.Spawn<Scorched.Units.Armament.Projectile>(unit.ActiveWeapon.PrefabName, Ground.Instance.transform);
                    // The power sign is flipped when facing Left, the same as in DrawPrediction.
                    proj.Shoot(unit, unit.Direction == Unit.UnitDirection.Left ? -power : power, !nofollow);
                    unit.ActiveWeapon.Shot();
                    SceneController.Instance<BattleSceneController>().BattleStat.ReportAggregated("UnitShoot_" + unit.ActiveWeapon.Name, 1f);
                    Objective.Instance.Challenge.Consumed(Asset.Ammo, 1f);
                    SceneController.Instance<BattleSceneController>().Controller.Next(false);
                    return true;
                }
                else
                    AudioController.Instance.PlaySound(Sound.tank_empty, 0f);
            }
            return false;
        }

        /// <summary>
        /// Stops the previous-target marker from being drawn on later aims.
        /// </summary>
        public void ClearTarget()
        {
            target.Shot = false;
        }

        /// <summary>
        /// Converts texture coordinates to the marker's local position: md, grown by 6, is
        /// subtracted and y is negated because texture y runs opposite to world y.
        /// </summary>
        private void DrawTarget(SpriteRenderer render, float x, float y, float md, Color endpointColor)
        {
            md += 6f;
            render.transform.localPosition = new Vector3(x - md, -(y - md), render.transform.localPosition.z);
            render.color = endpointColor;
            render.enabled = true;
        }

        public void CleanTargetGraphics()
        {
            TextureUtil.FillUp(texture, Color.clear);
            texture.Apply();
            Target.enabled = false;
            PreviousTarget.enabled = false;
        }
    }

    /// <summary>
    /// tx and ty hold the latest valid endpoint as floats; Update copies them into the integer px
    /// and py and sets Shot, marking them as the last fired target.
    /// </summary>
    class TargetData
    {
        public bool Valid { get; set; }
        public float Power { get; set; }
        public float Angle { get; set; }
        public float tx { get; set; }
        public float ty { get; set; }
        public int px { get; set; }
        public int py { get; set; }
        public bool Shot { get; set; }

        public void Update()
        {
            px = (int)tx;
            py = (int)ty;
            Shot = true;
        }
    }
}
