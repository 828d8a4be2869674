/*
 * Shows the score board reward form. CallIn puts the current prize text in place before opening.
 * OnClaim claims the prize, closes the form and, after a 0.1 second wait, has ScoreBoard check the
 * boards again.
 */
using System.Collections;
using Scorched.Audio;
using Scorched.Communication;
using Scorched.Core;
using Scorched.Core.Data;
using Scorched.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Scorched.Scenes.Hangar
{
	public class ScoreBoardForm: Form
	{
		#region Unity Editor

		public Text RewardText;

		#endregion

		//-----------------------------------------------------------------------
		public void CallIn( )
		{
            Events.ReportEvent("ScoreBoardForm", "Open");
			RewardText.text = ScoreBoard.Instance.PrizeText;
			base.CallIn();
		}

		//-----------------------------------------------------------------------
		public void OnClaim()
		{
			ScoreBoard.Instance.ClaimIt();
			CallOut(false);
			// The board check runs in a coroutine on this form, 0.1 seconds after CallOut(false)
			// has been called.
			StartCoroutine(CheckScoreBoard() );
		}
		
		//-----------------------------------------------------------------------
		IEnumerator CheckScoreBoard()
		{
			yield return new WaitForSeconds (0.1f);
			ScoreBoard.Instance.CheckScoreBoards();
		}
	
	}
}
