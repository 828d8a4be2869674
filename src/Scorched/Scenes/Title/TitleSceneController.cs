/*
 * Runs the title scene. When Session.TitleAnimated is set, StartScene plays the intro chain: a
 * one-second wait, the letter animation in Title, then the subtitle grow. Otherwise it lays out
 * the title and subtitle at once. Both routes end in CheckName. CheckName calls in the name
 * selector after a short delay if no player name is stored; otherwise it fades in or simply shows
 * the start button, clearing TitleAnimated after the animated route. Update closes open forms on a
 * press outside any "Form" collider, and after OnUplinkOpened it compares the configured revision
 * with the build's once.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using Wellaren.Uplink.Message;
using Scorched.UI;
using Scorched.Audio;
using Scorched.Communication;
using Scorched.Core;
using Scorched.Core.Data;
using Scorched.Scenes.Story;
using Scorched.Util;

namespace Scorched.Scenes.Title
{
    public class TitleSceneController : SceneController
    {
        public Title Title;
        public SubTitleCtrl SubTitle;

        public NameSelector NameSelector;
        public ButtonFader StartButton;

        public VersionUpdater VersionUpdater;
        public ConfirmForm ConfirmForm;


        private bool ClickChecked = false;
        private Vector3 ClickPosition;

        /// <summary>
        /// Set by OnUplinkOpened and cleared by CheckingVersion on the next frame, so each uplink
        /// opening triggers one version comparison.
        /// </summary>
        private bool CheckVersion
        {
            get;
            set;
        } = false;

        //======================= Overriden, inherited methods ======================

        public override void InitScene()
        {
            //Nothing here yet
        }

        public override void SelfInitScene()
        {
            //Nothing here yet
        }

        public override void RefreshScene()
        {
            //Nothing here yet
        }

        public override void StartScene()
        {
            // Reset so a version check only follows a fresh OnUplinkOpened in this scene.
            CheckVersion = false;
            Events.OpenScene("Title");

            if (Session.Instance.TitleAnimated)
            {
                // The title object stays hidden through the one-second delay so no letters show
                // before the animation.
                Title.gameObject.SetActive(false);
                StartCoroutine(StartDelayedTitleAnimation());

            }
            else
            {
                // PrepareTitle(false) builds the letters already visible, skipping the animation.
                Title.PrepareTitle(false);
                SubTitle.Display();
                CheckName();
            }
        }

        private IEnumerator StartDelayedTitleAnimation()
        {
            yield return new WaitForSeconds(1f);

            StartTitleAnimation();
        }

        private void StartTitleAnimation()
        {
            Title.gameObject.SetActive(true);
            Title.StartAnimation(StartSubtitleAnimation);
        }

        private void StartSubtitleAnimation()
        {
            SubTitle.StartAnimation(CheckName);
        }

        private void CheckName()
        {
            // With no stored name, TitleAnimated is left set.
            if (LocalData.Instance.LocalPlayer.Name == null)
            {
                //If name is not yet selected, display the name selector..
                StartCoroutine(CallInNameSelector());
            }
            else if (Session.Instance.TitleAnimated == true)
            {
                CallInStartButton();
                //..but when we already know the name, call in the start button.
    			Session.Instance.TitleAnimated = false;
            }
            else
                StartButton.Display();
        }

        private IEnumerator CallInNameSelector()
        {
            yield return new WaitForSeconds(0.75f);

            // The start button stays hidden here; CallInStartButton is passed to the name
            // selector.
            NameSelector.CallIn(CallInStartButton);
        }

        private void CallInStartButton()
        {
            StartButton.FadeIn();
        }

        public void StartCareerMode()
        {
            AudioController.Instance.PlaySound(Sound.click);
            Session.Instance.ActiveMission = CareerMission.Default;
            Session.Instance.ActiveMission.StartMission();

            // The start counter is saved right after the mission starts.
            LocalData.Instance.GameStarts++;
            LocalData.Instance.Save(null, true);
        }

        /// <summary>
        /// Passed to LoadScene by OpenCredits. It sets Running directly without SetStory, so the
        /// carrier scrolls whatever labels it already holds and finds its lowest one through
        /// FindLastElement. When that scroll ends, the title scene is loaded again.
        /// </summary>
        private void SetupCredits()
        {
            StorySceneController ctrl = SceneController.Instance<StorySceneController>();

            ctrl.Carrier.Finished = () => {LoadScene(Scene.Title); };

            ctrl.Carrier.Running = true;
        }


        private void Update()
        {
            Update_Interaction();
        }

        private void Update_Interaction()
        {
            CheckClick();
            if(CheckVersion)
            {
                CheckingVersion();
            }
        }

        private void CheckClick()
        {
            if (Input.touchCount > 0 || (Input.GetMouseButton(0) && IsMouseInView()))
            {
                if (!ClickChecked)
                {
                    if(Input.touchCount > 0)
                        ClickPosition = Input.GetTouch(0).position;
                    else
                        ClickPosition = Input.mousePosition;

                    // Only while a form is open: a press that hits no collider for "Form" closes
                    // all forms. ClickChecked then ignores the rest of that press until release.
                    if (IsAnyFormActive)
                    {
                        RaycastHit2D hit = RaycastForCollider(ClickPosition, new string[] { "Form" });

                        if (!hit)
                            CloseAllForm();

                        ClickChecked = true;
                        return;
                    }
                }
            }
            else
            {
                ClickChecked = false;
            }
        }

        public void OnUplinkOpened()
        {
            CheckVersion = true;
            VersionUpdater.Init();
        }

        private void CheckingVersion()
        {
            CheckVersion = false;
            // A new-version prompt appears only when the configured App.Revision is strictly
            // greater than this build's Config.Revision.
            if (Defaults.Get<int>("App.Revision") > Config.Revision)
                ConfirmForm.Show(LangManager.GetText("Title.NewVersion"), LangManager.GetText("Hangar.MultiEnabled"), LangManager.GetText("Hangar.MultiDisabled"), UpdateCallBack);
        }

        private void UpdateCallBack(bool confirm)
        {
            // Declining does nothing; confirming opens the store address stored in Defaults.
            if (!confirm) return;
            Application.OpenURL(Defaults.Get<string>("App.GooglePlayURL"));
        }

        public void OnClickHome()
        {
            // The link buttons each open an address read from Defaults and then report an
            // analytics event.
            Application.OpenURL(Defaults.Get<string>("App.AuthorURL"));
            Events.ReportEvent("Title", "OpenAuthorUrl");
        }

        public void OnClickFacebook()
        {
            Application.OpenURL(Defaults.Get<string>("App.FacebookURL"));
            Events.ReportEvent("Title", "OpenFacebookUrl");
        }

        public void OnClickTwitter()
        {
            Application.OpenURL(Defaults.Get<string>("App.TwitterURL"));
            Events.ReportEvent("Title", "OpenTwitterUrl");
        }

        public void OpenSupportPage()
        {
            Application.OpenURL(Defaults.Get<string>("App.SupportURL"));
            Events.ReportEvent("TitleScene", "OpenSupportUrl");
        }


        public void OpenCredits()
        {
            LoadScene(Scene.Credits, SetupCredits);
        }
    }
}
