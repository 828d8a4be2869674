// What a scene file and the inspector held: helpers that make a scene's objects, fill the
// fields the inspector would fill, and add the components each part expects beside it.
using System;
using System.Collections.Generic;
using System.Linq;
using Scorched.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class Build
    {
        /// <summary>Components each part expects on its own object or a child (GetComponent in Awake).</summary>
        private static readonly Dictionary<Type, Action<GameObject>> extras = new Dictionary<Type, Action<GameObject>>
        {
            { typeof(Scorched.UI.QuickNote), go => Child<Text>(go, "Text") },
            { typeof(Scorched.Scenes.Story.ButtonFader), go => { go.AddComponent<Image>(); Child<Text>(go, "Text"); } },
            { typeof(Scorched.UI.VersionUpdater), go => go.AddComponent<Text>() },
            { typeof(Scorched.Scenes.Title.TitleCharacter), go => Child<Text>(go, "Text") },
            { typeof(Scorched.Scenes.Battle.HelpFoil), go => go.AddComponent<CanvasGroup>() },
        };

        public static void Extra(Type type, Action<GameObject> add) { extras[type] = add; }

        /// <summary>An object with T, its null fields wired with children, set up, then woken.</summary>
        public static T Root<T>(string name, Action<T> setup = null, Transform parent = null) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            T component = go.AddComponent<T>();
            Engine.Wire(component);
            setup?.Invoke(component);
            AddExtras(go);
            go.SetActive(true);
            return component;
        }

        /// <summary>Adds the expected neighbours of every part in the hierarchy that lacks them.</summary>
        public static void AddExtras(GameObject root)
        {
            foreach (Component c in root.GetComponentsInChildren<Component>(true).ToArray())
                if (extras.TryGetValue(c.GetType(), out Action<GameObject> add)) add(c.gameObject);
        }

        /// <summary>A child part with T, its own fields wired.</summary>
        public static T Part<T>(Component parent, string name) where T : Component
        {
            return Engine.Wire(Child<T>(parent.gameObject, name));
        }

        public static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        /// <summary>A prefab at a Resources path: built like a root, on first load, outside any scene.</summary>
        public static void Prefab<T>(string path, Action<T> setup = null) where T : Component
        {
            Engine.RegisterPrefab(path, () => Root(path.Substring(path.LastIndexOf('/') + 1), setup).gameObject);
        }

        /// <summary>The main camera, with the game's CameraSet, and the event system that every
        /// scene with UI has.</summary>
        public static Camera Camera()
        {
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            var go = new GameObject("Main Camera");
            go.tag = "MainCamera";
            go.transform.position = new Vector3(0, 0, -10);
            Camera camera = go.AddComponent<Camera>();
            go.AddComponent<CameraSet>();
            return camera;
        }
    }
}
