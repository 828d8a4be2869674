using System.Collections.Generic;
using Newtonsoft.Json;
using Scorched.Core.Battle;
using Scorched.Core.Data;
using Scorched.UI;



namespace Scorched.Core.Player
{	
	/// <summary>
	/// Overview about the player and his accounts.
	/// </summary>
	public class MissionPlayer
	{	
		/// <summary>
		/// Constructor
		/// </summary>
		public MissionPlayer()
		{
			// A new player starts at the first rank with all counters and lists empty.
			Rank = Rank.Private;
			AllTimeEarnings = 0;
			Stash = 0;
			WonBattles = 0;
			LostBattles = 0;
			RetreatedBattles = 0;
			WonLostBadgeCounter = 0;
			Units = new List<UnitDef>();
			Badges = new List<Badge>();

		}

		/// <summary>
		/// Retreives the players name.
		/// </summary>
		[JsonIgnore]
		public string Name { get { return LocalData.Instance.LocalPlayer.Name; } set { LocalData.Instance.LocalPlayer.Name = value; } }

		/// <summary>
		/// Rank of the player.
		/// </summary>
		public Rank Rank { get; set; }

		/// <summary>
		/// Retrives the accumulated earning of this player (all mission counted).
		/// </summary>
		public float AllTimeEarnings { get; set; }

		/// <summary>
		/// Retrives the current stash of the player.
		/// </summary>
		public float Stash { get; set; }

		/// <summary>
		/// Retrives the current stash of the player in string.
		/// </summary>
		[JsonIgnore]
		public string StashString { get { return Stash.ToString("#,##0"); } }

		/// <summary>
		/// Retrieves the number of won battles.
		/// </summary>
		public int WonBattles { get; set; }

		/// <summary>
		/// Retrieves the number of lost battles.
		/// </summary>
		public int LostBattles { get; set; }

		/// <summary>
		/// Retrieves the number of retreated battles.
		/// </summary>
		public int RetreatedBattles { get; set; }

		/// <summary>
		/// Won and lost battles in row.
		/// </summary>
		public int WonLostBadgeCounter { get; set; }

		/// <summary>
		/// Store what badges the player has gotten.
		/// </summary>
		public List<Badge> Badges { get; set; }

		/// <summary>
		/// Gets a list of tanks, that has been bought for this player.
		/// </summary>
		public List<UnitDef> Units { get; set; }

		/// <summary>
		/// Current tank index.
		/// </summary>
		public int UnitIndex { get; set; }

		/// <summary>
		/// Get the active tank name
		/// </summary>
		[JsonIgnore]
		public UnitDef ActiveUnit { get { return Units.Count == 0 ? null : Units[UnitIndex]; } }

		/// <summary>
		/// It changes place holders in text with actual properties.
		/// </summary>
		/// <param name="text">Text to customize.</param>
		/// <returns>The customized text.</returns>
		public string CustomizeText(string text)
		{
            // Promote returns the same rank at the top rank, so the placeholder then repeats the
            // current rank.
            text = text.Replace("#RANK#", this.Rank.GetName());
			text = text.Replace("#NAME#", Name);
            text = text.Replace("#PROMOTEDRANK#", this.Rank.Promote().GetName());
            return text;
        }

		/// <summary>
		/// Checks if the won lost counter has reached anything to give a requred badge.
		/// </summary>
		/// <param name="won">True if won, false otherwise.</param>
		public void CheckWonLostBadge(bool won)
		{
			// Positive values count a win streak and negative values a loss streak; a result that
			// breaks the streak resets it to 0 rather than starting the new one at 1.
			if (won)
			{
				if (WonLostBadgeCounter >= 0)
					WonLostBadgeCounter++;
				else
					WonLostBadgeCounter = 0;
			}
			else
			{
				if (WonLostBadgeCounter <= 0)
					WonLostBadgeCounter--;
				else
					WonLostBadgeCounter = 0;
			}

			// Badges are checked on the active mission's player, not on this instance, and only at
			// the exact streak values, so each is granted once.
			if (WonLostBadgeCounter == 10 && !Session.Instance.ActiveMission.Player.Badges.Contains(Badge.Won10))
			{
				Session.Instance.ActiveMission.Player.Badges.Add(Badge.Won10);
				Session.Instance.ActiveMission.Save();
			}
			else if (WonLostBadgeCounter == 25 && !Session.Instance.ActiveMission.Player.Badges.Contains(Badge.Won25))
			{
				Session.Instance.ActiveMission.Player.Badges.Add(Badge.Won25);
				Session.Instance.ActiveMission.Save();
			}
			else if (WonLostBadgeCounter == 50 && !Session.Instance.ActiveMission.Player.Badges.Contains(Badge.Won50))
			{
				Session.Instance.ActiveMission.Player.Badges.Add(Badge.Won50);
				Session.Instance.ActiveMission.Save();
			}
			else if (WonLostBadgeCounter == -50 && !Session.Instance.ActiveMission.Player.Badges.Contains(Badge.Lost50))
			{
				Session.Instance.ActiveMission.Player.Badges.Add(Badge.Lost50);
				Session.Instance.ActiveMission.Save();
			}
		}
	} // class MissionPlayer.
} // namespace Scorched.Core.Player.
