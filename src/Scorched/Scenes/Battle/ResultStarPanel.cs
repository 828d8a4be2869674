/*
 * Animates up to three result stars one after another, linked by callbacks. A reached star flies
 * in from above to its slot, then a shadow copy flies past it and fades while the star stays in
 * place. A missed star fades in at its slot instead. Shared animation fields are applied in Update
 * to whichever image Star currently points at. StartMovingAnim then shrinks and lifts the panel
 * and straightens the stars, and ShowStaticResult jumps directly to that same final layout.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using CyviLin.Util;
using LangManager = Scorched.Core.LangManager;

namespace Scorched.Scenes.Battle
{
    public class ResultStarPanel : MonoBehaviour
    {
        public Image Star1;
        public Image Star2;
        public Image Star3;
        public Image Star1Shadow;
        public Image Star2Shadow;
        public Image Star3Shadow;
        public Sprite ReachedStar;
        public Sprite MissedStar;

        /// <summary>
        /// Stars still to award. Each star step post-decrements it.
        /// </summary>
        private int Number;
        /// <summary>
        /// Called once the third star has finished, reached or missed.
        /// </summary>
        private System.Action FullFinished;

        private Vector3 startPoint = new Vector3(0, 150, 0);
        private Vector3 startScale = new Vector3(0.1f, 0.1f, 1f);

        private Vector3 midPoint1 = new Vector3(-180, 0, 0);
        private Vector3 midPoint2 = new Vector3(0, 24, 0);
        private Vector3 midPoint3 = new Vector3(180, 0, 0);
        private Vector3 midScale = new Vector3(1f, 1f, 1f);

        /// <summary>
        /// Exit points for the shadow copies, below and out to the sides, reached at ten times
        /// scale.
        /// </summary>
        private Vector3 endPoint1 = new Vector3(-1000, -600, 0);
        private Vector3 endPoint2 = new Vector3(0, -600, 0);
        private Vector3 endPoint3 = new Vector3(1000, -600, 0);
        private Vector3 endScale = new Vector3(10f, 10f, 1f);

        /// <summary>
        /// Kept for MidAnimation, which continues the path of the current reached star.
        /// </summary>
        private Vector3 MidPoint;
        private Vector3 EndPoint;

        /// <summary>
        /// Final panel scale and top offset used by StartMovingAnim and ShowStaticResult. Awake
        /// lowers both on phones.
        /// </summary>
        private Vector3 lastScale = new Vector3(0.4f, 0.4f, 1f);
        private float lastTop = -160f;

        /// <summary>
        /// The image Update moves, scales and fades. MidAnimation switches it from the star to its
        /// shadow.
        /// </summary>
        private Image Star;
        private Image Shadow;

        private RectTransform rTransform;

        private AnimatonVector3 animMove = new AnimatonVector3();
        private AnimatonVector3 animScale = new AnimatonVector3();
        private AnimatonInt animTransparancy = new AnimatonInt();

        private AnimatonVector3 animLastScale = new AnimatonVector3();
        private AnimatonFloat animLastMove = new AnimatonFloat();
        private AnimatonVector3 animLastRotateStar1 = new AnimatonVector3();
        private AnimatonVector3 animLastMoveStar2 = new AnimatonVector3();
        private AnimatonVector3 animLastRotateStar3 = new AnimatonVector3();

        /// <summary>
        /// Continuation for the current star, called when its shadow leaves.
        /// </summary>
        System.Action Finished;

        /// <summary>
        /// Every star and shadow starts hidden until it is animated. Phones get a smaller panel
        /// along with the smaller final layout.
        /// </summary>
        private void Awake()
        {
            Star1.enabled = false;
            Star2.enabled = false;
            Star3.enabled = false;
            Star1Shadow.enabled = false;
            Star2Shadow.enabled = false;
            Star3Shadow.enabled = false;
            rTransform = (RectTransform)transform;
            if (Scorched.Core.Session.Instance.IsPhone)
            {
                transform.localScale = new Vector3(0.8f, 0.8f, 1f);
                lastTop = -100f;
                lastScale = new Vector3(0.3f, 0.3f, 1f);
            }
        }

        /// <summary>
        /// The post-decrement tests before counting down. With number 2, star 1 sees 2, star 2 sees
        /// 1 and star 3 sees 0, so the first two are reached and the third is missed.
        /// </summary>
        public void StartShootingAnim(int number, System.Action finished)
        {
            Number = number;
            FullFinished = finished;
            if (Number-- >= 1)
                ReachedStarAnimation(Star1, Star1Shadow, midPoint1, endPoint1, Star2ShootingAnim);
            else
                StartCoroutine(MissedStarAnimation(0, Star1, midPoint1, Star2ShootingAnim));
        }

        private void Star2ShootingAnim()
        {
            if (Number-- >= 1)
                ReachedStarAnimation(Star2, Star1Shadow, midPoint2, endPoint2, Star3ShootingAnim);
            else
                StartCoroutine(MissedStarAnimation(0.35f, Star2, midPoint2, Star3ShootingAnim));
        }

        private void Star3ShootingAnim()
        {
            if (Number-- >= 1)
                ReachedStarAnimation(Star3, Star1Shadow, midPoint3, endPoint3, FullFinished);
            else
                StartCoroutine(MissedStarAnimation(0.35f, Star3, midPoint3, FullFinished));
        }

        /// <summary>
        /// Moves the star from startPoint to its slot in 0.25 s, with scale bound to the move. A
        /// transparency fade left over from a missed star is stopped so it cannot keep writing to
        /// the new Star.
        /// </summary>
        private void ReachedStarAnimation(Image star, Image shadow, Vector3 midPoint, Vector3 endPoint, System.Action finished)
        {
            star.transform.localPosition = startPoint;
            star.transform.localScale = startScale;
            star.enabled = true;
            star.sprite = ReachedStar;
            shadow.sprite = ReachedStar;
            MidPoint = midPoint;
            EndPoint = endPoint;
            Star = star;
            Shadow = shadow;
            Shadow.transform.localEulerAngles = Star.transform.localEulerAngles;
            Finished = finished;
            animMove.StartAnimation(Animaton.AnimType.ConstantTime, startPoint, midPoint, 0.25f, MidAnimation);
            animScale.BindAnimation(animMove, startScale, midScale);
            animTransparancy.StopAnimation();
            Audio.AudioController.Instance.PlaySoundDelayed(Audio.Sound.starswish, delay:0.2f);
        }

        /// <summary>
        /// From here Update drives the shadow rather than the star, so the star stays at its slot.
        /// The shadow flies to EndPoint in 0.4 s, growing to ten times its size and fading from 255
        /// to 0.
        /// </summary>
        private void MidAnimation()
        {
            Shadow.enabled = true;
            Star = Shadow;
            animMove.StartAnimation(Animaton.AnimType.ConstantTime, MidPoint, EndPoint, 0.4f,
            () => {
                Shadow.enabled = false;
                Finished();
            });
            animScale.BindAnimation(animMove, midScale, endScale);
            animTransparancy.BindAnimation(animMove, 255, 0);
        }

        /// <summary>
        /// Waits in unscaled time: 0 before star 1 and 0.35 s before the others. The transparency
        /// animation is unbound because a reached star may have bound it to animMove, and it then
        /// runs on its own for 0.3 s.
        /// </summary>
        private IEnumerator MissedStarAnimation(float latency, Image star, Vector3 position, System.Action finished)
        {
            yield return new WaitForSecondsRealtime( latency);
            star.transform.localPosition = position;
            star.transform.localScale = midScale;
            star.enabled = true;
            star.sprite = MissedStar;
            Star = star;
            Animaton.SetTransparency(Star, 0);
            animMove.StopAnimation();
            animScale.StopAnimation();
            animTransparancy.UnBindAnimation();
            animTransparancy.StartAnimation(Animaton.AnimType.ConstantTime, 0, 255, 0.3f, finished);
            Audio.AudioController.Instance.PlaySoundDelayed(Audio.Sound.stardown, delay:0.1f);
        }

        /// <summary>
        /// Every part is bound to animLastScale, so they all finish together after 0.5 s and then
        /// call finished.
        /// </summary>
        public void StartMovingAnim(System.Action finished)
        {
            animLastScale.StartAnimation(Animaton.AnimType.ConstantTime, transform.localScale, lastScale, 0.5f, finished);
            animLastMove.BindAnimation(animLastScale, 0f, lastTop);
            animLastRotateStar1.BindAnimation(animLastScale, Star1.transform.localEulerAngles, Vector3.zero);
            animLastMoveStar2.BindAnimation(animLastScale, Star2.transform.localPosition, Vector3.zero);
            animLastRotateStar3.BindAnimation(animLastScale, Star3.transform.localEulerAngles, new Vector3(1f, 1f, 360f));
        }

        /// <summary>
        /// Writes the current values of the running animations. The first two blocks target
        /// whichever image Star points at.
        /// </summary>
        private void Update()
        {
            if (animMove.IsAnimating)
            {
                Star.transform.localPosition = animMove.Actual;
                Star.transform.localScale = animScale.Actual;
            }
            if (animTransparancy.IsAnimating)
            {
                animTransparancy.SetTransparency(Star);
            }
            if (animLastScale.IsAnimating)
            {
                transform.localScale = animLastScale.Actual;
                rTransform.offsetMax = new Vector2(rTransform.offsetMax.x, animLastMove.Actual);
                Star1.transform.localEulerAngles = animLastRotateStar1.Actual;
                Star2.transform.localPosition = animLastMoveStar2.Actual;
                Star3.transform.localEulerAngles = animLastRotateStar3.Actual;
            }
        }

        /// <summary>
        /// Shows the first number stars as reached. For example, 2 gives reached, reached, missed.
        /// The transforms are set to the values StartMovingAnim ends on.
        /// </summary>
        public void ShowStaticResult(int number)
        {
            Star1.sprite = MissedStar;
            Star2.sprite = MissedStar;
            Star3.sprite = MissedStar;
            if (number > 0)
                Star1.sprite = ReachedStar;
            if (number > 1)
                Star2.sprite = ReachedStar;
            if (number > 2)
                Star3.sprite = ReachedStar;
            transform.localScale = lastScale;
            rTransform.offsetMax = new Vector2(rTransform.offsetMax.x, lastTop);
            Star1.transform.localEulerAngles = Vector3.zero;
            Star1.transform.localPosition = midPoint1;
            Star1.transform.localScale = midScale;
            Star2.transform.localPosition = Vector3.zero;
            Star2.transform.localScale = midScale;
            Star3.transform.localEulerAngles = new Vector3(1f, 1f, 360f);
            Star3.transform.localPosition = midPoint3;
            Star3.transform.localScale = midScale;
            Star1.enabled = true;
            Star2.enabled = true;
            Star3.enabled = true;
        }
    }
}
