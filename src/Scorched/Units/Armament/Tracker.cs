/*
 * Blinks this object's sprite between white and black every quarter second, and lets callers place
 * it relative to its parent.
 */
using UnityEngine;

namespace Scorched.Units.Armament
{
	public class Tracker : MonoBehaviour
	{
		SpriteRenderer render;
		const float blinkLength = 0.25f;
		float lastBlink;

		public Tracker()
		{
		}

		public void SetPosition(Vector3 position)
		{
			transform.localPosition = position;
		}

		void Start()
		{
			if(render == null)
			{
				render = GetComponent<SpriteRenderer>();
			}
		}

		void Update()
		{
			if(Time.time - lastBlink > blinkLength)
			{
				// Any color other than exact white, including the sprite's starting color, turns
				// white first.
				if(render.color == Color.white)
				{
					render.color = Color.black;
				}
				else
				{
					render.color = Color.white;
				}
				lastBlink = Time.time;
			}
		}
	}
}
