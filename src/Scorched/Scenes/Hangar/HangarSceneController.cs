using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Scorched.Audio;
using Scorched.Communication;
using Scorched.Core;
using Scorched.Core.Battle;
using Scorched.Core.Data;
using Scorched.Core.Player;
using Scorched.Scenes.Battle;
using Scorched.Scenes.Story;
using Scorched.UI;
using Scorched.Util;
using CyviLin.Util;
using Newtonsoft.Json.Linq;

namespace Scorched.Scenes.Hangar
{
	public class HangarSceneController : SceneController
	{
		// UI Elements
		public Text						PlayersName;							// Name and rank of players
		public Button					FightButton;							// Fight options
		public Button					MapButton;								// Map icon
		public InputField				UnitName;								// Name of unit
		public Carousel					Carousel;								// Carousel to select unit
		public Features					Features;								// Fratures carousel
		public Text						Stash;									// Players stash
		public ConfirmForm				ConfirmForm;							// Confirm form
		public ColorPickerForm			ColorPickerForm;						// Color picker
		public HelpForm					HelpForm;								// Activated GUI help form
		public BuyForm					BuyForm;								// Buy form

		public PlayerForm				PlayerForm;								// Player stat form
		public ShopForm					ShopForm;								// Shop form

		public HelpFoil					HelpFoil;								// Hangar help foil

		public QuickService				QuickService;							// Quick service

		// Score board elements
		public ScoreBoardForm			ScoreBoardForm;							// Form when toggling score board icon
		public ScoreBoardFoil			ScoreBoardFoil;							// Foil to activate score board
		public GameObject				ScoreBoardsNotification;				// A notification state of whether exists not-processed score boards
		public Text						ScoreBoardsNotificationText;			// A notification state of whether exists not-processed score boards

		public ButtonFader				ScoreBoardButton;						// Score board button to toggle score board form

		// Pan settings
		private Vector3 panPosition = Vector3.zero;									// Tracking variable to calculate pan distance
		private bool ClickChecked = false;											// Is clicking checked?
		private Vector3 ClickPosition;												// Checked position
		private Coroutine crWaitForDoubleClick = null;								// Coroutine to wait for double click
		private bool wasPanned = false;												// Is panned previously?
		// Feature pan info
		private GameObject featureCardPanObject = null;										// Pan target feature card
		private float featureCardFillingPan = 0f;											// Pan delta to fill
		private const float featureCardFillingPanDeltaTrigger = 8f;							// Trigger distance of feature card panning

		#region Initiation

		// <summary>
		// Basic initiation
		// </summary>
		public override void InitScene()
		{
		}

		// <summary>
		// Self intication
		// </summary>
		public override void SelfInitScene ()
		{
			// Always replaces the active mission with the default career mission; a mission with
			// no player name gets a starting name and rank.
			Session.Instance.ActiveMission = CareerMission.Default;
			if (Session.Instance.ActiveMission.Player.Name == null)
			{
				Session.Instance.ActiveMission.Player.Name = "Derek";
				Session.Instance.ActiveMission.Player.Rank = Rank.Private;
			}
		}

		// <summary>
		// Self refreshing
		// </summary>
		public override void RefreshScene()
		{
			Stash.text = Session.Instance.ActiveMission.Player.StashString;
		}

