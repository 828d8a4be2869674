using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using Scorched.Audio;
using Scorched.Communication;
using Scorched.Core;
using Scorched.Core.Data;



namespace Scorched.Scenes.Ads
{
    public class AdsSceneController : SceneController
    {
        private float MusicVolume { get; set; }
        private float SoundVolume { get; set; }
        private Scene Caller { get; set; }
        private bool Rewarded { get; set; }

        /// <summary>
        /// Init the scene.
        /// </summary>
        public override void InitScene()
        {
        }

        /// <summary>
        /// Called when self init (editor only), used for setting data.
        /// </summary>
        public override void SelfInitScene()
        {
        }

        public override void RefreshScene()
        {
        }

        public override void StartScene()
        {
            Events.OpenScene("Ads");
            // Volumes are saved and muted so the ad plays in silence; HandleShowResult restores
            // them.
            MusicVolume = AudioController.Instance.MusicVolume;
            SoundVolume = AudioController.Instance.SoundVolume;
            AudioController.Instance.MusicVolume = 0;
            AudioController.Instance.SoundVolume = 0;

            // If no ad is ready, it counts as a failed ad (a frame later, once SetUpScene has run):
            // the volumes come back and the scene returns to its caller.
            if (Advertisement.IsReady( "rewardedVideo"))
            {
                ShowOptions options = new ShowOptions { resultCallback = HandleShowResult};
                Advertisement.Show("rewardedVideo", options);
            }
            else
                Invoke("NoAdReady", 0f);
        }

        /// <summary>
        /// Called by the caller as the scene loads, right after StartScene and before
        /// HandleShowResult, which reads Caller and Rewarded.
        /// </summary>
        public void SetUpScene(bool rewarded, Scene caller)
        {
            Rewarded = rewarded;
            Caller = caller;
        }

        private void NoAdReady()
        {
            HandleShowResult(ShowResult.Failed);
        }

        private void HandleShowResult(ShowResult result)
        {
            // Only a fully watched rewarded ad adds to the stash; skipped or failed ads still
            // return to the caller.
            if (result == ShowResult.Finished && Rewarded)
            {
                AudioController.Instance.PlaySound(Sound.coin_added, 0f);
                Events.ReportEvent("Ads", "Rewarded");
                Session.Instance.ActiveMission.Player.Stash += Defaults.Get<float>("Defaults.AdsReward");
                Session.Instance.ActiveMission.Save();
            }

            AudioController.Instance.MusicVolume = MusicVolume;
            AudioController.Instance.SoundVolume = SoundVolume;
            LoadScene(Caller);
        }

    }
}
