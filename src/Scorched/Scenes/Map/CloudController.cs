/*
 * Spawns a column of pooled clouds spread evenly from the top to the bottom of the camera view,
 * with the count scaled by a coverage percentage, and returns them to the pool on deactivation.
 * Activate does nothing while clouds exist, so Deactivate must run before clouds can be rebuilt
 * with another coverage.
 */
using UnityEngine;
using CyviLin.Util;

namespace Scorched.Scenes.Map
{
	public class CloudController : MonoBehaviour 
	{
		public int CloudCount = 13;
		private Cloud[] Clouds;
		public Sprite[] CloudImages;
		private int cloudCountCoverage;

		public void Activate(float coverage)
		{
			if (Clouds != null)
			{
				return;
			}

			// Coverage is a percentage of CloudCount, so with 13 clouds and coverage 55 this gives
			// 13 * 55 / 100 = 7.15, rounded to 7.
			cloudCountCoverage = Mathf.RoundToInt(CloudCount * coverage / 100.0f);
			Clouds = new Cloud[cloudCountCoverage];

			float start = Camera.main.orthographicSize;
			float end = - Camera.main.orthographicSize;
			float diff = start - end;
			// The first cloud sits at the top edge, and each later one is this much lower, so the
			// last lands on the bottom edge.
			float spacing = diff / (cloudCountCoverage - 1) ;

			float y = start;

			for (int i = 0; i < Clouds.Length; ++i)
			{
				Cloud cloud = ObjectPool.Instance.Spawn<Cloud>("Cloud", this.transform);
				cloud.CloudImage.sprite = CloudImages[Rnd.Range(0, CloudImages.Length)];
				cloud.transform.localPosition = new Vector3(0, y, 0);
				cloud.InitCloud(30);

				Clouds[i] = cloud;

				y -= spacing;
			}
		}

		public void Deactivate()
		{
			if (Clouds == null)
			{
				return;
			}

			for (int i = 0; i < Clouds.Length; ++i)
			{
				if (Clouds[i] != null)
				{
					ObjectPool.Instance.Recycle(Clouds[i].gameObject);
					Clouds[i] = null;
				}
			}

			Clouds = null;
		}
	}
}
