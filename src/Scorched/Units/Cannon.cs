/*
 * A stationary unit: it reports that it cannot move, and its move step does nothing. Placement
 * prepares the ground under its base before setting its position. All aiming goes through the Top
 * object's z rotation, so Top's transform holds the aim state.
 */
using UnityEngine;
using Scorched.Audio;
using Scorched.Units.Armament;
using Scorched.Core.Battle;
using Scorched.Scenes.Battle;

namespace Scorched.Units
{
    public class Cannon : Unit
    {
        public GameObject Top;
        public GameObject Gun;
        public GameObject Body;

        // Properties:
        public override Sound EngineSound { get { return Sound.tank_engine; } }
        public override bool CanMove { get { return false; } }
        public override int BaseWidth { get { return 36; } }
        public override float ClimbingAngle { get { return 45.0f; } }
        public override Vector2 WeaponAngleLimits { get { return new Vector2(-10.0f, 80.0f); } }
        public override float ParachuteOpeningSpeed { get { return -40.0f; } }

        public override void InitDerivedUnit()
        {
            // nothing here
        }

        // Put unit into given place
        public override void Place(float x)
        {
            // BaseWidth / 2 is integer division, so 36 / 2 = 18. For x = 100.7 the two samples are
            // taken at (int)82.7 = 82 and (int)118.7 = 118.
            float left = Ground.Instance.GetHeightAt((int)(x - BaseWidth / 2));
            float right = Ground.Instance.GetHeightAt((int)(x + BaseWidth / 2));
            // The higher of the two edge heights is used, so the base sits no lower than either
            // sampled edge. That height and the base width are then handed to PrepareUnitBase.
            float y = left > right ? left : right;

            Ground.Instance.PrepareUnitBase((int)x, (int)y, BaseWidth);
            transform.localPosition = new Vector3(x, y, -1.0f);
        }

        // Set global angle of top
        public override void SetAngle(float angle)
        {
            Top.transform.eulerAngles = new Vector3(0.0f, 0.0f, angle);
        }

        // Set local angle of top
        public override void SetLocalAngle(float angle)
        {
            Top.transform.localEulerAngles = new Vector3(0.0f, 0.0f, angle);
        }

        public override float GetLocalAngle()
        {
            // Unity returns localEulerAngles in the range 0 to 360, so an angle set as -10 reads
            // back as 350.
            return this.Top.transform.localEulerAngles.z;
        }
    
        public override void ExecuteMoving()
        {
            // nothing here
        }
    }
}
