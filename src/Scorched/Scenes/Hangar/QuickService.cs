/*
 * Offers the two quick-service buttons in the hangar. UpdateBay reads the active unit into the
 * shared `unit` field and shows each button only when something can be topped up: weapon ammo for
 * LoadWeapon, and armour, fuel or parachute for FullService. The action handlers use that cached
 * unit, so UpdateBay must have run before either button is pressed. Each handler buys 5% steps
 * from the player's stash, then refreshes the stash label, the feature cards and the buttons,
 * saves the mission and reports the total spent. Update fades the FullService button in while its
 * animation runs.
 */
using CyviLin.Util;
using Scorched.Audio;
using Scorched.Communication;
using Scorched.Core;
using Scorched.Core.Battle;
using Scorched.Core.Data;
using Scorched.Units;
using UnityEngine;
using UnityEngine.UI;

namespace Scorched.Scenes.Hangar
{
	public class QuickService : MonoBehaviour
	{
		//-----------------------------------------------------------------------
		#region Unity Editor

		public Button LoadWeapon;
		public Button FullService;

		#endregion
		//-----------------------------------------------------------------------
		public void SetActive(bool active)
		{
			// The component's own object and both buttons are switched together.
			gameObject.SetActive (active);
			LoadWeapon.gameObject.SetActive (active);
			FullService.gameObject.SetActive (active);
		}

		//-----------------------------------------------------------------------
		public void UpdateBay(bool smoothly = false)
		{
			// The cached unit is also what OnWeaponLoad and OnFullService fill. With no active
			// unit, the method returns and both buttons keep their current state.
			unit = Session.Instance.ActiveMission.Player.ActiveUnit;
			if (unit == null)
				return;
				
			if (unit.Armour.Percent < 100 || unit.Fuel.Percent < 100 || unit.Parachute.Percent < 100)
			{
				// The fade-in starts only when the button was hidden. A button that is already
				// visible is left alone.
				if (FullService.gameObject.activeSelf == false)
				{
					FullService.gameObject.SetActive (true);
					if (smoothly)
					{
						// The alpha rises from 0 to 149 over 0.5 seconds; Update applies it to the
						// button image.
						animService.StartAnimation (Animaton.AnimType.ConstantTime, 0, 149, 0.5f);
					}
				}
			}
			else
			{
                FullService.gameObject.SetActive (false);
			}

            // LoadWeapon is hidden first and shown again only if some weapon of nonzero grade has
            // ammo below 100%.
            LoadWeapon.gameObject.SetActive(false);

			foreach (var weapon in unit.Weapons)
			{
				// Grade 0 weapons are never counted or filled.
				if (weapon.Grade == 0)
					continue ;
				
				if (weapon.Ammo.Percent < 100)
				{
					LoadWeapon.gameObject.SetActive (true);
					break;
				}
			}
		}
			
		#region Actions
		
		//-----------------------------------------------------------------------
		public void OnWeaponLoad()
		{
			float price;
			var everythinOk = true;
			var serviceCost = 0f;
			foreach (var weapon in unit.Weapons)
			{
				if (weapon.Grade == 0)
					continue ;
				
				price = GameMechanics.GetPriceOfFilling (weapon);
				// Each pass buys 5% of the weapon's maximum ammo. For example, ammo at 88% takes
				// three passes: 93%, 98%, then 100% or more.
				while (weapon.Ammo.Percent < 100)
				{
					if (Session.Instance.ActiveMission.Player.Stash < price)
					{
						everythinOk = false;
						// This break leaves only the current weapon's loop, so later weapons still
						// get filled if the stash covers their own price.
						break;
					}
					serviceCost += price;
					Session.Instance.ActiveMission.Player.Stash -= price;
					weapon.Ammo.Value += weapon.Ammo.Maximum / 100f * 5f;
				}
			}

			// The click sound plays when everything was paid for; the clink plays when the stash
			// ran short.
			if (everythinOk)
				AudioController.Instance.PlaySound(Sound.click);
			else
				AudioController.Instance.PlaySound(Sound.clink);
			SceneController.Instance<HangarSceneController>().Stash.text = Session.Instance.ActiveMission.Player.StashString;
			SceneController.Instance<HangarSceneController>().Features.UpdateCards();

            // After the stash and amounts change, UpdateBay re-decides which buttons stay visible.
            UpdateBay();

			Session.Instance.ActiveMission.Save();

			Events.ReportEvent("Weapon load", serviceCost);
		}
			
		//-----------------------------------------------------------------------
		public void OnFullService()
		{
			var priceOfFilling = Defaults.Get<float>("Defaults.FeatureFillingPrice"); 
			var everythinOk = true;
			var serviceCost = 0f;
							
			// The fills stop at the first shortage. If armour uses up the stash, fuel and
			// parachute are not touched.
			everythinOk = UpdateAmount (priceOfFilling, unit.Armour, ref serviceCost);
			if (everythinOk)
				everythinOk = UpdateAmount (priceOfFilling, unit.Fuel, ref serviceCost);
			if (everythinOk)
				everythinOk = UpdateAmount (priceOfFilling, unit.Parachute, ref serviceCost);
		
			if (everythinOk)
				AudioController.Instance.PlaySound(Sound.click);
			else
				AudioController.Instance.PlaySound(Sound.clink);
			SceneController.Instance<HangarSceneController>().Stash.text = Session.Instance.ActiveMission.Player.StashString;
			SceneController.Instance<HangarSceneController>().Features.UpdateCards();
            UpdateBay();
			
			Session.Instance.ActiveMission.Save();

			Events.ReportEvent("Service cost", serviceCost);
		}
		
		//-----------------------------------------------------------------------
		bool UpdateAmount(float priceOfFilling, Amount amount, ref float spent)
		{
			// Each step costs priceOfFilling and adds 5% of the maximum. The method returns false
			// at the first step the stash cannot cover, and `spent` keeps everything already paid.
			while (amount.Percent < 100)
			{
				if (Session.Instance.ActiveMission.Player.Stash < priceOfFilling)	
					return false;
				
				spent += priceOfFilling;
				Session.Instance.ActiveMission.Player.Stash -= priceOfFilling;
				amount.Value += amount.Maximum / 100f * 5f;
			}
			
			return true;
		}
		
		#endregion
		
        /// <summary>
        /// This animation is started by UpdateBay and read each frame by Update.
        /// </summary>
        AnimatonInt animService = new AnimatonInt();
		UnitDef unit;

        //-----------------------------------------------------------------------
        void Update()
        {
			if (animService.IsAnimating == true)
            {
				animService.SetTransparency (FullService.image);
			}
		}
	}
}
