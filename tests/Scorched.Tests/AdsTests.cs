using System.Threading;
using Host;
using Scorched.Audio;
using Scorched.Core;
using Scorched.Core.Data;
using UnityEngine;
using Wellaren.Uplink;
using Xunit;

namespace Scorched.Tests
{
    [Collection("Engine")]
    public class AdsTests
    {
        [Fact]
        public void WatchingAnAdMutesTheAudioPaysTheRewardAndReturnsToTheCaller()
        {
            using (var server = new UplinkServer.Server { Log = false })
            {
                server.Start(0);
                Game.Start(TitleTests.NewSave(), server.Address);
                for (int i = 0; i < 300 && Uplink.Instance.Status != Status.Opened; i++) { Game.Frames(1); Thread.Sleep(10); }
                Game.Run("wait 6");
                Game.Set("NameSelector.Name.text", "Dan");
                Game.Run("call NameSelector.OnRegisterName");
                Game.Run("call TitleSceneController.StartCareerMode");
                Game.Run("wait 1");
                Game.Run("call BuyForm.Show Tank Tank 1000");
                Game.Run("call BuyForm.OnBuyClick");
                Game.Run("call ConfirmForm.OnClickButtonA");
                Game.Run("wait 1");
                float stash = Session.Instance.ActiveMission.Player.Stash;
                float music = AudioController.Instance.MusicVolume, sound = AudioController.Instance.SoundVolume;

                Game.Run("call ShopForm.OnWatchingAds");
                Game.Run("frames 2");
                Assert.Equal("Ads", Game.Run("scene"));
                Assert.Equal((0f, 0f), (AudioController.Instance.MusicVolume, AudioController.Instance.SoundVolume));
                Game.Run("wait 3");
                Assert.Equal("Hangar", Game.Run("scene"));
                Assert.Equal(stash + Defaults.Get<float>("Defaults.AdsReward"), Session.Instance.ActiveMission.Player.Stash);
                Assert.Equal((music, sound), (AudioController.Instance.MusicVolume, AudioController.Instance.SoundVolume));
            }
        }
    }
}
