/*
 * Shows the score board overlay. Awake hides it and sizes its collider. Show builds the lists,
 * activates the overlay and fades its canvas group in, and Hide fades it out before deactivating
 * it, with Update applying the fade each frame. PrepareStats fills a rank panel list from the
 * player's rank down to rank 0, then the daily and weekly top score lists fetched from ScoreBoard,
 * with the local player's own rows highlighted. OpenScoreBoardPage opens the score board web page
 * taken from Defaults.
 */
using System;
using Newtonsoft.Json.Linq;
using CyviLin.Util;
using Scorched.Communication;
using Scorched.Core;
using Scorched.Core.Data;
using Scorched.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Scorched.Scenes.Hangar
{
	//===========================================================================
	public class ScoreBoardFoil:MonoBehaviour
	{
		public Text BattlesTitle;
		public GameObject RankList;
		public Text DailyTitle;
		public Text DailyList;
		public Text WeeklyTitle;
		public Text WeeklyList;

		private CanvasGroup canvas;
		
		//-----------------------------------------------------------------------
		void Awake()
		{
			// Alpha starts at 0 so that the first Show fades in from invisible.
			canvas = GetComponent<CanvasGroup>();
			canvas.alpha = 0;

			var background = GetComponent<Image>();
			var collider = gameObject.GetComponent<BoxCollider2D>();
			// The collider is 100 units wider and 100 units taller than the background image.
			collider.size = new Vector2(background.rectTransform.rect.width + 100, background.rectTransform.rect.height + 100);

			gameObject.SetActive(false);
		}
		
		//-----------------------------------------------------------------------
		public void Show()
		{
			Events.ReportEvent("ScoreBoardFoil", "Open");
			// The lists are built before the overlay is activated, so they are complete when it
			// first appears.
			PrepareStats();
			gameObject.SetActive(true);
			animTsp.StartAnimation(Animaton.AnimType.ConstantTime, 0, 255, 0.5f);
		}
		
		//-----------------------------------------------------------------------
		public void Hide()
		{
			// The overlay is deactivated only in the completion callback, after the fade-out has
			// finished.
			animTsp.StartAnimation(Animaton.AnimType.ConstantTime, 255, 0, 0.5f, () =>
			                       {
				gameObject.SetActive(false);
			});
		}
		
		AnimatonInt animTsp = new AnimatonInt();

		//-----------------------------------------------------------------------
		void Update()
		{
			if (animTsp.IsAnimating)
			{
				animTsp.SetTransparency(canvas);
			}
		}
	
		//-----------------------------------------------------------------------
		void PrepareStats( )
		{
			BattlesTitle.text = LangManager.GetText("ScoreBoard.BestWarriors");
			// The panels of an earlier opening go back to the pool first.
			foreach (RankPanel old in RankList.GetComponentsInChildren<RankPanel>(true))
				ObjectPool.Instance.Recycle(old.gameObject);
			if(ScoreBoard.Instance.LevelScoresAvailable == true)
			{
				// One panel is spawned per rank, from the player's rank down to 0 inclusive. For
				// example, rank 3 gives panels for 3, 2, 1 and 0.
				int playerRank = ((int)Session.Instance.ActiveMission.Player.Rank);
				
				for(int i = playerRank; i>=0; i--)
				{
					RankPanel panel = ObjectPool.Instance.Spawn<RankPanel>("RankPanel", RankList.transform);
					panel.Init((Core.Player.Rank)i, 255);
				}
			}

			// Daily list
			DateTime d = DateTime.Now;
			DailyTitle.text = string.Format(LangManager.GetText("ScoreBoard.DailyTitle"), LangManager.GetOrdinal(d.Day), d.ToString("MMMM"));
			DailyList.text = string.Empty;

			// The daily board id is the daily board name, an underscore, the year, then the
			// two-digit month and two-digit day.
			string scoreBoardId = ScoreBoard.Boards.daily + "_" + d.Year + d.Month.ToString("00") + d.Day.ToString("00");
			// The number of scores requested comes from the ScoreBoardPoolSize default.
			var response = ScoreBoard.GetTopScores(scoreBoardId, Defaults.Get<int>("Defaults.ScoreBoardPoolSize"));
			if (response.code == 0)
			{
				foreach (JObject score in response.scores)
				{
					// Each row holds the place padded to two digits, the name and the score with
					// group separators. For example, place 3 with a score of 12500 reads "03. name
					// - 12,500" under a culture that groups with commas.
					string record = string.Format("{0}. {1} - {2:n0}", ((int)score ["place"]).ToString("00"), score ["details"] ["name"], score ["score"]);
					// A row whose uid matches this session's UID is wrapped in a white rich-text
					// colour tag.
					if (score ["uid"].ToString() == Session.Instance.UID)
						record = "<color=#FFFFFFFF>" + record + "</color>";

					DailyList.text += record + "\n";
				}
			}

			// The list is still empty when the request returned a nonzero code or no scores; both
			// cases show the no-record text.
			if (DailyList.text == string.Empty)
			{
				DailyList.text = LangManager.GetText("ScoreBoard.NoRecord");
			}

			DailyList.text += "\n";
			

			// Weekly list
			WeeklyTitle.text = string.Format(LangManager.GetText("ScoreBoard.WeeklyTitle"), ScoreBoard.GetWeek(d));
			WeeklyList.text = string.Empty;

			// The weekly board id is the weekly board name, an underscore, the year and the
			// two-digit week number from ScoreBoard.GetWeek.
			scoreBoardId = ScoreBoard.Boards.weekly + "_" + d.Year + ScoreBoard.GetWeek(d).ToString("00");
			response = ScoreBoard.GetTopScores(scoreBoardId, Defaults.Get<int>("Defaults.ScoreBoardPoolSize"));
			if (response.code == 0)
			{
				foreach (JObject score in response.scores)
				{
					string record = string.Format("{0}. {1} - {2:n0}", ((int)score ["place"]).ToString("00"), score ["details"] ["name"], score ["score"]);
					if (score ["uid"].ToString() == Session.Instance.UID)
						record = "<color=#FFFFFFFF>" + record + "</color>";

					WeeklyList.text += record + "\n";
				}
			}
			if (WeeklyList.text == string.Empty)
			{
				WeeklyList.text = LangManager.GetText("ScoreBoard.NoRecord");
			}
			WeeklyList.text += "\n";
		}
		//-----------------------------------------------------------------------
		public void OpenScoreBoardPage()
		{
			Application.OpenURL(Defaults.Get<string>("App.ScoreBoardURL"));
			Events.ReportEvent("ScoreBoardFoil", "OpenScoreBoardUrl");
		}
	}
}
