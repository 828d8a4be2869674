/*
 * Purchase dialog for a hangar unit. Show remembers the unit type and price, fills the description
 * and opens the form as modal. The buy button checks the player's stash and asks ConfirmForm,
 * whose answer reaches BuyIt. A confirmed purchase deducts the price, adds and selects the new
 * unit, saves the mission, reports an event, refreshes the carousel and closes the form.
 */
namespace Scorched.Scenes.Hangar
{
    using System;
    using Scorched.Communication;
    using Scorched.Core;
    using Scorched.UI;
    using Scorched.Units;
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using UnityEngine.UI;

    public class BuyForm : Form
    {
        public Text Description;

        private float Price;
        private Scorched.Core.Battle.UnitType Type;

        public void Show(Scorched.Core.Battle.UnitType type, string name, float price)
        {
            this.Price          = price;
            this.Type           = type;
            // The price is shown with thousand separators and no decimals, for example 12500 as
            // 12,500 in an English culture.
            this.Description.text = string.Format(LangManager.GetText("BuyForm.PurchaseText"), name, price.ToString("#,##0"));

            this.CallIn(null);

            // block RayCaster
            this.Modal = true;
        }

        public void PullDown()
        {
            // remove block
            this.Modal = false;
            this.CallOut(false);
        }

        public void OnBuyClick()
        {
            // A stash short of the price shows an error, and no confirmation is opened.
            if (Session.Instance.ActiveMission.Player.Stash < this.Price)
            {
                QuickNote.Instance.ShowError("BuyForm.NotEnoughCoins");
                return;
            }

            string message = string.Format(LangManager.GetText("BuyForm.PurchaseConfirm"), this.Price);
            var controller = SceneController.Instance<HangarSceneController>();
            controller.ConfirmForm.Show(message, LangManager.GetText("UI.ButtonYes"), LangManager.GetText("UI.ButtonNo"), this.BuyIt);
        }

        private void BuyIt(bool confirm)
        {
            if (!confirm)
            {
                // Declining leaves the form open with nothing changed.
                return;
            }

            // subtract from stash
            Session.Instance.ActiveMission.Player.Stash -= this.Price;

            // update stash on the background
            var controller = SceneController.Instance<HangarSceneController>();
            controller.Stash.text = Session.Instance.ActiveMission.Player.StashString;

            // add new unit and activate it
            Session.Instance.ActiveMission.Player.Units.Add(UnitManager.PurchaseUnit(this.Type));
            // The new unit is appended, so Count − 1 selects it.
            Session.Instance.ActiveMission.Player.UnitIndex = Session.Instance.ActiveMission.Player.Units.Count - 1;

            // persist
            Session.Instance.ActiveMission.Save();

            // report new unit
            Events.ReportEvent("Hangar", "Buy unit: " + this.Type);

            // The carousel is rebuilt after the save, so it lists the new unit.
            controller.Carousel.Init();

            this.Modal = false;
            this.Hide();
        }
    }
}
