/*
 * Drifts one background cloud across the sky with the wind and cycles it between appearing and
 * disappearing. SetCloud gives the cloud a random sprite, grey shade, scale, mirroring and
 * position, then starts a fade-in. Once visible, the cloud lives for a random 20 to 70 seconds,
 * fades out and is re-rolled by SetCloud. Wind changes arrive through WindChangeNotifiction and
 * SetWind, which ease the speed toward a new target and brake to zero first when the direction
 * flips. Update runs both eases on real time and moves the cloud, wrapping it to the other side
 * beyond xlimiter.
 */
using Scorched.Core;
using CyviLin.Util;
using UnityEngine;

namespace Scorched.Scenes.Battle {
    public class Cloud : MonoBehaviour, IWindObserver {

        private SpriteRenderer render;

        private Sprite[] images;

        private Wind.Direction direction;
        private float speed;
        private float origSpeed;
        private float newSpeed;
        private Wind.Direction newDirection;
        private float xlimiter;
        /// <summary>
        /// Multiplier on elapsed time for the speed ease. The ease ends once elapsed time times
        /// this reaches speedAnimLength.
        /// </summary>
        private float speedAnimSpeed = 3;
        private float speedAnimStartTime;
        private float speedAnimLength;
        /// <summary>
        /// Fade rate: a fade ends after 15 divided by this many seconds, which is 3 seconds at 5
        /// and 7.5 seconds at 2. The first fade-out sets it to 2 and nothing here restores 5, so
        /// later fade-ins also take 7.5 seconds.
        /// </summary>
        private float shadeAnimSpeed = 5;
        private float origShade;
        private float targetShade;
        private float shadeAnimStartTime;
        /// <summary>
        /// Seconds the cloud stays fully visible. It is 0 until the first fade-in completes, which
        /// keeps the fade-out check below off.
        /// </summary>
        private float lifespan;//sec
        private float lifestart;


        private void Update() {

            // A zero shadeAnimStartTime means no fade is running.
            if (shadeAnimStartTime == 0f && lifespan > 0 && Time.realtimeSinceStartup - lifestart > lifespan) {
                origShade = 1f;
                targetShade = 0f;
                shadeAnimSpeed = 2f;
                shadeAnimStartTime = Time.realtimeSinceStartup;
            }

            if (shadeAnimStartTime != 0f) {
                float timeElapsed = (Time.realtimeSinceStartup - shadeAnimStartTime) * shadeAnimSpeed;
                //z must be mapped to <0,1> to working correctly on android (some gpu): SmoothStep thinks that 0.99 is 1 and smooths more than client want
                var z = timeElapsed / 15.0f;
                float shade;
                if (origShade == 0f) { //wait time
                    shade = Mathf.SmoothStep(origShade, targetShade, z);
                    // Mathf.SmoothStep clamps z to 1 and then returns exactly targetShade, so this
                    // equality ends the fade.
                    if (shade == targetShade) {
                        shadeAnimStartTime = 0f;
                        lifespan = Rnd.Range(20,70);
                        lifestart = Time.realtimeSinceStartup;
                    }
                }else {
                    shade = Mathf.SmoothStep(origShade, targetShade, z);
                    if (shade == targetShade) {
                        shadeAnimStartTime = 0f;
                        SetCloud();
                    }
                }
                var color = render.color;
                color.a = shade;
                render.color = color;
            }

            // Example: turning from speed 10 Left to 20 Right, speedAnimLength is 30 and the rate
            // is 2, so braking ends after 15 seconds. The rate then becomes 4, and the climb to 20
            // takes 7.5 seconds.
            if (speedAnimStartTime != 0f) {
                float timeElapsed = (Time.realtimeSinceStartup - speedAnimStartTime)*speedAnimSpeed;
                var z = timeElapsed / speedAnimLength;
                if (direction != newDirection) {
                    speed = Mathf.SmoothStep(origSpeed, 0f, z);
                    if (speed == 0f) { //switching direction
                        origSpeed = 0f;
                        direction = newDirection;
                        speedAnimStartTime = Time.realtimeSinceStartup;
                        speedAnimSpeed = CalcSpeedAnimSpeed(newSpeed);
                    }
                }
                else {
                    speed = Mathf.SmoothStep(origSpeed, newSpeed, z);
                    if (speed == newSpeed) speedAnimStartTime = 0f;
                }
            }
            if (speed == 0f) return; //don't call to GPU if does not move

            Vector3 position = transform.localPosition;
            if (direction == Wind.Direction.Left) {
                // Movement is speed/100 per Update call, so speed 10 moves 0.1 units per frame.
                position.x -= (speed / 100);
                if (position.x < -xlimiter) position.x = xlimiter;
            } else {
                position.x += (speed / 100);
                if (position.x > xlimiter) position.x = -xlimiter;
            }
            // z divides by speedAnimLength, which is 0 when the new speed equals the old one, so x
            // can come out NaN. Such a value is not written.
            if (!float.IsNaN(position.x)) transform.localPosition = position;
        }


