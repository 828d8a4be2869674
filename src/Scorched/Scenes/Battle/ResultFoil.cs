/*
 * Runs the end-of-battle result screen. Init stores the result and booty and picks which exit
 * buttons to show. StartVictorySequence or StartDefeatSequence then fades the foil in and chains
 * callbacks through the title, the star panel and a per-item earning animation. That animation
 * adds each booty item to the stash and XP counters, then slides the score board in. The animation
 * objects only compute values, and Update copies them onto transforms and anchors each frame. Exit
 * buttons restore Time.timeScale, fade the end sound and load the next scene, going through the ad
 * scene when ads are due.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using CyviLin.Util;
using Scorched.Core;
using Scorched.Core.Evaluate;
using LangManager = Scorched.Core.LangManager;

namespace Scorched.Scenes.Battle
{
    public class ResultFoil : MonoBehaviour
    {
        #region Public members

        public GameObject ScoreBoardPanel;
        public ScoreBoardView ScoreBoardView;
        /// <summary>
        /// Final value of the anchor component shared by both panels. The push animation runs it
        /// from 0 to this value over 0.5 s.
        /// </summary>
        public float ScoreBoardPanelWidth = 0.25f;
        public GameObject EarningPanel;

        public Text EarnLabel;
        /// <summary>
        /// Copy of the earning label that is scaled up and faded as a burst while EarnLabel stays
        /// in place.
        /// </summary>
        public Text EarnLabelBlast;
        public Text EarnValue;
        /// <summary>
        /// Second copy of the earned value. During the fly-out it travels to XPValue while
        /// EarnValue travels to StashValue.
        /// </summary>
        public Text EarnValueShadow;
        public Text StashValue;
        public Text XPValue;
        public ResultStarPanel ResultStarPanel;

        public GameObject CoinPanel;

        public TextTitle Title;

        public Text CarryOn;
        public GameObject NormalButtons;
        public GameObject AdButtons;
        public Transform WithAdButton;

        #endregion

        #region Private & protected members

        /// <summary>
        /// Passed in every SetAnchor slot except the one being changed, so each panel has only a
        /// single anchor component driven here.
        /// </summary>
        private const float KeepAnchor = TransformUtil.NC;

        private EndBattleFoil Foil;
        private Audio.SoundHandle endSound;
        /// <summary>
        /// Index of the next booty item to animate. ResetResultPanel sets it back to 0, and
        /// StartEarningAnimation advances it once per item.
        /// </summary>
        private int bootyIndex;
        private Core.Player.Booty.Item activeItem;
        /// <summary>
        /// Resting local position of EarnValue, read at each reset. The flying value starts from it
        /// and is sent back to it after every item.
        /// </summary>
        private Vector3 earnValuePosition;

        /// <summary>
        /// These objects only produce values. Update_Victory writes them to transforms, and the
        /// ones bound to animValueAdd advance together with it.
        /// </summary>
        private AnimatonVector3 animValueAdd = new AnimatonVector3();
        private AnimatonVector3 animValueAddXp = new AnimatonVector3();
        private AnimatonVector3 animValueAddScale = new AnimatonVector3();
        private AnimatonFloat animScoreBoardPanelPush = new AnimatonFloat();
        private AnimatonVector3 animLabelBlast = new AnimatonVector3();
        private AnimatonInt animLabelBlastShade = new AnimatonInt();
        #endregion

        #region Private & protected functions

        /// <summary>
        /// Set by the first sequence run. Later calls to either sequence show DisplayStaticResult
        /// instead of replaying the animations.
        /// </summary>
        public bool ResultPlayed { get; set; }
        private Result Result { get; set; }
        private Core.Player.Booty Booty { get; set; }
        /// <summary>
        /// Decided once in Init. Every exit handler except the explicit ad and no-ad buttons checks
        /// it to choose between a direct load and a detour through the Ads scene.
        /// </summary>
        private bool AdIsComing { get; set; }

        /// <summary>
        /// Collapses the score board to 0, hides its rank panel and deactivates the object until a
        /// sequence method turns it back on.
        /// </summary>
        private void Start()
        {
            this.Foil = GetComponentInParent<EndBattleFoil>();
            this.ResultPlayed = false;
            this.ScoreBoardPanel.SetAnchor(KeepAnchor, KeepAnchor, 0f, KeepAnchor);
            this.EarningPanel.SetAnchor(0f, KeepAnchor, KeepAnchor, KeepAnchor);
            this.ScoreBoardView.RankPanel.Hide();
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Must run before either sequence, because ResetResultPanel and the earning chain read
        /// Booty. Ads are due only for a success, a player rank of at least Defaults.AdRank, a
        /// session in ad time and an uplink status of Opened.
        /// </summary>
        public void Init(Result result, Core.Player.Booty booty)
        {
            Result = result;
            Booty = booty;
            AdIsComing = Result == Result.Success
                         && Session.Instance.ActiveMission.Player.Rank >= Core.Data.Defaults.Get<Core.Player.Rank>("Defaults.AdRank")
                         && Session.Instance.IsAdTime
                         && Wellaren.Uplink.Uplink.Instance.Status == Wellaren.Uplink.Status.Opened;
            // NextLevelAvailable reads the Result assigned just above, so this label must be set
            // after it.
            CarryOn.text = LangManager.GetText(NextLevelAvailable ? "Result.ButtonCarryOn" : "Result.ButtonReEngage");
            // Ad buttons replace the normal ones only when ads are due and IsAdButtonTime holds.
            // Inside this branch AdIsComing is true, so the normal set is hidden and the ad set is
            // shown.
            if (AdIsComing && Session.Instance.IsAdButtonTime)
            {
                NormalButtons.SetActive(!AdIsComing);
                AdButtons.SetActive(AdIsComing);
            }
            else
            {
                NormalButtons.SetActive(true);
                AdButtons.SetActive(false);
            }
            // Places WithAdButton first or last among its siblings at random.
            if (Rnd.Bool())
                WithAdButton.SetAsFirstSibling();
            else
                WithAdButton.SetAsLastSibling();
        }

        private void Update()
        {
            Update_Victory();
        }

        /// <summary>
        /// True only for a success on an accomplished level whose next index exists and is flagged
        /// Available. For example, with LevelIndex 4 and LevelCount 5 the check 5 &lt; 5 fails, so
        /// the button reads ReEngage.
        /// </summary>
        private bool NextLevelAvailable
        {
            get
            {
                Mission mission = Session.Instance.ActiveMission;
                return Result == Result.Success
                       && mission.ActiveLevelData.Accomplished
                       && mission.LevelIndex + 1 < mission.LevelCount
                       && mission.LevelData[mission.LevelIndex + 1].Available;
            }
        }

        /// <summary>
        /// Click sound, exit event and end-sound fade, then timeScale goes back to 1 so the next
        /// scene does not inherit the battle's time scale. OnCarryOnClick and OnReplayClick repeat
        /// this pattern.
        /// </summary>
        public void OnHangarClick()
        {
            Audio.AudioController.Instance.PlaySound(Audio.Sound.click, 0f);
            Communication.Events.ReportEvent("BattleExit", "Hangar");
            if (endSound.Player != null)
                endSound.Player.FadeOut(3f);

            Time.timeScale = 1f;
            if (AdIsComing)
            {
                // The Ads scene is loaded first. The load callback then tells its controller which
                // scene to continue to afterwards.
                SceneController.Base.LoadScene(Scene.Ads, () =>
                {
                    SceneController.Instance<Ads.AdsSceneController>().SetUpScene(true, Scene.Hangar);
                });
            }
            else
            {
                SceneController.Base.LoadScene(Scene.Hangar);
            }
        }

        public void OnCarryOnClick()
        {
            Audio.AudioController.Instance.PlaySound(Audio.Sound.click, 0f);
            Communication.Events.ReportEvent("BattleExit", "CarryOn");
            if (endSound.Player != null)
                endSound.Player.FadeOut(3f);

            Time.timeScale = 1f;
            // Checked before the index is incremented, so the reloaded battle scene picks up the
            // next level. Otherwise the same level is played again.
            if (NextLevelAvailable)
            {
                Session.Instance.ActiveMission.LevelIndex++;
                Session.Instance.MapTankStatus = Session.MapTankMove.FORWARD;
            }
            if (AdIsComing)
            {
                SceneController.Base.LoadScene(Scene.Ads, () =>
                {
                    SceneController.Instance<Ads.AdsSceneController>().SetUpScene(true, Scene.Battle);
                });
            }
            else
            {
                SceneController.Base.LoadScene(Scene.Battle);
            }
        }

        public void OnReplayClick()
        {
            Audio.AudioController.Instance.PlaySound(Audio.Sound.click, 0f);
            Communication.Events.ReportEvent("BattleExit", "Replay");
            if (endSound.Player != null)
                endSound.Player.FadeOut(3f);

            Time.timeScale = 1f;
            if (AdIsComing)
            {
                SceneController.Base.LoadScene(Scene.Ads, () =>
                {
                    SceneController.Instance<Ads.AdsSceneController>().SetUpScene(true, Scene.Battle);
                });
            }
            else
            {
                SceneController.Base.LoadScene(Scene.Battle);
            }
        }

        /// <summary>
        /// Always goes through the Ads scene to the Hangar, whatever AdIsComing says.
        /// purchaseRejected only changes the reported event text and is passed by
        /// CheckGamePurchase.
        /// </summary>
        public void OnWithAdsClick(bool purchaseRejected = false)
        {
            Audio.AudioController.Instance.PlaySound(Audio.Sound.click, 0f);
            if (purchaseRejected)
                Communication.Events.ReportEvent("BattleExit", "WithAds (purchase rejected)");
            else
                Communication.Events.ReportEvent("BattleExit", "WithAds");
            if (endSound.Player != null)
                endSound.Player.FadeOut(3f);

            Time.timeScale = 1f;
            SceneController.Base.LoadScene(Scene.Ads, () =>
            {
                SceneController.Instance<Ads.AdsSceneController>().SetUpScene(true, Scene.Hangar);
            });
        }

        public void OnWithoutAdsClick()
        {
            Audio.AudioController.Instance.PlaySound(Audio.Sound.click, 0f);
            Communication.Events.ReportEvent("BattleExit", "WithoutAds");
            if (endSound.Player != null)
                endSound.Player.FadeOut(3f);
            Time.timeScale = 1f;
            // Navigation is deferred: the shop gets CheckGamePurchase as its callback instead of
            // loading a scene here.
            SceneController.Instance<BattleSceneController>().ShopForm.ShowGameShop(CheckGamePurchase);
        }

        /// <summary>
        /// After the shop, a purchased game goes straight to the Hangar with no ads. Otherwise it
        /// falls back to the ad path and reports the rejection.
        /// </summary>
        private void CheckGamePurchase()
        {
            if (Core.Data.LocalData.Instance.GamePurchased)
                SceneController.Base.LoadScene(Scene.Hangar);
            else
               OnWithAdsClick(true);
        }

        /// <summary>
        /// The link buttons open a URL read from Defaults and report it. The result screen and
        /// scene stay as they are.
        /// </summary>
        public void OnClickHome()
        {
            Application.OpenURL(Core.Data.Defaults.Get<string>("App.AuthorURL"));
            Communication.Events.ReportEvent("BattleExit", "OpenAuthorUrl");

        }

        public void OnClickFacebook()
        {
            Application.OpenURL(Core.Data.Defaults.Get<string>("App.FacebookURL"));
            Communication.Events.ReportEvent("BattleExit", "OpenFacebookUrl");
        }

        public void OnClickTwitter()
        {
            Application.OpenURL(Core.Data.Defaults.Get<string>("App.TwitterURL"));
            Communication.Events.ReportEvent("BattleExit", "OpenTwitterUrl");
        }

        /// <summary>
        /// A defeat has no title or star animation: the foil fade-in leads straight into the
        /// earning chain. The end sound plays at half its volume.
        /// </summary>
        public void StartDefeatSequence()
        {
            gameObject.SetActive(true);
            UI.QuickNote.Instance.Hide(false);
            ResetResultPanel();
            if (this.ResultPlayed)
                DisplayStaticResult();
            else
            {
                this.ResultPlayed = true;
                endSound = Audio.AudioController.Instance.PlaySound(Audio.Sound.ilsilenzio );
                endSound.Player.Volume *= 0.5f;
                this.Title.SetText(LangManager.GetText("Result.TitleDefeat"));
                this.Foil.FadeIn(StartEarningAnimation);
            }
        }

        /// <summary>
        /// The title stays inactive until the foil has faded in. The chain then runs
        /// StartVictoryTitleAnimation, StartStarSequence, WaitForStars and StartEarningAnimation.
        /// </summary>
        public void StartVictorySequence()
        {
            gameObject.SetActive(true);
            UI.QuickNote.Instance.Hide( false);
            ResetResultPanel();
            if (this.ResultPlayed)
                DisplayStaticResult();
            else
            {
                ResultPlayed = true;
                endSound = Audio.AudioController.Instance.PlaySound(Audio.Sound.fanfare);
                endSound.Player.Volume *= 0.5f;
                this.Title.SetText(LangManager.GetText("Result.TitleVictory"));
                Title.gameObject.SetActive(false);
                this.Foil.FadeIn(StartVictoryTitleAnimation);
            }
        }

        /// <summary>
        /// Clears the earning texts before a run. XP restarts at "0" and is counted up, and the
        /// stash shows Booty.Stash before any of this run's additions.
        /// </summary>
        private void ResetResultPanel()
        {
            this.animValueAdd.StopAnimation();
            this.animValueAddXp.StopAnimation();
            this.animValueAddScale.StopAnimation();
            this.animLabelBlast.StopAnimation();

            this.bootyIndex = 0;
            this.EarnLabel.text = string.Empty;
            this.EarnLabelBlast.text = string.Empty;
            this.EarnLabelBlast.gameObject.SetActive(false);
            this.EarnValue.text = string.Empty;
            this.EarnValueShadow.text = string.Empty;
            this.StashValue.text = this.FormatStash();
            this.XPValue.text = "0";
            this.earnValuePosition = this.EarnValue.transform.localPosition;
        }

        private void StartVictoryTitleAnimation()
        {
            CoinPanel.SetActive(false);
            this.ResultStarPanel.gameObject.SetActive(false);
            Title.Hide();
            this.Title.gameObject.SetActive(true);
            this.Title.FadeIn(1f, StartStarSequence);

        }

        /// <summary>
        /// The star count comes from the current challenge. When the stars finish, a coroutine
        /// takes over so it can wait in real time.
        /// </summary>
        private void StartStarSequence()
        {
            this.ResultStarPanel.gameObject.SetActive(true);
            this.ResultStarPanel.StartShootingAnim(
                Objective.Instance.Challenge.GetStarCount(),
                () => StartCoroutine(WaitForStars()));
        }

        /// <summary>
        /// Waits one second of unscaled time, so the pause still ends when Time.timeScale is 0. It
        /// then shrinks the star panel and, once that finishes, shows the coin panel and begins
        /// earning.
        /// </summary>
        private IEnumerator WaitForStars()
        {
            yield return new WaitForSecondsRealtime(1.0f);
            this.ResultStarPanel.StartMovingAnim(() =>
            {
                this.CoinPanel.SetActive(true);
                this.StartEarningAnimation();
            }
            );
        }

        /// <summary>
        /// Re-entered once per booty item through EndEarnedValueAddAnimation. With three items it
        /// runs four times, and the fourth call builds the score board.
        /// </summary>
        private void StartEarningAnimation()
        {
            if (bootyIndex < Booty.Count)
            {
                this.activeItem = this.Booty.ItemAt(this.bootyIndex++);
                this.EarnLabel.text = this.activeItem.Label;
                this.EarnLabelBlast.text = this.activeItem.Label;
                this.EarnLabelBlast.gameObject.SetActive(true);
                // The shade is bound to the blast, so the label's alpha goes from 50 to 0 while
                // its scale grows from 1 to 10 over one second.
                this.animLabelBlastShade.BindAnimation(animLabelBlast, 50, 0);
                this.animLabelBlast.StartAnimation(Animaton.AnimType.ConstantTime, new Vector3(1f, 1f, 1f),  new Vector3(10f, 10f, 1f), 1f,
                    () =>
                    {
                        this.EarnLabelBlast.gameObject.SetActive(false);
                        StartCoroutine(WriteEarnedValue());
                    });
                Audio.AudioController.Instance.PlaySound(Audio.Sound.firework, 0.25f);
            }
            else
            {
                // The score board is pushed in only if it reports Ready after Init. Otherwise the
                // panels keep the layout Start gave them.
                ScoreBoardView.Init();
                if (ScoreBoardView.Ready)
                {
                    ScoreBoardView.WriteContent();
                    animScoreBoardPanelPush.StartAnimation(Animaton.AnimType.ConstantTime, 0, ScoreBoardPanelWidth, 0.5f,
                        ScoreBoardView.RankPanel.FadeIn);
                }
            }
        }

        /// <summary>
        /// Reveals the digits from right to left every 0.025 s of scaled time, with a coin sound
        /// for each. For 250 it shows "0", then "50", then "250".
        /// </summary>
        private IEnumerator WriteEarnedValue()
        {
            string value = this.activeItem.Value.ToString();
            for (int i = 0; i < value.Length; i++)
            {
                yield return new WaitForSeconds( 0.025f);
                this.EarnValue.text = value.Substring(value.Length - i - 1);
                Audio.AudioController.Instance.PlaySound(Audio.Sound.coin_counted);
            }
            StartCoroutine(this.StartEarnedValueAddAnimation());
        }

        /// <summary>
        /// After a 0.1 s pause the shadow copies the value. Both fly for 0.5 s while the bound
        /// scale shrinks from 2 to 1, and completion calls EndEarnedValueAddAnimation.
        /// </summary>
        private IEnumerator StartEarnedValueAddAnimation()
        {
            yield return new WaitForSeconds(0.1f);
            this.EarnValueShadow.text = EarnValue.text;
            this.animValueAddScale.BindAnimation(animValueAdd, new Vector3(2f, 2f, 1f), new Vector3(1f, 1f, 1f));
            this.animValueAdd.StartAnimation(Animaton.AnimType.ConstantTime,
                this.earnValuePosition,
                this.StashValue.transform.localPosition,
                0.5f,
                this.EndEarnedValueAddAnimation);
            this.animValueAddXp.StartAnimation(Animaton.AnimType.ConstantTime,
                this.earnValuePosition,
                this.XPValue.transform.localPosition,
                0.5f);
            Audio.AudioController.Instance.PlaySound(Audio.Sound.cardswish);
        }

        private void EndEarnedValueAddAnimation()
        {
            Audio.AudioController.Instance.PlaySound(Audio.Sound.coin_added);
            // The booty stash grows item by item, so FormatStash always shows the running total.
            this.Booty.Stash += this.activeItem.Value;
            this.StashValue.text = this.FormatStash();
            // The displayed XP is parsed back with group separators allowed. For example, "1,200"
            // plus 50 becomes "1,250".
            this.XPValue.text = (int.Parse(this.XPValue.text, System.Globalization.NumberStyles.AllowThousands) + this.activeItem.Value).ToString("#,##0");
            this.EarnLabel.text = string.Empty;
            this.EarnLabelBlast.text = string.Empty;
            this.EarnLabelBlast.gameObject.SetActive(false);
            this.EarnValue.text = string.Empty;
            this.EarnValueShadow.text = string.Empty;
            // Rebinds the shadow and scale to send both copies from the counters back to
            // earnValuePosition. This zero-length move's completion callback chains the next item.
            this.animValueAddXp.BindAnimation(animValueAdd, this.XPValue.transform.localPosition, this.earnValuePosition);
            this.animValueAddScale.BindAnimation(animValueAdd, new Vector3(1f, 1f, 1f), new Vector3(2f, 2f, 1f));
            this.animValueAdd.StartAnimation(Animaton.AnimType.ConstantTime,
                this.StashValue.transform.localPosition,
                this.earnValuePosition,
                0.0f,
                this.StartEarningAnimation);
        }

        /// <summary>
        /// Copies values only while their animation runs. The shadow's position comes from
        /// animValueAddXp, but it is written only while animValueAdd is running, because both are
        /// started with the same 0.5 s.
        /// </summary>
        private void Update_Victory()
        {
            if (this.animValueAddScale.IsAnimating)
            {
                this.EarnValue.transform.localScale = this.animValueAddScale.Actual;
                this.EarnValueShadow.transform.localScale = this.animValueAddScale.Actual;
            }
            if (this.animValueAdd.IsAnimating)
            {
                this.EarnValue.transform.localPosition = this.animValueAdd.Actual;
                this.EarnValueShadow.transform.localPosition = this.animValueAddXp.Actual;
            }
            if (this.animScoreBoardPanelPush.IsAnimating)
            {
                // Both panels receive the same value, so they move together.
                this.ScoreBoardPanel.SetAnchor(KeepAnchor, KeepAnchor, this.animScoreBoardPanelPush.Actual,
                    KeepAnchor);
                this.EarningPanel.SetAnchor(this.animScoreBoardPanelPush.Actual, KeepAnchor, KeepAnchor,
                    KeepAnchor);
            }
            if (this.animLabelBlast.IsAnimating)
            {
                this.EarnLabelBlast.transform.localScale = this.animLabelBlast.Actual;
            }
            if (this.animLabelBlastShade.IsAnimating)
            {
                this.animLabelBlastShade.SetTransparency(this.EarnLabelBlast);
            }
        }

        /// <summary>
        /// Jumps to the final state. The stash comes from the player's stored stash and the XP from
        /// Booty.Earning, the title appears without a fade, the stars take their final layout and
        /// the score board is set to full width at once.
        /// </summary>
        private void DisplayStaticResult()
        {
            this.StashValue.text = Session.Instance.ActiveMission.Player.Stash.ToString("#,##0");
            this.XPValue.text = this.Booty.Earning.ToString("#,##0");
            Title.Hide();
            Title.gameObject.SetActive(true);
            Title.FadeIn(0f, null);
            this.ResultStarPanel.ShowStaticResult(Objective.Instance.Challenge.GetStarCount());
            ScoreBoardView.Init();
            if (ScoreBoardView.Ready)
            {
                ScoreBoardView.WriteContent();
                ScoreBoardPanel.SetAnchor(KeepAnchor, KeepAnchor, ScoreBoardPanelWidth, KeepAnchor);
                EarningPanel.SetAnchor(ScoreBoardPanelWidth, KeepAnchor, KeepAnchor, KeepAnchor);
                ScoreBoardView.RankPanel.Show();
            }
        }

        /// <summary>
        /// Formats with group separators, for example 12345 as "12,345" under an English culture.
        /// </summary>
        private string FormatStash()
        {
            return this.Booty.Stash.ToString("#,##0");
        }

        #endregion

    }
}
