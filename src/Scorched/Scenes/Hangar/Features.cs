using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Scorched.Audio;
using Scorched.Core;
using Scorched.Core.Battle;
using Scorched.Core.Data;
using Scorched.Scenes.Hangar.UnitCards;
using Scorched.Scenes.Battle;
using CyviLin.Util;

namespace Scorched.Scenes.Hangar
{
	public class Features : MonoBehaviour
	{
		public Sprite EngineSprite;															// Engine image
		public Sprite ArmourSprite;															// Armour Image
		public Sprite StrengthSprite;														// Strength image
		public Sprite FuelSprite;															// Fuel image
		public Sprite ParachuteSprite;														// Parachute image

		private List<FeatureCard> cards; 													// Cards in the carousel
		private float leftLimiter = 0f, rightLimiter = 0f;                                  // Pan limiters

		private bool cardsClosing = false;													// Is carousel under closing?
		#region Properties

		public UnitDef activeUnit { get; set; }												// Active unit by this carousel

		#endregion

		#region Public Functions

		// <summary>
		// Initialize feature cards
		// </summary>
		public void Init()
		{
			// Skips the rebuild only when cards already exist for the unit the player currently
			// has active; a first call or a unit change falls through.
			if (cards != null && Session.Instance.ActiveMission.Player.ActiveUnit == this.activeUnit)
				return;
			this.activeUnit = Session.Instance.ActiveMission.Player.ActiveUnit;
			UpdateCards();
		}

		// <summary>
		// Add/update cards
		// </summary>
		public void UpdateCards()
		{
			// Existing cards are closed first and the new set opens only after the closing
			// animation, so the two sets never share the carousel.
			if (cards != null)
				CloseExistingCards(true);
			else
				OpenNewCards();
		}

		// <summary>
		// Close existing cards
		// </summary>
		public void CloseExistingCards(bool openNew = false)
		{
			// A second call during the closing delay is ignored, so the cards are recycled only
			// once and openNew from the later call is dropped.
			if (cardsClosing || cards == null)
				return;
			AudioController.Instance.PlaySound(Sound.form_close);
			cardsClosing = true;
			for (int iCard = 0; iCard < cards.Count; iCard++)
				cards[iCard].CloseCard();
			StartCoroutine(WaitForCardClosing(openNew));
		}

		// <summary>
		// Waiting for animation
		// </summary>
		IEnumerator WaitForCardClosing(bool openNew)
		{
			// Matches the card closing animation; the cards stay in the list until it has played,
			// then go back to the pool.
			yield return new WaitForSeconds(0.3f);
			for (int iCard = 0; iCard < cards.Count; iCard++)
				ObjectPool.Instance.Recycle(cards[iCard].gameObject);
			// Cleared before reopening so OpenNewCards starts an empty list and the next
			// UpdateCards sees no cards.
			cards = null;
			cardsClosing = false;
			if (openNew)
				OpenNewCards();
		}

		// <summary>
		// Open new cards
		// </summary>
		private void OpenNewCards()
		{
			AudioController.Instance.PlaySound(Sound.form_open);
			cards = new List<FeatureCard>();
			AddUnitCards();
			AddWeaponCards();
			BuildCarousel();

			// The help foil is shown once: the flag is cleared and saved before the delayed
			// display starts.
			if (LocalData.Instance.HangarHelpFoilNeeded)
			{
				LocalData.Instance.HangarHelpFoilNeeded = false;
				LocalData.Instance.Save();
				StartCoroutine(DisplayHelpFoil());
			}
		}

		#endregion

		#region Private Functions

		// <summary>
		// Display hangar help foil
		// </summary>
		IEnumerator DisplayHelpFoil()
		{
			yield return new WaitForSeconds(.5f);
			SceneController.Instance<HangarSceneController>().HelpFoil.Display(null);
		}

