/*
 * A movable unit whose aim is the z rotation of LaunchPad. Its wheels are registered through
 * InitWheels at initialisation and turned by TurningWheels at rate 5.0 on each move step.
 * Placement only samples the ground and does not prepare it. The unit is set on the highest of
 * three samples.
 */
using UnityEngine;
using Scorched.Audio;
using Scorched.Units.Armament;
using Scorched.Core.Battle;
using Scorched.Scenes.Battle;

namespace Scorched.Units
{
    public class Rocket : Unit
    {
        public GameObject LaunchPad;
        public GameObject Body;
        public GameObject[] Wheels = new GameObject[3];

        // Properties:
        public override Sound EngineSound { get { return Sound.tank_engine; } }
        public override bool CanMove { get { return true; } }
        public override int BaseWidth { get { return 38; } }
        public override float ClimbingAngle { get { return 55.0f; } }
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
            // The three samples are the left edge, the centre and the right edge. With BaseWidth
            // 38, x = 200 samples 181, 200 and 219. Heights of 50, 54 and 52 put the unit at 54.
            float height1 = Ground.Instance.GetHeightAt((int)(x - BaseWidth / 2));
            float height2 = Ground.Instance.GetHeightAt((int)(x));

            if (height2 > height1)
                height1 = height2;

            float height3 = Ground.Instance.GetHeightAt((int)(x + BaseWidth / 2));

            if (height3 > height1)
                height1 = height3;

            // Only the highest sample is used, so on a slope the lower edge hangs above the
            // ground.
            transform.localPosition = new Vector3(x, height1, -1.0f);
        }

        // Set global angle of top
        public override void SetAngle(float angle)
        {
            LaunchPad.transform.eulerAngles = new Vector3(0.0f, 0.0f, angle);
        }

        // Set local angle of top
        public override void SetLocalAngle(float angle)
        {
            LaunchPad.transform.localEulerAngles = new Vector3(0.0f, 0.0f, angle);
        }

        public override float GetLocalAngle()
        {
            return this.LaunchPad.transform.localEulerAngles.z;
        }

        // Executes single move (animates wheels)
        public override void ExecuteMoving()
        {
            TurningWheels(Wheels, 5.0f);
        }
    }
}
