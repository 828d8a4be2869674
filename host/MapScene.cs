// The Map scene's objects and the prefabs it loads.
using CyviLin.UI;
using Scorched.Scenes.Map;
using UnityEngine;

namespace Host
{
    public static class MapScene
    {
        public static void Register()
        {
            // Map below runs when the "Map" scene is built; this line only records it.
            Engine.SceneBuilders["Map"] = Map;
            Build.Prefab<MapSlice>("Prefabs/Map/MapSlice", s =>
            {
                // The stop moves with its group and is what a click hits.
                s.stop.transform.SetParent(s.stopGroup.transform, false);
                s.stop.tag = "MapStop";
                // A 2D circle collider of radius 20 gives the stop its clickable area, centred on
                // the stop itself.
                s.stop.gameObject.AddComponent<CircleCollider2D>().radius = 20;
                // Clouds gets one blank 4×4 sprite with its pivot at the centre, so its image list
                // holds one entry.
                s.Clouds.CloudImages = new[] { Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f)) };
            });
            Build.Prefab<Cloud>("Prefabs/Map/Cloud", c => c.gameObject.AddComponent<SpriteRenderer>());
        }

        private static void Map()
        {
            Camera camera = Build.Camera();
            Build.Root<Scorched.UI.QuickNote>("QuickNote");
            // This is built before the GestureManager, so map is already assigned when the lambda
            // below uses it.
            MapController map = Build.Root<MapController>("MapController");
            Build.Root<GestureManager>("GestureManager", g =>
            {
                g.Camera = camera;
                (g.OnClick, g.OnDoubleClick, g.OnLongClick) = (new GestureClickEvent(), new GestureClickEvent(), new GestureClickEvent());
                (g.OnPan, g.OnKeyboardPan) = (new GesturePanEvent(), new GestureKeyboardPanEvent());
                // Only click, pan and keyboard pan reach the map; the double and long click events
                // get no listener here.
                g.OnClick.AddListener(map.OnClick);
                g.OnPan.AddListener(map.OnPanning);
                g.OnKeyboardPan.AddListener(map.OnKeyboardPanning);
            });
        }
    }
}
