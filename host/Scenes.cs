// The scenes: for each scene name the game loads, a builder that makes that scene's root
// objects and joins the listeners the inspector joined; and the prefabs the code loads.
using Scorched.Audio;
using Scorched.Core;
using Scorched.Scenes.Story;
using Scorched.Scenes.Title;
using Scorched.UI;
using UnityEngine;
using UnityEngine.UI;
using Wellaren.Uplink;

namespace Host
{
    public static class Scenes
    {
        public static void Register()
        {
            Engine.SceneBuilders["Title"] = Title;
            Engine.SceneBuilders["Credits"] = Credits;
            Build.Prefab<TitleCharacter>("Prefabs/Title/Character");
            HangarScene.Register();
            MapScene.Register();
            BattleScene.Register();
            AdsScene.Register();
        }

        /// <summary>Objects that live for the whole run; later copies destroy themselves. The Uplink
        /// comes last: its socket opens on another thread, and LocalData's first load (in
        /// AudioController.Awake) fails if it sees the link open before LocalData exists.</summary>
        private static void Persistent(TitleSceneController title)
        {
            Build.Root<Session>("Session");
            Build.Root<AudioController>("AudioController");
            Build.Root<Uplink>("Uplink", u =>
            {
                u.AutoConnect = true;
                u.OnOpen = new Uplink.MyOnOpen();
                u.OnOpen.AddListener(() => { if (Session.Instance != null) Session.Instance.OnUplinkOpened(); });
                u.OnOpen.AddListener(() => { if (title != null) title.OnUplinkOpened(); });
            });
        }

        private static void Title()
        {
            Build.Camera();
            Build.Root<QuickNote>("QuickNote");
            TitleSceneController title = null;
            title = Build.Root<TitleSceneController>("TitleSceneController", c =>
            {
                c.Title.Text = "SCORCHED";
                c.Title.Character = Resources.Load<GameObject>("Prefabs/Title/Character");
                c.Title.GetComponent<RectTransform>().sizeDelta = new Vector2(800, 200);
            });
            Persistent(title);
        }

        private static void Credits()
        {
            Build.Camera();
            Build.Root<StorySceneController>("StorySceneController", c =>
            {
                c.Carrier.transform.localPosition = new Vector3(0, 200, 0);
                c.Carrier.Title.text = "Credits";
                c.Carrier.Text.text = "Scorched";
                c.ContinueButton.gameObject.AddComponent<ButtonFader>();
                c.ContinueButton.onClick.AddListener(c.OnContinuePressed);
            });
        }
    }
}