		// <summary>
		// Start
		// </summary>
		public override void StartScene()
		{
			Mission actMission = Session.Instance.ActiveMission;
			Events.OpenScene("Hangar");
			Events.ReportEvent("Balance", actMission.Player.Stash);

			IntroducePrefabs();

			// Multiplayer information button
			if (actMission.MultiplayerEnabled)
				ScoreBoardButton.Display();

			// Activate instructions
			HelpFoil.gameObject.SetActive(true);

			// Activate score board instructions
			this.ScoreBoardFoil.gameObject.SetActive(true);

			// check empty stash and fill up by default value
			if (actMission.Player.Units.Count == 0)
			{
				// A player with no units gets the default stash, which overwrites whatever was
				// there, and the mission is saved.
				actMission.Player.Stash = Defaults.Get<float>("Defaults.DefaultStash");
				actMission.Save();
			}

			// Show fight text
			if (NextFightAvailable)
				FightButton.gameObject.GetComponentInChildren<Text>().text = LangManager.GetText("Hangar.GoNextFight");

			PlayersName.text = (actMission.Player.Rank.GetName() + " " + actMission.Player.Name.ToUpper() + "'s");
			Stash.text = actMission.Player.StashString;

			Carousel.Init();
			// The unit carousel is nudged and released with a delay, and multiplayer is offered
			// only once the player owns a unit.
			if (actMission.Player.Units.Count != 0)
			{
				Carousel.Pull(200);
				Carousel.Release(speed: 10.0f);

				// multiplayer nagging
				StartCoroutine(MultiplayerNagging());
			}

			// process score boards
			ScoreBoard.Instance.CheckScoreBoards();

			// Ask for store rate
			if (!AskForStoreRate() && Session.Instance.ActiveMission.Player.Stash <= Defaults.Get<float>("Defaults.CheckStashLowLimit") && Rnd.Range(0f, 100f) < Defaults.Get<float>("Defaults.CheckStashChance"))
				StartCoroutine(CheckStash());
		}

		// <summary>
		// Wait for two seconds, then offer multiplayer
		// </summary>
		IEnumerator MultiplayerNagging()
		{
			yield return new WaitForSeconds(2.0f);
			if (Session.Instance.IsMultiplayerNaggingTime)
			{
				string text = LangManager.GetText("Hangar.EnableMultiPlayer");
				ConfirmForm.Show(text, LangManager.GetText("Hangar.MultiEnabled"), LangManager.GetText("Hangar.MultiDisabled"), EnableMultiplayer);
				// Resets the time scale so the confirm form does not freeze with it.
				Time.timeScale = 1;
			}
		}

		// <summary>
		// called when user comfirmed to enable multiplayer mode.
		// </summary>
		private void EnableMultiplayer(bool confirm)
		{
			if (!confirm)
				return;
			Session.Instance.ActiveMission.MultiplayerEnabled = true;
			ScoreBoardButton.FadeIn();
			// After enabling, the checked dates are reset so score boards are fetched again from
			// scratch.
			ScoreBoard.Instance.ResetCheckedDates();
			Session.Instance.ActiveMission.Save();
		}

		// <summary>
		// Update scene information
		// </summary>
		private void Update()
		{
			Update_Interaction();
		}

		// <summary>
		// Set the status of score board notification.
		// </summary>
		public void UpdateScoreBoardNotification(string text)
		{
			if (text == null || text == string.Empty)
			{
				ScoreBoardsNotification.SetActive(false);
				return;
			}
			ScoreBoardsNotification.SetActive(true);
			ScoreBoardsNotificationText.text = text;
		}
		#endregion

		#region Private Functions

		// <summary>
		// Determine next fight button is enabled?
		// </summary>
		private bool NextFightAvailable
		{
			get
			{
				Mission actMission = Session.Instance.ActiveMission;
				return actMission.ActiveLevelData.Accomplished && actMission.LevelIndex + 1 < actMission.LevelCount && actMission.LevelData[actMission.LevelIndex + 1].Available;
			}
		}

		// <summary>
		// Ask for store rate
		// </summary>
		private bool AskForStoreRate()
		{
			// No request is made when the reward is zero or the player has already rated.
			if (Defaults.Get<int>("Defaults.RatingReward") == 0 || LocalData.Get<bool>(LocalData.Keys.Rated))
				return false;

			bool isAsking = false;
			// The counter counts visits down to zero, then is reset to the nag frequency and the
			// request is shown, so with a frequency of 3 it comes every fourth visit.
			if (LocalData.Get<int>(LocalData.Keys.RateCounter) <= 0)
			{
				LocalData.Set(LocalData.Keys.RateCounter, Defaults.Get<int>("Defaults.RateNagFreq"));
				string text = LangManager.GetText("Hangar.LeaveReview");
				ConfirmForm.Show(text, LangManager.GetText("Shop.BuyGame"), LangManager.GetText("Shop.NoThanks"), LeaveReview);
				isAsking = true;
			}
			else
				LocalData.Set(LocalData.Keys.RateCounter, LocalData.Get<int>(LocalData.Keys.RateCounter) - 1);
			LocalData.Instance.Save();
			return isAsking;
		}

