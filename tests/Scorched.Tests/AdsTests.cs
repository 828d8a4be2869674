/*
 * Buys a front unit in the Hangar, then opens the stash screen and presses WatchAds twice. With an
 * ad ready, the Ads scene mutes music and sound, returns to the Hangar and adds Defaults.AdsReward
 * to the stash. With Advertisement.NotReadyForTest set, the Hangar comes back at once, the stash
 * is unchanged and the volumes are as before.
 */
using Host;
using Scorched.Audio;
using Scorched.Core;
using Scorched.Core.Data;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

namespace Scorched.Tests
{
    [Collection("Engine")]
    public class AdsTests
    {
        [Fact]
        public void WatchingAnAdMutesTheAudioPaysTheRewardAndReturnsToTheCallerAsNoAdReadyDoesUnpaid()
        {
            using (HangarTests.Hangar())
            {
                HangarTests.BuyFront();
                // Stash and both volumes are captured before any ad, so the asserts compare
                // against the pre-ad values.
                float stash = Session.Instance.ActiveMission.Player.Stash;
                float music = AudioController.Instance.MusicVolume, sound = AudioController.Instance.SoundVolume;

                Game.Run("call HangarSceneController.OnStash");
                Game.Run("wait 1");
                Game.Run("press WatchAds");
                Game.Run("frames 2");
                Assert.Equal("Ads", Game.Run("scene"));
                // Checked two frames after the press, while the ad plays.
                Assert.Equal((0f, 0f), (AudioController.Instance.MusicVolume, AudioController.Instance.SoundVolume));
                Game.Run("wait 3");
                Assert.Equal("Hangar", Game.Run("scene"));
                Assert.Equal(stash + Defaults.Get<float>("Defaults.AdsReward"), Session.Instance.ActiveMission.Player.Stash);
                Assert.Equal((music, sound), (AudioController.Instance.MusicVolume, AudioController.Instance.SoundVolume));

                // with no ad ready (as when offline) the scene goes back at once, unpaid, the audio restored
                stash = Session.Instance.ActiveMission.Player.Stash;
                // Reset in finally, so a failing assert doesn't leave later Engine tests without
                // ads.
                Advertisement.NotReadyForTest = true;
                try
                {
                    Game.Run("call HangarSceneController.OnStash");
                    Game.Run("wait 1");
                    Game.Run("press WatchAds");
                    // Half a second, against three for a played ad, since the return must be
                    // immediate.
                    Game.Run("wait 0.5");
                    Assert.Equal("Hangar", Game.Run("scene"));
                }
                finally { Advertisement.NotReadyForTest = false; }
                Assert.Equal(stash, Session.Instance.ActiveMission.Player.Stash);
                Assert.Equal((music, sound), (AudioController.Instance.MusicVolume, AudioController.Instance.SoundVolume));
                Assert.Empty(Engine.Errors);
            }
        }
    }
}