        public void InitCloud(Sprite[] images) {
            // render must be set before SetCloud uses it.
            render = GetComponent<SpriteRenderer>();
            this.images = images;
            SetCloud();
            SceneController.Instance<BattleSceneController>().Wind.Subscribe(this);
        }

        private void SetCloud() {
            var clouds = Session.Instance.ActiveMission.ActiveLevel.Clouds;
            render.sprite = images[Rnd.Range(0, images.Length)];
            var shade = Rnd.Range(clouds.ShadeLow, clouds.ShadeHigh);
            render.color = new Color(shade, shade, shade, 0f);

	        bool mirrored = Rnd.Range(1 , 100) > 50;
	        var scale = Rnd.Range(clouds.ScaleLow, clouds.ScaleHigh);
            if (mirrored) transform.localScale = new Vector3(-scale, scale, 1);
            else transform.localScale = new Vector3(scale, scale, 1);

            Vector3 size = render.transform.GetWorldSize(render);
            var orthsize = Camera.main.orthographicSize;
            // Half the visible width plus the cloud's own width, measured from x 0, so a wrap
            // happens only after the cloud has left the view.
            xlimiter = (orthsize * Camera.main.aspect) + Mathf.Abs(size.x);

            //because we support screens of different dimensions, cloud initial y coordinate is calculated
            //to display clouds above the ground (~Y = 0), not higher than 1/3 of screen above ground, not lower than 2/3
            int iorthsize = ((int)Camera.main.orthographicSize)*2;
            // Example: orthographicSize 5.4 gives iorthsize 10, so y is drawn between 1 and 5.
            var x = (int) Rnd.Range(-xlimiter, xlimiter);
            var y = Rnd.Range(iorthsize/6, iorthsize/2);

            transform.localPosition = new Vector3(x, y, 1);
            origShade = 0f; //show
            targetShade = 1f;
            shadeAnimStartTime = Time.realtimeSinceStartup;
        }

        public void SetWind(Wind wind) {
            var clouds = Session.Instance.ActiveMission.ActiveLevel.Clouds;
            newDirection = wind.direction;
            newSpeed = wind.speed * Rnd.Range(clouds.SpeedLow, clouds.SpeedHigh);
            // A stopped cloud takes the new direction at once, so no braking phase runs.
            if (speed == 0f) direction = newDirection;

            origSpeed = speed;
            speedAnimStartTime = Time.realtimeSinceStartup;
            // The ease length is the total change of speed. From 10 to 4 in the same direction it
            // is 6, and reversing from 10 to 4 it is 14 because the cloud brakes through 0.
            if (direction == newDirection) speedAnimLength = Mathf.Abs(speed - newSpeed);
            else {
                speedAnimLength = speed + newSpeed;
            }
            // The rate follows the current speed and is 3 when stopped, so a fast cloud eases
            // faster.
            speedAnimSpeed = CalcSpeedAnimSpeed(speed);
        }

        private float CalcSpeedAnimSpeed(float locSpeed) {
            if (locSpeed <= 0) return 3f;
            return locSpeed / 5;
        }

        public void WindChangeNotifiction(Wind wind) {
            SetWind(wind);
        }
    }
}