		// <summary>
		// Call leave review scorched market
		// </summary>
		private void LeaveReview(bool confirm)
		{
			Events.ReportEvent("LeaveReviewOnce", confirm);
			if (confirm)
				ShowReview(confirm);
			else
			{
				// A decline leads to a second offer that names the coin reward; both answers are
				// reported as events.
				string text = string.Format(LangManager.GetText("Hangar.LeaveReviewForReward"), Defaults.Get<int>("Defaults.RatingReward"));
				ConfirmForm.Show(text, LangManager.GetText("Shop.BuyGame"), LangManager.GetText("Shop.NoThanks"), ShowReview);
			}
		}

		// <summary>
		// Close market, show google play
		// </summary>
		private void ShowReview(bool confirm)
		{
			Events.ReportEvent("LeaveReviewTwice", confirm);
			if (!confirm)
				return;
			AudioController.Instance.PlaySound(Sound.coin_added);
			// The reward is given and Rated is stored before the store page opens, so it is paid
			// once whether or not a review is left.
			Session.Instance.ActiveMission.Player.Stash += Defaults.Get<int>("Defaults.RatingReward");
			Session.Instance.ActiveMission.Save();
			LocalData.Set(LocalData.Keys.Rated, true);
			LocalData.Instance.Save();
			Application.OpenURL(Defaults.Get<string>("App.GooglePlayURL"));
		}

		// <summary>
		// Check stash is empty.
		// </summary>
		IEnumerator CheckStash()
		{
			yield return new WaitForSeconds(1.5f);
			QuickNote.Instance.ShowNote("Hangar.CheckStashQuestion");
			ShopForm.ShowCoinShop();
		}

		// <summary>
		// Instroduce prefabs
		// </summary>
		private void IntroducePrefabs()
		{
			ObjectPool.Instance.Introduce("Prefabs/Hangar/FeatureCard", 0);
			ObjectPool.Instance.Introduce("Prefabs/Hangar/CarouselCard", 0);
			ObjectPool.Instance.Introduce("Prefabs/Hangar/RankPanel", 0);
		}

        #endregion

        #region Controls

        // <summary>
        // Update Scene's interaction.
        // Pan action.
        // Touch action.
        // </summary>
        private void Update_Interaction()
		{
			// Clicks are checked only in frames without panning; the first still frame after a pan
			// releases the unit carousel so it can settle.
			if (CheckPan())
				wasPanned = true;
			else
			{
				if (wasPanned)
				{
					wasPanned = false;
					Carousel.Release();
				}
				CheckClick();
			}
		}

		// <summary>
		// Check click action for unit selection
		// </summary>
		private void CheckClick()
		{
			// A click is handled once per press: ClickChecked blocks further frames until touch
			// and mouse are both released.
			if (Input.touchCount > 0 || Input.GetMouseButton(0) && IsMouseInView())
			{
				if (ClickChecked == true)
					return;
				if (Input.touchCount > 0)
					ClickPosition = new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y, 0);
				else
					ClickPosition = Input.mousePosition;

				// While a form is open, a press outside any form closes the forms and is used up;
				// it also resets the pan start so no jump follows.
				if (IsAnyFormActive)
				{
					// Just check form is not clicked
					RaycastHit2D hit = RaycastForCollider(ClickPosition, "Form");
					if (!hit)
						CloseAllForm();
					ClickChecked = true;
					panPosition = Vector3.zero;
					return;
				}

				RaycastHit2D unitHit = RaycastForCollider(ClickPosition, "Unit");
				if (unitHit)
				{
					// Double click button for color picker
					if (crWaitForDoubleClick != null)
						OnDoubleClick();
					crWaitForDoubleClick = StartCoroutine(WaitForDoubleClick());

					ClickChecked = true;
					return;
				}

				ClickChecked = true;
			}
			else
				ClickChecked = false;
		}

