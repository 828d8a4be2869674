/*
 * Fills up to five score lines from a JSON array of entries holding place, player name, score and
 * uid. The current player's line is shown in white. Every line is hidden first, so a null array
 * leaves the block empty.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using CyviLin.Util;
using Scorched.Communication;
using Scorched.Core.Data;
using Scorched.Core;

namespace Scorched.Scenes.Map
{
	public class TopScorers : MonoBehaviour 
	{
		public GameObject Background;
		public TextMesh score1;
		public TextMesh score2;
		public TextMesh score3;
		public TextMesh score4;
		public TextMesh score5;

		public void Init(JArray jscores)
		{
			score1.gameObject.SetActive(false);
			score2.gameObject.SetActive(false);
			score3.gameObject.SetActive(false);
			score4.gameObject.SetActive(false);
			score5.gameObject.SetActive(false);

			if (jscores == null)
			{
				return;
			}

			int index = 1;
			foreach (JObject jscore in jscores)
			{
				TextMesh score;
				// Positions 2 to 5 use their own lines; position 1 and any position above 5 fall
				// to score1.
				switch (index++)
				{
					case 2: score = score2; break;
					case 3: score = score3; break;
					case 4: score = score4; break;
					case 5: score = score5; break;
					default: score = score1; break;
				}

				float scoreValue = jscore["score"].ToObject<float>();

				score.gameObject.SetActive(true);
				// The score is shown with thousands separators and no decimals.
				score.text = string.Format("{0}. {1} {2:n0}", jscore["place"].ToObject<int>(), jscore["details"]["name"], scoreValue);
				if (jscore["uid"].ToString() == Session.Instance.UID)
				{
					score.color = Color.white;
				}
				else
				{
					score.color = new Color32(210, 209, 152, 255);
				}
			}
		}
	}
}
