/*
 * Slot-machine style weapon picker for the battle dashboard. Init ties it to a unit and shows the
 * unit's active weapon. While outside code sets Rolling, Update steps a roller frame and the
 * unit's weapon every DeltaTime seconds in the direction given by Up, making each stepped weapon
 * the active one. Each step slides the weapon image out and a new one in via ShowActiveWeapon and
 * AnimWeaponIn, with runningWeapon carrying the weapon to show between the two halves. Init must
 * run before Rolling is set, since Update reads Unit.
 */
namespace Scorched.Scenes.Battle
{
    using CyviLin.Util;
    using Scorched.Audio;
    using Scorched.Units;
    using Scorched.Units.Armament;
    using UnityEngine;
    using UnityEngine.UI;

    public class WeaponSelector : MonoBehaviour
    {
        public Text WeaponName;
        public SpriteRenderer WeaponImage;
        public Scorched.UI.Progress Ammunition;
        public Sprite[] Frames;
        public float DeltaTime;
        public bool Rolling;     // state control
        public bool Up;          // roller direction

        private Image rollerImage;
        private float prevTime;
        private int frameIndex;
        private Units.Unit Unit;
        private int weaponIndex;
        private Vector3 weaponImageOrigPos;
        private Weapon runningWeapon;
        private readonly AnimatonVector3 animPos = new AnimatonVector3();

        private void Awake()
        {
            this.rollerImage = this.GetComponent<Image>();
            this.frameIndex = 0;
            // prevTime starts at wake-up time, so the first step comes at least DeltaTime after
            // that.
            this.prevTime = Time.time;

            // save image origonal position for animation
            this.weaponImageOrigPos = this.WeaponImage.transform.localPosition;
        }

        private void Update()
        {
            // At most one step happens per frame, so a DeltaTime shorter than a frame still gives
            // only one step per frame.
            if (this.Rolling && Time.time - this.prevTime > this.DeltaTime)
            {
                // display next frame
                this.rollerImage.sprite = this.Frames[this.frameIndex];
                this.prevTime = Time.time;
                AudioController.Instance.PlaySound(Sound.click);

                // calculate next frame index
                if (this.Up)
                {
                    // Rolling up moves both indexes backwards and wraps to the last entry. For
                    // example, with 3 weapons, index 0 goes to 2.
                    this.frameIndex--;

                    if (this.frameIndex < 0)
                    {
                        this.frameIndex = this.Frames.Length - 1;
                    }

                    // array of weapons roll up
                    this.weaponIndex--;

                    if (this.weaponIndex < 0)
                    {
                        this.weaponIndex = this.Unit.Weapons.Count - 1;
                    }
                }
                else
                {
                    // Rolling down moves forward and wraps to 0. Frames and weapons wrap
                    // independently, each on its own length.
                    this.frameIndex++;

                    if (this.frameIndex > this.Frames.Length - 1)
                    {
                        this.frameIndex = 0;
                    }

                    // array of weapons roll down
                    this.weaponIndex++;

                    if (this.weaponIndex > this.Unit.Weapons.Count - 1)
                    {
                        this.weaponIndex = 0;
                    }
                }

                // switch to next weapon
                this.Unit.ActiveWeapon = this.Unit.Weapons[this.weaponIndex];
                this.ShowActiveWeapon();
            }

            if (this.animPos.IsAnimating)
            {
                this.WeaponImage.transform.localPosition = this.animPos.Actual;
            }
        }

        /// <summary>
        /// weaponIndex is set from the unit's active weapon, so rolling steps on from the weapon
        /// shown.
        /// </summary>
        public void Init(Units.Unit unit)
        {
            this.Unit = unit;
            this.weaponIndex = unit.Weapons.IndexOf(unit.ActiveWeapon);

            // display unit's active weapon
            this.ShowActiveWeapon(false);
        }

        public void UpdateAmmo()
        {
            // ShowActiveWeapon also calls this on every weapon change.
            this.Unit.ActiveWeapon.Ammo.UpdateProgress(this.Ammunition);
        }

        private void ShowActiveWeapon(bool animated = true)
        {
            // display active weapon name
            this.WeaponName.text = this.Unit.ActiveWeapon.Name;

            // display scale
            this.UpdateAmmo();

            // display active weapon image
            if (!animated)
            {
                // Without animation the image is set at once, as Init does.
                this.SetWeaponDisplay(this.Unit.ActiveWeapon);
            }
            else
            {
                // there is something already displaying
                if (this.runningWeapon != null)
                {
                    // If the previous slide-out has not finished, its pending weapon is shown now
                    // so the new slide-out starts from it.
                    this.SetWeaponDisplay(this.runningWeapon);
                }

                // calculate image target position
                Vector3 inside = this.weaponImageOrigPos;
                if (this.Up)
                {
                    // The image leaves by 50 units in the rolling direction (upward when Up) over
                    // 0.15 s, then AnimWeaponIn runs.
                    inside.y += 50;
                }
                else
                {
                    inside.y -= 50;
                }

                this.animPos.StopAnimation();
                // Stopping first makes the slide-out restart from the original position, even
                // mid-animation.
                this.animPos.StartAnimation(Animaton.AnimType.ConstantTime, this.weaponImageOrigPos, inside, 0.15f, this.AnimWeaponIn);

                // This is set after StartAnimation, and AnimWeaponIn reads it when the slide-out
                // ends, so a fast roll always lands on the newest weapon.
                this.runningWeapon = this.Unit.ActiveWeapon;
            }
        }

        private void AnimWeaponIn()
        {
            // weapon image should be switched to new weapon now
            this.SetWeaponDisplay(this.runningWeapon);
            // Clearing it tells the next ShowActiveWeapon that nothing is pending.
            this.runningWeapon = null;

            // calculate start position
            Vector3 front = this.weaponImageOrigPos;
            if (this.Up)
            {
                // The new image enters from 100 units on the opposite side and returns to the
                // original position in 0.15 s, so the motion keeps one direction.
                front.y -= 100;
            }
            else
            {
                front.y += 100;
            }

            // bring weapon image from outside and set it to original position
            this.animPos.StartAnimation(Animaton.AnimType.ConstantTime, front, this.weaponImageOrigPos, 0.15f);
        }

        private void SetWeaponDisplay(Weapon weapon)
        {
            this.WeaponImage.sprite = weapon.Sprite;

            Vector3 scale = this.WeaponImage.transform.localScale;
            // Only x and y take the weapon's scale; z is kept.
            scale.x = weapon.Scale;
            scale.y = weapon.Scale;
            this.WeaponImage.transform.localScale = scale;

            Vector3 angles = this.WeaponImage.transform.eulerAngles;
            // Rotation is set in world space, so the result does not depend on the parent's
            // rotation.
            angles.z = weapon.Rotation;
            this.WeaponImage.transform.eulerAngles = angles;
        }
    }
}
