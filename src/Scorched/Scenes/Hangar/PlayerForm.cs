/*
 * Drives the hangar's player dialog: Show fills the badge and battle stats from the active
 * mission's player and the account fields from the local player, then opens on the first tab.
 * OnTabClick switches among three tab panes. The remaining handlers are button callbacks.
 * OnResetPlayer confirms and then wipes career and local player data. OnRegister and
 * OnPasswordChange validate input, call the account service and keep an MD5 of the password in
 * LocalData. OnMultiplayerEnabledClick stores the toggle in the mission. LocalData is saved only
 * after a server call reports code 0.
 */
using System;
using Wellaren.Uplink.Message;
using CyviLin.Util;
using Scorched.Audio;
using Scorched.Communication;
using Scorched.Core;
using Scorched.Core.Data;
using Scorched.Core.Player;
using Scorched.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Scorched.Scenes.Hangar
{
	public class PlayerForm:Form
	{
		#region Unity Editor

		public GameObject TabInfo;
		public GameObject TabStat;
		public GameObject TabSettings;
		
		public GameObject InfoPanel;
		public GameObject StatPanel;
		public GameObject SettingsPanel;
		public GameObject RegisterPanel;
		public GameObject DeregisterPanel;
		
		public Image Rank;
		public Text PlayerName;
		public Text PlayerRank;
		public Text WonBattles;
		public Text LostBattles;
		public Text Retreated;
		public Text XPoints;
		public InputField Email;
		public InputField Password;
		public Text DeregisterLabel;
		public Toggle Multiplayer;
		public InputField OldPassword;
		public InputField NewPassword;

		#endregion

		//-----------------------------------------------------------------------
		public void Show()
		{
			// Selecting tab 1 first makes the form open on the info pane whatever tab was shown
			// last time.
			OnTabClick(1);
			Rank.sprite = Session.Instance.ActiveMission.Player.Rank.Sprite();
			PlayerRank.text = Session.Instance.ActiveMission.Player.Rank.GetName();

			PlayerName.text = Session.Instance.ActiveMission.Player.Name;
			WonBattles.text = Session.Instance.ActiveMission.Player.WonBattles.ToString ();
			LostBattles.text = Session.Instance.ActiveMission.Player.LostBattles.ToString();
			Retreated.text = Session.Instance.ActiveMission.Player.RetreatedBattles.ToString();
			XPoints.text = Session.Instance.ActiveMission.Player.AllTimeEarnings.ToString();

			Email.text = LocalData.Instance.LocalPlayer.Email;
			// An empty stored password leaves the field empty. Any other value shows the fixed
			// text below, never the stored value, which is an MD5 hash set by OnRegister or
			// OnPasswordChange.
			Password.text = LocalData.Instance.LocalPlayer.Password == string.Empty ? string.Empty : "DemoPassword";
			Multiplayer.isOn = Session.Instance.ActiveMission.MultiplayerEnabled;
			
			// The base form is called in only after every field is filled.
			base.CallIn ();
		}

		//-----------------------------------------------------------------------
		public void OnTabClick(int tabid)
		{
			// Only ids 1, 2 and 3 are handled; any other value changes nothing.
			switch (tabid)
			{
				case 1:
					Events.ReportEvent ("PlayerForm", "BadgePane");
					// Making the chosen tab the last sibling draws it above the other two, which
					// move to the front of the sibling list.
					TabInfo.transform.SetAsLastSibling();
					TabStat.transform.SetAsFirstSibling();
					TabSettings.transform.SetAsFirstSibling();
					// The chosen tab keeps a top offset of 0 while the others get -5, so the
					// chosen tab stands 5 units taller.
					TabInfo.GetComponent<RectTransform>().offsetMax = new Vector2(TabInfo.GetComponent<RectTransform>().offsetMax.x, 0);
					((RectTransform) TabStat.transform).offsetMax = new Vector2(TabStat.GetComponent<RectTransform>().offsetMax.x, -5);
					((RectTransform) TabSettings.transform).offsetMax = new Vector2(TabSettings.GetComponent<RectTransform>().offsetMax.x, -5);
					InfoPanel.SetActive (true);
					StatPanel.SetActive (false);
					SettingsPanel.SetActive (false);
					break;
				case 2:
					Events.ReportEvent ("PlayerForm", "PointsPane");
					TabInfo.transform.SetAsFirstSibling();
					TabStat.transform.SetAsLastSibling();
					TabSettings.transform.SetAsFirstSibling();
					((RectTransform) TabInfo.transform).offsetMax = new Vector2(TabInfo.GetComponent<RectTransform>().offsetMax.x, -5);
					((RectTransform) TabStat.transform).offsetMax = new Vector2(TabStat.GetComponent<RectTransform>().offsetMax.x, 0);
					((RectTransform) TabSettings.transform).offsetMax = new Vector2(TabSettings.GetComponent<RectTransform>().offsetMax.x, -5);
					InfoPanel.SetActive (false);
					StatPanel.SetActive (true);
					SettingsPanel.SetActive (false);
					break;
				case 3:
					Events.ReportEvent ("PlayerForm", "SettingsPane");
					TabInfo.transform.SetAsFirstSibling();
					TabStat.transform.SetAsFirstSibling();
					TabSettings.transform.SetAsLastSibling();
					((RectTransform) TabInfo.transform).offsetMax = new Vector2(TabInfo.GetComponent<RectTransform>().offsetMax.x, -5);
					((RectTransform) TabStat.transform).offsetMax = new Vector2(TabStat.GetComponent<RectTransform>().offsetMax.x, -5);
					((RectTransform) TabSettings.transform).offsetMax = new Vector2(TabSettings.GetComponent<RectTransform>().offsetMax.x, 0);
					InfoPanel.SetActive (false);
					StatPanel.SetActive (false);
					SettingsPanel.SetActive (true);
					// A null user key means no account is registered, so the register panel is
					// shown. Otherwise the password-change panel is shown, with the stored email
					// placed in its label.
					if(LocalData.Instance.LocalPlayer.UserKey == null)
					{
						RegisterPanel.SetActive(true);
						DeregisterPanel.SetActive(false);
					}
					else
					{
						RegisterPanel.SetActive(false);
						DeregisterPanel.SetActive(true);
						DeregisterLabel.text = string.Format(LangManager.GetText("PlayerForm.ChangePasswordLabel"), LocalData.Instance.LocalPlayer.Email);
					}
					break;
			}
		}

		//-----------------------------------------------------------------------
		public void OnResetPlayer()
		{
            AudioController.Instance.PlaySound(Sound.click);
            var message = LangManager.GetText("PlayerForm.ResetPlayerConfirmation");
            // The confirm form passes the player's yes or no answer to ResetPlayer.
            SceneController.Instance<HangarSceneController>().ConfirmForm.Show(message, LangManager.GetText("UI.ButtonYes"), LangManager.GetText("UI.ButtonNo"), ResetPlayer);
		}

        private void ResetPlayer(bool confirm)
        {
            // A "no" answer leaves every piece of data untouched.
            if (!confirm)
                return;

            CareerMission.ResetDefault();
			
            Events.ReportEvent ("PlayerForm", "ResetPlayer");
			
            // The fresh local player is saved before the title scene loads, so the cleared profile
            // is already on disk when that scene starts.
            LocalData.Instance.LocalPlayer = new LocalPlayer ();
            LocalData.Instance.Save ();
			
            SceneController.Base.LoadScene(Scene.Title);
        }

		//-----------------------------------------------------------------------
		public void OnRegister()
		{
            AudioController.Instance.PlaySound(Sound.click);
			
            // The checks run in this order: empty email, malformed email, empty password. The
            // first failure shows its error and stops.
            if (Email.text == string.Empty)
            {
                QuickNote.Instance.ShowError("PlayerForm.InvalidInput");
                return;
            }
			
			if(!CyviLin.Util.EmailValidator.IsValid(Email.text))
			{
				QuickNote.Instance.ShowError("PlayerForm.InvalidEmail");
				return;
			}

			if (Password.text == string.Empty)
			{
				QuickNote.Instance.ShowError("PlayerForm.InvalidInput");
				return;
			}
			
			Events.ReportEvent ("PlayerForm", "Register");  

            // The email and hashed password go into LocalPlayer before the request, and the hash
            // is what the request sends. If the server rejects them, they stay changed in memory,
            // but Save is not reached.
            LocalData.Instance.LocalPlayer.Email = Email.text;
            LocalData.Instance.LocalPlayer.Password = CyviLin.Util.MathUtil.Md5(Password.text);

            var request = new CreateUser();
            request.AddValue("NAME", LocalData.Instance.LocalPlayer.Name);

            // The response is read on the next line, so this handler waits for the reply.
            var response = request.Send(Email.text, LocalData.Instance.LocalPlayer.Password, Email.text);
				
            // Code 0 stores the new user key in both the local player and the Uplink instance,
            // then closes the form.
            if (response.code == 0)
            {
                LocalData.Instance.LocalPlayer.UserKey = response.userkey;
                Wellaren.Uplink.Uplink.Instance.UserKey = response.userkey;
                QuickNote.Instance.ShowNote("PlayerForm.RegisterSuccessful");
                CallOut ();
            }
            else
            {
                // Any other code shows the localized "Error.<code>" text and ends the handler.
                QuickNote.Instance.ShowError(LangManager.GetText("Error." + response.code));
                return;
            }
            // This point is reached only after a successful registration.
            LocalData.Instance.Save();

            // The score board moves this device's entries from the device identifier to the new
            // user key.
            ScoreBoard.Instance.ChangeUid(SystemInfo.deviceUniqueIdentifier, LocalData.Instance.LocalPlayer.UserKey);

            var write = new WriteDocStore();
            var newJObject = new Newtonsoft.Json.Linq.JObject();
            newJObject.Add("Date", System.DateTime.Now);
            newJObject.Add("Userkey", LocalData.Instance.LocalPlayer.UserKey);
            newJObject.Add("DeviceId", SystemInfo.deviceUniqueIdentifier);
            // The register record, holding the time, user key and device id, is sent without
            // waiting for a result.
            write.SendAsync(Store.register.ToString(), newJObject);
		}
		
		//-----------------------------------------------------------------------
		public void OnPasswordChange()
		{
			AudioController.Instance.PlaySound(Sound.click);

			// Both password fields must be filled before any server call is made.
			if (OldPassword.text == string.Empty || NewPassword.text == string.Empty)
			{
				QuickNote.Instance.ShowError("PlayerForm.InvalidInputPasswdChange");
				return;
			}
			
			var login = new Login ();
			// The old password is checked first by logging in with the email shown in the field. A
			// failed login stops the handler before any change.
			var loginResponse = login.Send(Email.text, MathUtil.Md5(OldPassword.text));
			if (loginResponse.code != 0)
			{
				QuickNote.Instance.ShowError("NameSelector.LoginError");
				return;
			}

			Events.ReportEvent ("PlayerForm", "Change password");   
			
			var passwordRequest = new ModifyPassword ();
			// The change request uses the email stored in LocalPlayer, together with MD5 hashes of
			// the old and new passwords.
			var response = passwordRequest.Send(LocalData.Instance.LocalPlayer.Email, MathUtil.Md5(OldPassword.text), MathUtil.Md5(NewPassword.text));
			if (response.code != 0)
			{
				string message = LangManager.GetText("Error." + response.code);
				// When no text exists for this error code, the generic unknown-error text is used.
				if (message == null)
					message = LangManager.GetText("Error.Unknown");
				
				QuickNote.Instance.ShowError(message);
			}
			else
			{
				// The local hash is replaced and saved only after the server accepts the change.
				LocalData.Instance.LocalPlayer.Password = MathUtil.Md5(NewPassword.text);
				LocalData.Instance.Save();

				QuickNote.Instance.ShowNote("PlayerForm.SuccessfulChangePass");
				CallOut ();
			}
		}

		//-----------------------------------------------------------------------
		public void OnMultiplayerEnabledClick()
		{
			AudioController.Instance.PlaySound(Sound.click);
			// The toggle's new state is copied into the mission before the score board button
			// fades in or out to match it.
			Session.Instance.ActiveMission.MultiplayerEnabled = Multiplayer.isOn;
			if(Multiplayer.isOn == true)
			{
				SceneController.Instance<HangarSceneController>().ScoreBoardButton.FadeIn();
				// Turning multiplayer on also resets the score board's checked dates.
				ScoreBoard.Instance.ResetCheckedDates ();
			}
			else
				SceneController.Instance<HangarSceneController>().ScoreBoardButton.FadeOut();
			
			// The mission is saved in both branches.
			Session.Instance.ActiveMission.Save();
		}
	}
}