		// <summary>
		// Wait for when click is second time
		// </summary>
		IEnumerator WaitForDoubleClick()
		{
			yield return new WaitForSeconds(Config.DoubleClickGap);
			crWaitForDoubleClick = null;
		}

		// <summary>
		// Double Click action
		// </summary>
		void OnDoubleClick()
		{
			ColorPickerForm.Show(OnSelectUnitColor, OnEndSelectUnitColor);
			crWaitForDoubleClick = null;
		}

		// <summary>
		// Check pan action
		// </summary>
		// <returns><c>true</c> if pan action alived.</returns>
		private bool CheckPan()
		{
			bool isKeyAction = false;
			Vector2 panPoints = Vector2.zero;
			Vector3 pointerPosition = default(Vector3);
			if (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Moved)
			{
				Vector3 touchPosition = new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y, 0);
				pointerPosition = touchPosition;
				// Zero marks the start of a drag, so the first moved frame only records the
				// position and gives no delta.
				if (panPosition == Vector3.zero)
					panPosition = touchPosition;
				else
				{
					Vector3 panDistance = Camera.main.ScreenToWorldPoint(touchPosition) - Camera.main.ScreenToWorldPoint(panPosition);
					panPoints.x = panDistance.x;
					panPoints.y = panDistance.y;
					panPosition = touchPosition;
				}
			}
			else if (Input.GetMouseButton(0) && IsMouseInView())
			{
				Vector3 press = Input.mousePosition;
				pointerPosition = press;
				if (panPosition == Vector3.zero)
					panPosition = press;
				else
				{
					Vector3 panDistance = Camera.main.ScreenToWorldPoint(press) - Camera.main.ScreenToWorldPoint(panPosition);
					panPoints.x = panDistance.x;
					panPoints.y = panDistance.y;
					panPosition = press;
				}
			}
			else
			{
				// With no touch or mouse drag the keyboard axes pan: a quarter-strength shift pan
				// moves the unit carousel and an unshifted pan moves the features carousel.
				isKeyAction = true;
				panPosition = Vector3.zero;
				// Key panning scales with zoom: orthographicSize 5 and a full axis give 1 world
				// unit per frame.
				panPoints.x = Input.GetAxis("Horizontal") * Camera.main.orthographicSize / 5f;
				panPoints.y = Input.GetAxis("Vertical") * Camera.main.orthographicSize / 5f;
			}

			if (panPoints.y == 0 && panPoints.x == 0)
				return false;

			if (isKeyAction)
			{
				if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
					UnitCarouselPan(panPoints.x / 5);
				else
					Features.PanCarousel(panPoints.x);
			}

			// Pointer pans are routed by what lies under the pointer, so a drag can move the unit
			// carousel, a card's filling and the features carousel together.
			if (pointerPosition != default(Vector3))
			{
				RaycastHit2D unitHit = RaycastForCollider(pointerPosition, "Unit");
				if (unitHit && panPoints.x != 0)
					UnitCarouselPan(panPoints.x / 1);
				
				RaycastHit2D fillingHit = RaycastForCollider(pointerPosition, "Filling");
				if (fillingHit)
					FeatureCardFillingPan(panPoints.x, fillingHit);

				RaycastHit2D featureCardHit = RaycastForCollider(pointerPosition, "FeatureCard");
				if (featureCardHit)
					Features.PanCarousel(panPoints.x);
			}

