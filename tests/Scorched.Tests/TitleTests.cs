/*
 * Drives the Title and Credits scenes through Host.Game's text commands and checks what they leave
 * behind. Each test starts the game on its own new temporary save directory, with a link address
 * where nothing listens. It then issues commands such as wait, call, set, press and click. Finally
 * it reads back live components, the active scene name, the save file, the URLs opened and the
 * events recorded. NewSave, Live and Note are public static, so other test classes can reuse the
 * same start-up steps.
 */
using System.IO;
using System.Linq;
using Host;
using Newtonsoft.Json.Linq;
using Scorched.Core;
using Scorched.Core.Data;
using Scorched.Scenes.Story;
using Scorched.Scenes.Title;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Scorched.Tests
{
    /// <summary>
    /// Sharing the Engine collection keeps these tests from running in parallel with the other
    /// classes that drive the same engine and statics.
    /// </summary>
    [Collection("Engine")]
    public class TitleTests
    {
        /// <summary>A local address where no server listens: the link reports closed and the game goes on.</summary>
        public const string NoServer = "ws://127.0.0.1:9";

        /// <summary>
        /// Each call makes a fresh empty directory under the system temp folder, so the game sees
        /// no saved player unless a test restarts on the same path.
        /// </summary>
        public static string NewSave() { return Directory.CreateTempSubdirectory("scorched").FullName; }

        /// <summary>
        /// A plain cast: a wrong type throws, and a null result passes through and fails at the
        /// first member access.
        /// </summary>
        public static T Live<T>() where T : Component { return (T)Game.Find(typeof(T)); }

        /// <summary>
        /// The name prompt's messages are read from the first Text under the QuickNote, with
        /// inactive children included.
        /// </summary>
        public static string Note() { return Live<Scorched.UI.QuickNote>().GetComponentInChildren<Text>(true).text; }

        /// <summary>A first start's Title played: the name Dan given, the career started, the Hangar on.</summary>
        public static void ToHangar()
        {
            // The name test finds the prompt active after 2 plus 4 waited, so 6 is enough before a
            // name is typed.
            Game.Run("wait 6");
            EnterName("Dan");
            Game.Run("wait 2");
            Game.Run("call TitleSceneController.StartCareerMode");
            Game.Run("wait 1");
        }

        private static void EnterName(string name)
        {
            // The text is written straight into the input field, so OnRegisterName checks exactly
            // this string.
            Game.Set("NameSelector.Name.text", name);
            Game.Run("call NameSelector.OnRegisterName");
        }

        [Fact]
        public void TitleAnimatesAndTheNamePromptRefusesBadNamesThenSavesAGoodOne()
        {
            string save = NewSave();
            Game.Start(save, TitleTests.NoServer);
            Game.Run("wait 2");
            Assert.True(Live<Title>().gameObject.activeSelf);
            Game.Run("wait 4");
            // A range of plus or minus 0.01 around 1.5 lets the subtitle's animation end on a
            // float that is not exact.
            Assert.InRange(Live<SubTitleCtrl>().transform.localScale.y, 1.49f, 1.51f);
            Assert.True(Live<NameSelector>().gameObject.activeSelf);
            Game.Run("call Title.SetTransparency 128");
            // 128 maps to an alpha of 128/255, about 0.502, compared to three decimals on every
            // Text under the Title.
            Assert.All(Live<Title>().GetComponentsInChildren<Text>(), t => Assert.Equal(128 / 255f, t.color.a, 3));

            EnterName("");
            Assert.Equal(LangManager.GetText("Title.EmptyNameError"), Note());
            // One character over the configured maximum: a limit of 12 sends 13 characters.
            EnterName(new string('x', Defaults.Get<int>("Defaults.NameMaxLength") + 1));
            Assert.Equal(LangManager.GetText("Title.NameTooLong"), Note());
            EnterName("Dumbass Dan");
            Assert.Equal(LangManager.GetText("Title.NotAvailableNameError"), Note());
            // None of the three refused names reached the player record.
            Assert.Null(LocalData.Instance.LocalPlayer.Name);

            EnterName("Dan");
            Game.Run("wait 2");
            Assert.Equal("Dan", LocalData.Instance.LocalPlayer.Name);
            // The name must also be in the file in the save directory, so it was written to disk
            // and not only held in memory.
            Assert.Contains("Dan", File.ReadAllText(Path.Combine(save, "scorched_local.data")));
            Assert.False(Live<NameSelector>().gameObject.activeSelf);
            Assert.True(Live<ButtonFader>().gameObject.activeSelf);
        }

        [Fact]
        public void ASecondStartSkipsThePromptAndTheStartButtonLoadsTheHangar()
        {
            string save = NewSave();
            Game.Start(save, TitleTests.NoServer);
            Game.Run("wait 6");
            EnterName("Dan");
            // A second Start on the same directory acts as a relaunch: the stored name lets the
            // Title skip the prompt.
            Game.Start(save, TitleTests.NoServer);
            Game.Run("wait 6");
            Assert.False(Live<NameSelector>().gameObject.activeSelf);
            Assert.True(Live<ButtonFader>().gameObject.activeSelf);

            // Clearing first means only errors raised by the scene change can fail the check at
            // the end.
            Engine.Errors.Clear();
            Game.Run("call TitleSceneController.StartCareerMode");
            Game.Run("wait 1");
            Assert.Equal("Hangar", Game.Run("scene"));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void LinkHandlersOpenTheirAddressesAndReportEvents()
        {
            Game.Start(NewSave(), TitleTests.NoServer);
            Application.OpenedUrls.Clear();
            foreach (string handler in new[] { "OnClickHome", "OnClickFacebook", "OnClickTwitter", "OpenSupportPage" })
                Game.Run("call TitleSceneController." + handler);
            // The handlers run in this order, so the URLs, looked up through the same Defaults
            // keys, must be opened in the same order.
            Assert.Equal(new[] { "App.AuthorURL", "App.FacebookURL", "App.TwitterURL", "App.SupportURL" }.Select(Defaults.Get<string>), Application.OpenedUrls);
            string events = Game.Get("Events.instance.container").ToString();
            Assert.Contains("OpenAuthorUrl", events);
            Assert.Contains("OpenSupportUrl", events);
        }

        [Fact]
        public void CreditsScrollAndReturnToTheTitle()
        {
            Game.Start(NewSave(), TitleTests.NoServer);
            Game.Run("call TitleSceneController.OpenCredits");
            Game.Run("frames 2");
            Assert.Equal("Credits", Game.Run("scene"));
            // The carrier's height is taken at the start so the scroll can be seen as a rise after
            // one waited unit.
            float start = Live<Carrier>().transform.localPosition.y;
            Game.Run("wait 1");
            Assert.True(Live<Carrier>().transform.localPosition.y > start);
            // With no input, the credits end by themselves and the game returns to the Title.
            Game.Run("wait 20");
            Assert.Equal("Title", Game.Run("scene"));

            // A tap shows Continue; pressed twice it goes back once
            Game.Run("call TitleSceneController.OpenCredits");
            Game.Run("frames 2");
            var carrier = Live<Carrier>();
            int finished = 0;
            System.Action back = carrier.Finished;
            // The wrapper counts calls and still runs the original Finished, so going back to the
            // Title still happens.
            carrier.Finished = () => { finished++; back(); };
            Assert.Equal("", Game.Run("click 640 360"));
            Game.Run("press ContinueButton");
            Game.Run("press ContinueButton");
            Game.Run("frames 1");
            // Two presses must lead to exactly one Finished call and a single return to the Title.
            Assert.Equal(("Title", 1), (Game.Run("scene"), finished));
        }
    }
}
