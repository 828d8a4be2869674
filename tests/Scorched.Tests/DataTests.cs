/*
 * Checks that the game's data files load as expected by calling the singletons that read them:
 * Defaults, LangManager with LocalData, SwearChecker, WeaponFactory with UnitDefinitions, and
 * CareerMission. The constructor points the persistent-data path at a new temporary folder. It
 * then clears each cached singleton instance by reflection, and Dispose clears them again, so
 * every read goes back to the files or to the copies saved in that folder. Tests that reload
 * mid-way call ForgetCachedData again to force a second read. That second read is how persistence
 * and conversion across runs are checked.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;
using Scorched.Core;
using Scorched.Core.Battle;
using Scorched.Core.Data;
using Scorched.Core.Evaluate;
using Scorched.Core.Player;
using Scorched.Units.Armament;
using Scorched.Units.Definition;
using Scorched.Util;
using UnityEngine;
using Wellaren.Uplink;
using Xunit;

namespace Scorched.Tests
{
    // The data files under src/Resources, read through the code that loads each one
    [Collection("Engine")]
    public class DataTests : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so this captures the real path
        /// before it is switched, and Dispose can restore it.
        /// </summary>
        private readonly string savedPath = Application.persistentDataPath;

        public DataTests()
        {
            // The path is switched before the caches are cleared, so the next access to any
            // singleton reads from the new, empty folder rather than from an instance cached by an
            // earlier test.
            Engine.Reset();
            Application.persistentDataPath = Directory.CreateTempSubdirectory("scorched-data").FullName;
            ForgetCachedData();
        }

        public void Dispose()
        {
            ForgetCachedData();
            // Clears the link a test may have opened, so it does not carry over to the next test
            // in the Engine collection.
            Uplink.Instance = null;
            // The recursive delete removes every copy the test saved; the path is restored only
            // afterwards because the delete still needs the temporary one.
            Directory.Delete(Application.persistentDataPath, true);
            Application.persistentDataPath = savedPath;
        }

        // The game's singletons cache what they read; each test starts from the files again
        internal static void ForgetCachedData()
        {
            // Each listed type needs a private static field named exactly instance; for any other
            // name GetField returns null and the SetValue call throws.
            foreach (Type type in new[] { typeof(Defaults), typeof(LocalData), typeof(LangManager), typeof(SwearChecker), typeof(CareerMission) })
                type.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        [Fact]
        public void DefaultsReadNestedIdsAndPickFromArrays()
        {
            // Dotted ids address nested objects, here the DefaultStash entry inside the Defaults
            // object, converted to the requested type.
            Assert.Equal(1500, Defaults.Get<int>("Defaults.DefaultStash"));
            Assert.Equal(Rank.Corporal, Defaults.Get<Rank>("Defaults.AdRank"));
            // On an array id, GetArray returns the whole array while Get<JObject> returns one of
            // its elements, which Contains checks without pinning which one.
            JArray prizes = Defaults.GetArray("Booty.WheelPrizes");
            Assert.Equal(10, Defaults.GetCountOf("Booty.WheelPrizes"));
            Assert.Contains(Defaults.Get<JObject>("Booty.WheelPrizes"), prizes);
            // The next run reads the saved copy
            string saved = Application.persistentDataPath + "/defaults18529.data";
            // The Replace only matches if the saved JSON has no space after the colon; Update then
            // rereads, and the 1600 shows Defaults reads the saved copy rather than only the
            // bundled resource.
            File.WriteAllText(saved, File.ReadAllText(saved).Replace("\"DefaultStash\":1500", "\"DefaultStash\":1600"));
            Defaults.Update();
            Assert.Equal(1600, Defaults.Get<int>("Defaults.DefaultStash"));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void LanguageChoiceSwitchesTheTextsAndIsKept()
        {
            // English is read before the switch so both texts come from the same key; the Magyar
            // text is only required to be non-empty and different.
            string english = LangManager.GetText("UI.QuestionRetreat");
            LangManager.Instance.SetLanguage(Language.Magyar);
            string magyar = LangManager.GetText("UI.QuestionRetreat");
            Assert.Equal("Retreat from this battle?", english);
            Assert.False(string.IsNullOrEmpty(magyar));
            Assert.NotEqual(english, magyar);
            // Clearing the caches and reading again shows the chosen language is stored, not
            // merely held by the in-memory LangManager.
            ForgetCachedData();
            Assert.Equal(magyar, LangManager.GetText("UI.QuestionRetreat"));

            // kept as well when the link to the server is open before the local data is first read
            using (var server = new UplinkServer.Server { Log = false })
            {
                server.Start(0);
                Uplink.ServerAddress = server.Address;
                var link = new GameObject("Uplink");
                // The object is inactive when the component is added, so Awake and OnEnable wait
                // until activation and AutoConnect is already set when they run.
                link.SetActive(false);
                link.AddComponent<Uplink>().AutoConnect = true;
                link.SetActive(true);
                // Polls up to 500 times at 10 ms, about five seconds; if the link never opens the
                // loop just ends and the assertion still runs.
                for (int i = 0; i < 500 && Uplink.Instance.Status != Status.Opened; i++) Thread.Sleep(10);
                ForgetCachedData();
                Assert.Equal(magyar, LangManager.GetText("UI.QuestionRetreat"));
                Uplink.Instance.Close();
            }
        }

        [Fact]
        public void SwearCheckerRefusesListedWordsOfTheActiveLanguage()
        {
            // A name containing a listed word is refused as a whole, while an ordinary name
            // passes.
            Assert.True(SwearChecker.Instance.IsRude("BigIdiot"));
            Assert.False(SwearChecker.Instance.IsRude("Rookie Gunner"));
            ForgetCachedData();
            // After the caches are cleared, SwearChecker is rebuilt under the language set here,
            // so its word list follows LocalData's language when it is first created.
            LocalData.Instance.Language = Language.Magyar;
            Assert.True(SwearChecker.Instance.IsRude("TÖKFEJ"));
        }

        [Fact]
        public void WeaponsAndUnitsListWhatTheFilesHold()
        {
            // With null, ExtendWeapons lists the weapons a unit type may carry in the file's
            // order; the Cannon list begins with the Tank's two shells.
            Assert.Equal(new[] { "Shell", "Big Shell" }, WeaponFactory.Instance.ExtendWeapons(UnitType.Tank, null).Select(w => w.Name));
            Assert.Equal(new[] { "Shell", "Big Shell", "Bomb", "Nuke" }, WeaponFactory.Instance.ExtendWeapons(UnitType.Cannon, null).Select(w => w.Name));
            var rockets = WeaponFactory.Instance.ExtendWeapons(UnitType.Rocket, null);
            Assert.Equal(new[] { "Rocket", "Big Rocket", "Multihead", "Nuke Rocket", "Big Daddy" }, rockets.Select(w => w.Name));
            // PrefabName can differ from the display name, as the fifth rocket weapon shows.
            Assert.Equal("BigARocket", rockets[4].PrefabName);
            // Each weapon's figures come from Defaults by its file name; its sounds and image must exist
            foreach (var w in WeaponFactory.Instance.FillWeapons(rockets.Concat(WeaponFactory.Instance.ExtendWeapons(UnitType.Cannon, null)).ToList()))
                Assert.True(w.Power > 0 && w.Price > 0 && w.Sprite != null && Enum.IsDefined(w.ShootSound) && Enum.IsDefined(w.HitSound), w.Name);
            // Every UnitType value must have a definition whose Name equals the enum name, so a
            // new enum value needs a matching entry.
            foreach (UnitType type in Enum.GetValues<UnitType>())
                Assert.Equal(type.ToString(), UnitDefinitions.Instance.GetInfo(type).Name);
            Assert.Equal(2500f, UnitDefinitions.Instance.GetInfo(UnitType.Rocket).Price);
        }

        [Fact]
        public void CareerMissionBuildsTheSameLevelsAndChallengesFromItsSeed()
        {
            // What the game always has: the server link (not connected here), and the main camera
            // that stop heights follow (CameraSet sizes it)
            new GameObject("Uplink").AddComponent<Uplink>();
            // The MainCamera tag is what lets this camera be found as the main one.
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            camera.AddComponent<CameraSet>();
            // Default builds the career from the data files on first access and caches it until
            // ForgetCachedData clears it.
            CareerMission first = CareerMission.Default;
            Assert.Equal("Career", first.Name);
            Assert.Equal(20, first.LevelCount);
            // GetChallengeOf gives Time for indexes 0 to 9, while the Challenges list also holds
            // five of each other listed type.
            Assert.All(Enumerable.Range(0, 10), i => Assert.Equal(ChallengeType.Time, first.GetChallengeOf(i)));
            foreach (ChallengeType type in new[] { ChallengeType.Ammo, ChallengeType.Collect, ChallengeType.Destroy, ChallengeType.Survive, ChallengeType.Multiplayer })
                Assert.Equal(5, first.Challenges.Count(c => c == type));
            // Each of the 20 levels has its own stop position.
            Assert.Equal(20, first.LevelData.Select(l => l.StopPosition).Distinct().Count());

            ForgetCachedData();
            // The shared random seed is changed before the rebuild; equal seeds, challenges and
            // positions show the career's output doesn't depend on that shared state.
            CyviLin.Util.Rnd.SetSeed(7);
            CareerMission second = CareerMission.Default;
            Assert.NotSame(first, second);
            Assert.Equal(first.Seeds, second.Seeds);
            Assert.Equal(first.Challenges, second.Challenges);
            Assert.Equal(first.LevelData.Select(l => (l.StopPosition, l.ControlPoint)), second.LevelData.Select(l => (l.StopPosition, l.ControlPoint)));

            // An old save's level times become stars on the levels already there, one past them
            // is added after them
            second.Levels = Enumerable.Range(0, 21).Select(i => new LevelHead { Achievement = new Achievement(30f, 0f, i == 0 ? 25f : i == 20 ? 50f : 40f) }).ToList();
            second.Save();
            ForgetCachedData();
            CareerMission converted = CareerMission.Default;
            // After conversion the old Levels list is emptied and LevelData grows from 20 to 21
            // distinct entries.
            Assert.Empty(converted.Levels);
            Assert.Equal(21, converted.LevelData.Distinct().Count());
            Assert.Equal(new[] { 3 }.Concat(Enumerable.Repeat(2, 19)).Append(1), converted.LevelData.Select(l => l.StarCount));

            // A long career has more levels than seeds; they take the seeds again from the first
            converted.LevelData.AddRange(Enumerable.Range(0, 240).Select(i => new LevelData()));
            converted.Save();
            ForgetCachedData();
            // 20 + 1 + 240 = 261 levels, more than there are seeds, yet the load keeps every one
            // and logs no error.
            Assert.Equal(261, CareerMission.Default.LevelCount);
            Assert.Empty(Engine.Errors);
        }
    }
}
