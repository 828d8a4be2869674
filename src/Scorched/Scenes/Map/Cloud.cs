/*
 * Moves a map cloud around its starting point. InitCloud gives the cloud a random grey tint, a
 * scale and a random horizontal mirror, and stores its starting position and scale. It then starts
 * InitAnim. InitAnim moves the cloud toward a random nearby position while changing its scale, and
 * restarts itself each time the move finishes. Update copies the animated values to the transform
 * while the animations run.
 */
using CyviLin.Util;
using UnityEngine;

namespace Scorched.Scenes.Map
{
	//===========================================================================
    public class Cloud : MonoBehaviour
    {
		private SpriteRenderer render;

		public SpriteRenderer CloudImage { get { return render; } }

		Vector3 origPosition;
        Vector3 origScale;
        AnimatonVector3 animPos = new AnimatonVector3();
        AnimatonVector3 animScale = new AnimatonVector3();

        /// <summary>
        /// A new target is drawn up to 2 units from the starting value on both x and y, for
        /// position and for scale alike.
        /// </summary>
        const float range = 2;
        const float animSpeed = 0.75f;

        //-----------------------------------------------------------------------
		void Awake()
    	{
			// The renderer is cached here, so InitCloud relies on Awake having run first.
			render = GetComponent<SpriteRenderer>();
		}

		//-----------------------------------------------------------------------
    	public void InitCloud(float initScale)
        {
            render.color = GetRandomColor();
			transform.localScale = new Vector3(initScale, initScale, 1);
			// Negating x mirrors the sprite horizontally. The mirrored scale is also stored as the
			// starting scale.
			if(Rnd.Bool() == true)
			{
				var s = transform.localScale;
				s.x *= -1;
				transform.localScale = s;
			}

			origPosition = transform.localPosition;
			origScale = transform.localScale;
			// Any running animations are stopped before the new loop starts, so calling InitCloud
			// again does not leave an older target in place.
			animPos.StopAnimation();
			animScale.StopAnimation();
			StartCoroutine(InitAnim());
		}

        //-----------------------------------------------------------------------
		System.Collections.IEnumerator InitAnim()
		{
			yield return new WaitForSeconds(0.1f);
			// The completion callback of the position move starts InitAnim again, so the cloud
			// keeps moving to new targets until the object is disabled. The scale animation has no
			// callback and simply restarts along with the position move.
			animPos.StartAnimation(Animaton.AnimType.ConstantSpeed, transform.localPosition, GetRandomPosition(), animSpeed, () => StartCoroutine(InitAnim()));
			animScale.StartAnimation(Animaton.AnimType.ConstantSpeed, transform.localScale, GetRandomScale(), animSpeed);
		}

		//-----------------------------------------------------------------------
		static Color GetRandomColor()
		{
			// Each color channel gets the same value between 0.7 and 0.85, so the tint is always a
			// shade of grey.
			var k = Rnd.Range(0.7f, 0.85f);
			return new Color(k, k, k, 1);
		}
		
		//-----------------------------------------------------------------------
		Vector3 GetRandomPosition()
		{
			return new Vector3(origPosition.x + Rnd.Range(-range, range), origPosition.y + Rnd.Range(-range, range), origPosition.z);
		}
		
		//-----------------------------------------------------------------------
		Vector3 GetRandomScale()
		{
            // Only the starting scale limits the target. For a mirrored cloud with a starting x
            // scale of -1, the target x falls between -3 and 1, so it can cross zero and flip the
            // sprite back.
            return new Vector3(origScale.x + Rnd.Range(-range, range), origScale.y + Rnd.Range(-range, range), origScale.z);
        }

		//-----------------------------------------------------------------------
		void Update()
		{
			// Position and scale are set only while their own animation is running.
			if (animPos.IsAnimating)
				transform.localPosition = animPos.Actual;
			if (animScale.IsAnimating)
				transform.localScale = animScale.Actual;

		}
	}
}