			return true;
		}

		// <summary>
		// Pan unit carousel
		// </summary>
		private void UnitCarouselPan(float delta)
		{
			Carousel.Pull(delta);
		}

		// <summary>
		// Pan feature card filling
		// </summary>
		private void FeatureCardFillingPan(float delta, RaycastHit2D hit)
		{
			// A new filling target only starts a fresh total; the delta is counted from the next
			// frame.
			if (featureCardPanObject == null || featureCardPanObject != hit.collider.gameObject)
			{
				featureCardFillingPan = delta;
				featureCardPanObject = hit.collider.gameObject;
				return;
			}

			featureCardFillingPan += delta;
			// OnPanFilling fires each time the summed rightward drag passes 8 units, and the total
			// restarts at zero; a leftward drag lowers it and never fires.
			if (featureCardFillingPan > featureCardFillingPanDeltaTrigger)
			{
				featureCardFillingPan = 0f;
				featureCardPanObject.GetComponentInParent<FeatureCard>().OnPanFilling();
			}
		}
		#endregion

		#region GUI functions

		// <summary>
		// On press enter or tab, edit unit name (GUI Event Trigger)
		// </summary>
		public void OnEndEditUnitName()
		{
			// Name length check
			if (UnitName.text.Length > Defaults.Get<int>("Defaults.NameMaxLength"))
			{
				QuickNote.Instance.ShowError("Title.NameTooLong");
				return;
			}
			// Rude word check
			if (SwearChecker.Instance.IsRude(UnitName.text))
			{
				QuickNote.Instance.ShowError("Hangar.SwearName");
				UnitName.text = Session.Instance.ActiveMission.Player.ActiveUnit.Name;
				return;
			}
			Session.Instance.ActiveMission.Player.ActiveUnit.Name = UnitName.text;
			Session.Instance.ActiveMission.Save();
			Events.ReportEvent("Hangar", "Modify unit name");
		}

		// <summary>
		// Continous preview color selection
		// </summary>
		public void OnSelectUnitColor(Color color)
		{
			// Only previews the colour; nothing is saved until the picker ends.
			Carousel.SetActiveUnitColor(color);
		}

		// <summary>
		// Save color change
		// </summary>
		public void OnEndSelectUnitColor(Color color)
		{
			Carousel.SetActiveUnitColor(color);
			Session.Instance.ActiveMission.Player.ActiveUnit.Color = color;
			Session.Instance.ActiveMission.Save();
		}

		// <summary>
		// Show map
		// </summary>
		public void OnShowMap()
		{
			AudioController.Instance.PlaySound(Sound.click);
			SceneController.Base.LoadScene(Scene.Map);
		}

		// <summary>
		// Show combat field
		// </summary>
		public void OnGoFight()
		{
			// Fight moves to the next level only when it is unlocked, otherwise the current level
			// is replayed.
			if (NextFightAvailable)
			{
				Session.Instance.ActiveMission.LevelIndex++;
				Session.Instance.MapTankStatus = Session.MapTankMove.FORWARD;
			}
			AudioController.Instance.PlaySound(Sound.click);
			SceneController.Base.LoadScene(Scene.Battle);
		}

		// <summary>
		// Show player stat
		// </summary>
		public void OnPlayerStat()
		{
			AudioController.Instance.PlaySound(Sound.click);
			PlayerForm.Show();
		}

		// <summary>
		// Show stash shop
		// </summary>
		public void OnStash()
		{
			AudioController.Instance.PlaySound(Sound.click);
			ShopForm.ShowCoinShop();
		}

		// <summary>
		// Load ScoreBoard scene
		// </summary>
		public void OnScoreBoard()
		{
			AudioController.Instance.PlaySound(Sound.click);
			// With a prize waiting the score board form opens, otherwise the foil explaining score
			// boards is shown.
			if (ScoreBoard.Instance.Prize > 0f)
				this.ScoreBoardForm.CallIn();
			else
				this.ScoreBoardFoil.Show();
		}
		#endregion
	}
}