		// <summary>
		// Add unit cards (parachute, strength ... )
		// </summary>
		private void AddUnitCards()
		{
			// Cannon units get no engine or fuel cards, so their carousel is two cards shorter.
			if (activeUnit.Type != UnitType.Cannon)
				CreateUnitCard(new EngineCard(activeUnit, EngineSprite));
			CreateUnitCard(new StrengthCard(activeUnit, StrengthSprite));
			CreateUnitCard(new ArmourCard(activeUnit, ArmourSprite));
			if (activeUnit.Type != UnitType.Cannon)
				CreateUnitCard(new FuelCard(activeUnit, FuelSprite));
			CreateUnitCard(new ParachuteCard(activeUnit, ParachuteSprite));
		}

		// <summary>
		// Create unit card
		// </summary>
		/// <param name="ucard">Unit card</param>
		private void CreateUnitCard(UnitCard ucard)
		{
			FeatureCard card = SpawnCard();
			card.SetCard(ucard);
		}

		// <summary>
		// Create cards for unit weapons or mines
		// </summary>
		private void AddWeaponCards()
		{
			// One card per weapon after the unit cards, in the order the unit's list holds them.
			for (int iWeapon = 0; iWeapon < activeUnit.Weapons.Count; iWeapon++)
			{
				// Create weapon card
				FeatureCard card = SpawnCard();
				card.SetCard(activeUnit.Weapons[iWeapon]);
			}
		}

		// <summary>
		// Spawn a new card
		// </summary>
		private FeatureCard SpawnCard()
		{
			// Pooled cards keep the scale from their last use, so it is reset to one each time.
			FeatureCard featureCard = ObjectPool.Instance.Spawn<FeatureCard>("FeatureCard", transform);
			featureCard.transform.localScale = new Vector3(1f, 1f, 1f);
			cards.Add(featureCard);
			return featureCard;
		}

		// <summary>
		// Initialize carousel by condition
		// </summary>
		private void BuildCarousel()
		{
			// Distribute cards
			float cardWidth = ((RectTransform)cards[0].transform).rect.width;
			// Cards are laid out centred on the parent; for 5 cards 200 wide the first sits at -2
			// * 220 = -440 and the last at 440.
			float cardSpace = 20f;
			float itemLeft = -((cards.Count - 1) * (cardWidth + cardSpace)) / 2;
			for (int iItem = 0; iItem < cards.Count; iItem++)
			{
				cards[iItem].transform.localPosition = new Vector3(itemLeft, 0, 0);
				itemLeft += cardWidth + cardSpace;
			}

			// Set limiters
			float cameraWidth = Camera.main.orthographicSize * 2 * Camera.main.aspect;
			// When all cards fit on screen the carousel is centred again, both limiters are zero
			// and PanCarousel does nothing.
			if (cameraWidth > cards.Count * (cardWidth + cardSpace))
			{
				leftLimiter = rightLimiter = 0;
				transform.localPosition = new Vector3(0, transform.localPosition.y, transform.localPosition.z);
				return;
			}
			// The limiters keep the carousel's panned x between the edge positions that bring the
			// first or last card fully to a screen edge.
			leftLimiter = cards[0].transform.localPosition.x - cardWidth / 2 + cameraWidth / 2;
			rightLimiter = cards[cards.Count - 1].transform.localPosition.x + cardWidth / 2 - cameraWidth / 2;
			// A position panned on an earlier, longer row is brought within the new limiters.
			PanCarousel(0);
		}

		// <summary>
		// Pan event from pan mouse or key
		// </summary>
		public void PanCarousel(float delta)
		{
			// Equal limiters mean the cards fit, so the carousel is not moved.
			if (Mathf.Approximately(leftLimiter, rightLimiter))
				return;
			Vector3 position = transform.localPosition;
			position.x += delta;
			if (position.x < leftLimiter)
				position.x = leftLimiter;
			else if (position.x > rightLimiter)
				position.x = rightLimiter;
			transform.localPosition = position;
		}
    #endregion
    }
}
