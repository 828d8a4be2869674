/*
 * Pause menu for a battle: opening it stops game time and closing it resumes. Retreat, abort and
 * restart each report an event, play a click and ask ConfirmForm. The action runs only when the
 * callback gets true. Outside the editor the admin toggle is hidden; inside it, the toggle shows
 * or hides the admin menu.
 */
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Scorched.Audio;
using Scorched.Communication;
using Scorched.Core;
using Scorched.Scenes.Battle.Admin;
using Scorched.UI;



namespace Scorched.Scenes.Battle
{
    public class AbortForm : Form
    {
        public Toggle AdminMode;
		public AdminMenu AdminMenu;
        public ConfirmForm ConfirmForm;


        new void Start()
        {
            base.Start();
            // Runs after base.Start, so this is the value left in place.
            originalPosition = UnityEngine.Vector3.zero;

            // The null check lets the form work with no toggle assigned.
            if (!UnityEngine.Application.isEditor && AdminMode != null)
                AdminMode.gameObject.SetActive(false);
        }

        public void InOut()
        {
			if (!FormIsOnScreen)
			{
				this.CallIn();
                // A timeScale of 0 freezes time-scaled updates while the menu is open, and InOut
                // sets it back to 1 before sliding out.
                UnityEngine.Time.timeScale = 0;

			}
			else
			{
                UnityEngine.Time.timeScale = 1;

                this.CallOut();
			}
        }

        public void OnRetreat()
        {
            Events.ReportEvent("BattleExit", "Retreat");
            AudioController.Instance.PlaySound(Sound.click);

            ConfirmForm.Show(
                LangManager.GetText("UI.QuestionRetreat"),
                LangManager.GetText("UI.ButtonYes"),
                LangManager.GetText("UI.ButtonNo"), Retreat
            );
        }

        private void Retreat(bool result)
        {
            if (result)
                Session.Instance.ActiveMission.Retreat();
        }

        public void OnAbortMission()
        {
            Events.ReportEvent("BattleExit", "Abort");
            AudioController.Instance.PlaySound(Sound.click);

            ConfirmForm.Show(LangManager.GetText("UI.QuestionAbort"),
                        LangManager.GetText("UI.ButtonYes"),
                        LangManager.GetText("UI.ButtonNo"), AbortMission);
        }

        private void AbortMission(bool result)
        {
            if (result)
                SceneController.Instance<BattleSceneController>().LoadScene(Scene.Title);
        }

        public void OnRestartBattle()
        {
            Events.ReportEvent("BattleExit", "Restart");
            AudioController.Instance.PlaySound(Sound.click);

            ConfirmForm.Show(
                LangManager.GetText("UI.QuestionRestart"),
                LangManager.GetText("UI.ButtonYes"),
                LangManager.GetText("UI.ButtonNo"), RestartBattle
            );
        }

        private void RestartBattle(bool result)
        {
            if (result)
            {
                // Set on the persistent Session before loading, so the reloaded battle scene can
                // read it.
                Session.Instance.Restarted = true;
                SceneController.Instance<BattleSceneController>().UnitManager.ReloadUnits();
                SceneController.Instance<BattleSceneController>().LoadScene(Scene.Battle);
            }
        }

        public void OnAdminMode()
        {
            AudioController.Instance.PlaySound(Sound.click);
            AdminMenu.gameObject.SetActive(AdminMode.isOn);
            // Changing admin mode also closes this form, which restores the time scale.
            InOut();
        }
    }
}
