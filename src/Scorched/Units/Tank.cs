/*
 * A movable unit with seven wheels, registered through InitWheels and turned at rate 5.0 on each
 * move step. The Cannon object carries the aim. Placement sets the unit on the highest of three
 * ground samples, without preparing the ground. SetAngle and SetLocalAngle both write Cannon's z
 * rotation, and GetLocalAngle reads it back in Unity's 0 to 360 range.
 */
using UnityEngine;
using Scorched.Audio;
using Scorched.Core.Battle;
using Scorched.Scenes.Battle;

namespace Scorched.Units
{
    public class Tank : Unit
    {
        public GameObject Cannon;
        public GameObject Body;
        public GameObject Side;
        public GameObject[] Wheels = new GameObject[7];

        // Properties:
        public override Sound EngineSound { get { return Sound.tank_engine; } }
        public override bool CanMove { get { return true; } }
        public override int BaseWidth { get { return 47; } }
        public override float ClimbingAngle { get { return 75.0f; } }
        public override Vector2 WeaponAngleLimits { get { return new Vector2(-10.0f, 45.0f); } }
        public override float ParachuteOpeningSpeed { get { return -40.0f; } }
    
        // Initialize wheels
        public override void InitDerivedUnit()
        {
            InitWheels(Wheels);
        }

        // Put unit into given place
        public override void Place(float x)
        {
            // 47 / 2 is integer division, giving 23. For x = 100.9 the samples are (int)77.9 = 77,
            // (int)100.9 = 100 and (int)123.9 = 123.
            float height1 = Ground.Instance.GetHeightAt((int)(x - BaseWidth / 2));
            float height2 = Ground.Instance.GetHeightAt((int)(x));

            if (height2 > height1)
                height1 = height2;

            float height3 = Ground.Instance.GetHeightAt((int)(x + BaseWidth / 2));

            if (height3 > height1)
                height1 = height3;

            transform.localPosition = new Vector3(x, height1, -1.0f);
        }

        // Set global angle of top
        public override void SetAngle(float angle)
        {
            // Setting the world rotation keeps the barrel at the given angle whatever the hull's
            // tilt. SetLocalAngle below is instead relative to the parent.
            this.Cannon.transform.eulerAngles = new Vector3(0.0f, 0.0f, angle);
        }

        // Set local angle of top
        public override void SetLocalAngle(float angle)
        {
            this.Cannon.transform.localEulerAngles = new Vector3(0.0f, 0.0f, angle);
        }

        public override float GetLocalAngle()
        {
            return this.Cannon.transform.localEulerAngles.z;
        }

        // Executes single move (animates wheels)
        public override void ExecuteMoving()
        {
            TurningWheels(Wheels, 5.0f);
        }
    }
}
