// The Battle scene's objects and the prefabs it loads. One world unit is one ground pixel; the
// main camera carries what stays in view (background, sky, landscape, dashboard), the ground
// carries what stands on it (units, boxes, castles, projectiles).
using CyviLin.UI;
using Scorched.Scenes.Battle;
using Scorched.Scenes.Battle.Admin;
using Scorched.Units;
using Scorched.Units.Armament;
using Scorched.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    public static class BattleScene
    {
        public static void Register()
        {
            Engine.SceneBuilders["Battle"] = Battle;
            // A tank is 47 units wide and turns its Cannon; after the common unit setup, seven
            // empty children Wheel0 to Wheel6 under Components become its Wheels.
            Unit<Tank>(47, t => t.Cannon, t => t.Wheels = Children(t.Components, 7));
            // A cannon is 36 wide, turns its Top and gets no wheels.
            Unit<Scorched.Units.Cannon>(36, c => c.Top);
            // A rocket launcher is 38 wide, turns its LaunchPad and gets three wheels, Wheel0 to
            // Wheel2.
            Unit<Scorched.Units.Rocket>(38, r => r.LaunchPad, r => r.Wheels = Children(r.Components, 3));
            // Every projectile gets the same Shell body; Build.Prefab names the root after the
            // last path segment, so "Prefabs/Battle/Projectiles/BigShell" builds an object named
            // "BigShell".
            foreach (string name in new[] { "Shell", "BigShell", "Rocket", "BigRocket", "Bomb", "ABomb", "ARocket", "BigARocket" })
                Build.Prefab<Projectile>("Prefabs/Battle/Projectiles/" + name, Shell);
            // Shell takes a Projectile, and the method group converts to an Action for MultiHead
            // only because MultiHead is a Projectile, so the multi-head gets the same body.
            Build.Prefab<MultiHead>("Prefabs/Battle/Projectiles/Multihead", Shell);
            // Only the loader is registered here; Root runs when the path is first loaded, after
            // the Build.Extra entries below are in place, so each explosion gets its
            // ParticleSystem from the Explosion entry.
            foreach (string name in new[] { "Explosion", "Explosions/WFXMR_Explosion", "Explosions/WFXMR_Explosion_LandMine", "Explosions/WFXMR_Explosion_Simple", "Explosions/WFXMR_Explosion_Small", "Explosions/WFXMR_Nuke" })
                Build.Prefab<Explosion>("Prefabs/Battle/" + name);
            Build.Prefab<Box>("Prefabs/Battle/Box", b =>
            {
                // Crate and Booty share one 24 by 24 blank sprite, and the box body uses the same
                // 24 by 24 size, centred on the object.
                b.Crate = b.Booty = Blank(24, 24);
                Body(b, 100f, 10f, "Box", new Vector2(24, 24), Vector2.zero);
            });
            Build.Prefab<Castle>("Prefabs/Battle/Castle");
            // Kinematic bodies ignore gravity, so the scale of 100 set by Body has no effect here;
            // the "Untagged" tag still puts the rock on the ProjectileAffected layer, since only
            // "Projectile" skips it.
            Build.Prefab<CastleRock>("Prefabs/Battle/CastleRock", r =>
                Body(r, 100f, 0f, "Untagged", new Vector2(20, 20), Vector2.zero).bodyType = RigidbodyType2D.Kinematic);
            Build.Prefab<Tracker>("Prefabs/Battle/Tracker");
            Build.Prefab<Sign>("Prefabs/Battle/SignAvoid");
            Build.Prefab<Sign>("Prefabs/Battle/SignReach");
            // every prize shows one icon: one layout of one image
            Build.Prefab<BootyCard>("Prefabs/Battle/BootyCard", card =>
            {
                // Build.Part wires the IconManager's own fields before its single icon child is
                // added.
                card.IconLayouts = new[] { Build.Part<IconManager>(card, "Icons1") };
                card.IconLayouts[0].icons = new[] { Build.Child<Image>(card.IconLayouts[0].gameObject, "Icon") };
            });
            Build.Prefab<Scorched.Scenes.Battle.Cloud>("Prefabs/Battle/Cloud");
            Build.Prefab<GroundPoint>("Prefabs/Battle/GroundPoint", p =>
            {
                // Area also resets each local position to zero, so the point and both control
                // points start at their parent's origin, each with a 16 by 16 trigger tagged
                // "GroundPoint".
                foreach (Component point in new Component[] { p, p.ControlPoint1, p.ControlPoint2 }) Area(point, "GroundPoint", Vector2.zero, new Vector2(16, 16));
            });
            // AddExtras matches the exact runtime type, so these SpriteRenderers go only on
            // objects of these types, not on their subclasses.
            foreach (System.Type sprite in new[] { typeof(OverviewPoint), typeof(TurnControl), typeof(Tracker), typeof(Sign),
                                                   typeof(Scorched.Scenes.Battle.Cloud), typeof(BoxParachute), typeof(Landscape), typeof(StarManager),
                                                   typeof(AdminGround), typeof(OverviewPane) })
                Build.Extra(sprite, go => go.AddComponent<SpriteRenderer>());
            foreach (System.Type particles in new[] { typeof(SmokeControl), typeof(Trail), typeof(Explosion) })
                Build.Extra(particles, go => go.AddComponent<ParticleSystem>());
            foreach (System.Type image in new[] { typeof(WeaponSelector), typeof(BoxBlower) })
                Build.Extra(image, go => go.AddComponent<Image>());
            Build.Extra(typeof(Weaponry), go => { go.AddComponent<SpriteRenderer>(); go.AddComponent<LineRenderer>(); });
            Build.Extra(typeof(ChallengeText), go => go.AddComponent<Text>());
            // ImageFader's Image goes on a child named "Image", not on the fader's own object.
            Build.Extra(typeof(ImageFader), go => Build.Child<Image>(go, "Image"));
            Build.Extra(typeof(BootyWheel), go => go.AddComponent<CanvasGroup>());
        }

        private static void Battle()
        {
            Camera camera = Build.Camera();
            // An orthographic size of 350 shows 700 world units, that is 700 ground pixels, from
            // 350 below to 350 above the camera; the dashboard position below depends on this.
            camera.orthographicSize = 350f;
            new GameObject("EventSystem").AddComponent<EventSystem>();
            Build.Root<QuickNote>("QuickNote");
            // The rest of the scene is parented to this ground or to the camera below, so the
            // ground's transform is the frame for units, boxes and the minimap camera.
            Ground ground = Build.Root<Ground>("Ground", g =>
            {
                g.tag = "Ground";
                g.gameObject.layer = LayerMask.NameToLayer("Ground");
                g.gameObject.AddComponent<SpriteRenderer>();
                g.gameObject.AddComponent<EdgeCollider2D>();
            });
            // Root runs this setup after wiring and before AddExtras and activation, so every part
            // configured here is ready when the object wakes.
            BattleSceneController c = Build.Root<BattleSceneController>("BattleSceneController", b =>
            {
                b.Background.tag = "Background";
                b.Background.gameObject.AddComponent<SpriteRenderer>();
                b.Background.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
                // Once reparented to the camera at local z 20, the background sits at world z 10,
                // behind the ground's plane at z 0 as seen from the camera at z -10.
                b.Background.transform.localPosition = new Vector3(0, 0, 20);
                b.CloudManager.images = new[] { Blank(64, 32), Blank(48, 24) };
                b.OverviewCamera.gameObject.AddComponent<OverviewCamera>();
                WeaponSelector selector = b.Dashboard.WeaponSelector;
                // The Ammunition object is wired separately, as Build.Part does for child parts.
                Engine.Wire(selector.Ammunition);
                selector.Frames = new[] { Blank(8, 8), Blank(8, 8), Blank(8, 8) };
                selector.DeltaTime = 0.1f;
                // The roller trigger is 120 wide at x 400 and the minimap trigger 300 wide at x
                // -450, both as tall as the dashboard and placed in their parents' local
                // coordinates.
                Area(selector, "Roller", new Vector2(400, 0), new Vector2(120, Dashboard.Height));
                Area(Build.Child<Transform>(b.Dashboard.gameObject, "Minimap"), "Minimap", new Vector2(-450, 0), new Vector2(300, Dashboard.Height));
                b.BattleProgress.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 30);
                // The event object is created before the listener is added; the listener looks up
                // Objective.Instance only when the progress finishes, not at build time.
                b.BattleProgress.OnDone = new BattleProgress.MyOnDone();
                b.BattleProgress.OnDone.AddListener(() => Scorched.Core.Evaluate.Objective.Instance.TimeIsUp());
                b.BattleProgress.StarEnabled = Blank(8, 8);
                b.BattleProgress.StarDisabled = Blank(8, 8);
                // the end-of-battle foils sit on the end foil
                b.EndBattleFoil.gameObject.AddComponent<EndBattleFoil>();
                // With worldPositionStays false, both foils keep their local layout under the end
                // foil.
                b.BootyFoil.transform.SetParent(b.EndBattleFoil.transform, false);
                b.ResultFoil.transform.SetParent(b.EndBattleFoil.transform, false);
                b.BootyFoil.BootyCrate.gameObject.AddComponent<CyviLin.Actor.Shaker>();
                Engine.Wire(b.ResultFoil.ScoreBoardView.RankPanel);
                // Linear(0, 1, 1, 1) is a flat curve of value 1 from time 0 to 1, and Path and
                // Slip share that one curve object.
                b.BootyFoil.BootyWheel.Path = b.BootyFoil.BootyWheel.Slip = AnimationCurve.Linear(0f, 1f, 1f, 1f);
                // The help foil is deactivated before the root is activated, so it stays hidden
                // once the scene comes up.
                b.HelpFoil.gameObject.SetActive(false);
                // Without a child name, Listen puts the Button on the help foil's own object,
                // reusing one if present.
                HangarScene.Listen(b.HelpFoil, b.HelpFoil.OnHelpClick);
                // the prize wheel spans the screen; reached and missed result stars differ by sprite
                b.BootyFoil.BootyWheel.GetComponent<RectTransform>().sizeDelta = new Vector2(1280, 200);
                b.ResultFoil.ResultStarPanel.ReachedStar = Blank(8, 8);
                b.ResultFoil.ResultStarPanel.MissedStar = Blank(8, 8);
                // JoinShop builds the coin buttons Coins1 to Coins3 and links the shop's handlers.
                HangarScene.JoinShop(b.ShopForm);
                HangarScene.Listen(b.PassTurnButton, b.OnClickPassTurn);
            });
            // the sky, far layers and dashboard move with the camera (parallax in CameraPan); the
            // dashboard fills the bottom Dashboard.Height of the view
            foreach (Component part in new Component[] { c.Background, c.Sun, c.StarManager, c.CloudManager, c.Landscape, c.Dashboard, ground.OverviewPane })
                part.transform.SetParent(camera.transform, false);
            // The dashboard's centre sits half its height above the view's bottom edge at -350;
            // for a height of 100 it lands at -300 and its bottom edge at -350.
            c.Dashboard.transform.localPosition = new Vector3(0, -350 + Dashboard.Height / 2, 0);
            // the minimap camera, units and boxes work in the ground's coordinates; units drop
            // from above it
            foreach (Component part in new Component[] { c.OverviewCamera, c.UnitManager, c.BoxManager, c.AdminGround })
                part.transform.SetParent(ground.transform, false);
            // Units are laid out from 100 units above the ground's origin.
            c.UnitManager.transform.localPosition = new Vector3(0, 100, 0);
            // the pause menu; its confirm form and the admin menu (which edits the ground's points)
            // stand beside it
            AbortForm abort = Build.Root<AbortForm>("AbortForm", f =>
            {
                f.AdminMenu.AdminGround = c.AdminGround.gameObject;
                // Detaching to the top level keeps both forms independent of the abort form, since
                // deactivating a parent would hide its children too.
                foreach (Component form in new Component[] { f.ConfirmForm, f.AdminMenu }) form.transform.SetParent(null, false);
                // Each named button is a new child created by Build.Part and wired to the form's
                // handler.
                HangarScene.Listen(f.ConfirmForm, f.ConfirmForm.OnClickButtonA, "ButtonA");
                HangarScene.Listen(f.ConfirmForm, f.ConfirmForm.OnClickButtonB, "ButtonB");
                HangarScene.Listen(f, f.OnRetreat, "Retreat");
                HangarScene.Listen(f, f.OnAbortMission, "Abort");
                HangarScene.Listen(f, f.OnRestartBattle, "Restart");
                // The toggle is set off before its listener is added, so this assignment cannot
                // call OnAdminMode.
                f.AdminMode.isOn = false;
                f.AdminMode.onValueChanged.AddListener(_ => f.OnAdminMode());
                HangarScene.Listen(f.AdminMenu, f.AdminMenu.OnGroundClick, "Ground");
                // The admin menu's point buttons call the admin ground's handlers, not the menu's.
                HangarScene.Listen(f.AdminMenu, c.AdminGround.OnAddPointClick, "AddPoint");
                HangarScene.Listen(f.AdminMenu, c.AdminGround.OnRemovePointClick, "RemovePoint");
                HangarScene.Listen(f.AdminMenu, c.AdminGround.OnUpdateGroundClick, "UpdateGround");
            });
            // The abort button gets the already built abort form to open.
            AbortButton button = Build.Root<AbortButton>("AbortButton", b => b.AbortCareerForm = abort);
            HangarScene.Listen(button, button.OnClickAbortButton);
            SettingsForm settings = Build.Root<SettingsForm>("SettingsForm", f =>
            {
                // The caption text is a new child named "Label", created before the listeners are
                // added.
                f.Languages.captionText = Build.Child<Text>(f.Languages.gameObject, "Label");
                f.MusicVolume.onValueChanged.AddListener(_ => f.OnMusicVolumeChange());
                f.SoundVolume.onValueChanged.AddListener(_ => f.OnSoundVolumeChange());
                f.Languages.onValueChanged.AddListener(_ => f.OnLanguageChange());
            });
            // The settings button is a bare object outside Root; Listen adds its Button and makes
            // it call settings.InOut.
            HangarScene.Listen(new GameObject("SettingsButton").transform, settings.InOut);
        }

        /// <summary>A unit: a body that falls and drives, tagged and layered for aiming and hits;
        /// the barrel turns on the top, the muzzle at its pivot above the body.</summary>
        private static void Unit<T>(int width, System.Func<T, GameObject> barrelOf, System.Action<T> setup = null) where T : Unit
        {
            // The path ends in the type's name, so a Tank loads from "Prefabs/Battle/Tank" and its
            // root is also named "Tank".
            Build.Prefab<T>("Prefabs/Battle/" + typeof(T).Name, u =>
            {
                // The width by 20 box is lifted 10 units, so it spans y 0 to 20 with the unit's
                // origin at its bottom edge.
                Body(u, 100f, 10f, "Unit", new Vector2(width, 20), new Vector2(0, 10));
                u.gameObject.AddComponent<Target>().Unit = u;
                Build.Child<SpriteRenderer>(u.Components, "Sprite");
                Build.Child<SpriteRenderer>(u.Wreckage, "Sprite");
                // The parachute is a plain child of the unit, not of Components.
                Build.Child<Scorched.Units.Parachute>(u.gameObject, "Parachute");
                // Root wires the unit's fields before setup runs, so the barrel returned here
                // already exists.
                GameObject barrel = barrelOf(u);
                barrel.transform.SetParent(u.Components.transform, false);
                // The barrel's pivot sits 28 units above the origin of Components, so the barrel
                // turns about that point.
                barrel.transform.localPosition = new Vector3(0, 28, 0);
                // Parented to the barrel, the muzzle rotates with it, and its local position now
                // counts from the barrel's pivot.
                u.Muzzle.transform.SetParent(barrel.transform, false);
                // The type's own setup runs last, after the barrel is placed; tanks and rockets
                // use it for their wheels.
                setup?.Invoke(u);
            });
        }

        /// <summary>A projectile: a small body flying under gravity.</summary>
        private static void Shell(Projectile p)
        {
            // The box is 10 by 4 with gravity scale 15 and no drag; the "Projectile" tag also
            // keeps it off the ProjectileAffected layer.
            Body(p, 15f, 0f, "Projectile", new Vector2(10, 4), Vector2.zero);
        }

        /// <summary>
        /// Tags the part, adds a renderer only if none is there, then adds a box collider and a
        /// body; the body is returned so callers can change it further, as CastleRock does.
        /// </summary>
        private static Rigidbody2D Body(Component part, float gravityScale, float drag, string tag, Vector2 size, Vector2 offset)
        {
            part.tag = tag;
            if (tag != "Projectile") part.gameObject.layer = LayerMask.NameToLayer("ProjectileAffected");
            // A prefab may already have a SpriteRenderer, for example from an earlier step, and a
            // second one is not added.
            if (part.GetComponent<SpriteRenderer>() == null) part.gameObject.AddComponent<SpriteRenderer>();
            BoxCollider2D box = part.gameObject.AddComponent<BoxCollider2D>();
            box.size = size;
            box.offset = offset;
            Rigidbody2D body = part.gameObject.AddComponent<Rigidbody2D>();
            body.gravityScale = gravityScale;
            body.drag = drag;
            return body;
        }

        /// <summary>
        /// Gives the part a tag, a position and a trigger box of the given size, with no rigidbody,
        /// so it is hit by raycasts and triggers but is not pushed.
        /// </summary>
        private static void Area(Component part, string tag, Vector2 position, Vector2 size)
        {
            part.tag = tag;
            part.transform.localPosition = position;
            BoxCollider2D area = part.gameObject.AddComponent<BoxCollider2D>();
            area.size = size;
            area.isTrigger = true;
        }

        /// <summary>
        /// The children are named Wheel0 up to Wheel(count minus 1); a count of 0 yields an empty
        /// array.
        /// </summary>
        private static GameObject[] Children(GameObject parent, int count)
        {
            var children = new GameObject[count];
            for (int i = 0; i < count; i++) children[i] = Build.Child<Transform>(parent, "Wheel" + i).gameObject;
            return children;
        }

        private static Sprite Blank(int width, int height)
        {
            // At one pixel per unit, a 24 pixel sprite is 24 world units wide, matching one ground
            // pixel per unit; the pivot is the sprite's centre.
            return Sprite.Create(new Texture2D(width, height), new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), 1f);
        }
    }
}
