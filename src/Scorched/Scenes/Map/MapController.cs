/*
 * Drives the mission map scene: registers the pool prefabs, builds the map through Map.InitMap,
 * and routes input to it. Drag and keyboard input pan the map, and a click either closes open
 * forms or hands a hit on a map stop to its MapSlice. Going back to the unit rebuilds every slice
 * from scratch.
 */
using UnityEngine;
using CyviLin.Util;
using Scorched.Core;
using Scorched.Communication;
using Scorched.Audio;
using Scorched.Scenes;
using Scorched.Scenes.Map;
using Scorched.UI;


namespace Scorched.Scenes.Map
{
	public class MapController : SceneController
	{
		public Scorched.Scenes.Map.Map Map;

		public override void InitScene()
		{

		}

		public override void SelfInitScene()
		{
			// When the scene starts on its own, the default career mission becomes the active one.
			Session.Instance.ActiveMission = CareerMission.Default;
		}

		public override void RefreshScene()
		{
		}

		public override void StartScene()
		{
		    Events.OpenScene("Map");
			// The prefabs must be registered before InitMap spawns "MapSlice" and "Cloud" objects
			// from the pool.
			IntroducePrefabs();
			this.Map.InitMap();

            QuickNote.Instance.ShowNote("Map.SelectBattle", 0);
		}

		private static void IntroducePrefabs()
		{
			ObjectPool.Instance.Introduce("Prefabs/Map/MapSlice", 0);
			ObjectPool.Instance.Introduce("Prefabs/Map/Cloud", 0);
		}

		#region UI Functions
		public void OnBackToHangar()
		{
			AudioController.Instance.PlaySound(Sound.click, 0f);
			SceneController.Base.LoadScene(Scene.Hangar, null);
		}

		public void OnBackToUnit()
		{
			AudioController.Instance.PlaySound(Sound.click, 0f);
			this.Map.TearOffSlices();
			// Tearing the slices off first resets the camera, so InitMap lays them out and centres
			// them again from x 0.
			this.Map.InitMap();
		}
		public void OnPanning(int buttonId, Vector3 position, Vector3 delta)
		{
			this.Map.Panning(delta.x);
		}
		public void OnKeyboardPanning(Vector3 delta)
		{
			// The keyboard delta is negated, so that it pans in the opposite direction to a drag
			// with the same delta.
			this.Map.Panning(-delta.x);
		}
		public void OnClick(int button, Vector3 position)
		{
		    if (this.IsAnyFormActive)
		    {
                RaycastHit2D hit = this.RaycastForCollider(position, "Form");
                // A click on a form stays with it; a click outside every form closes them, but the
                // click still goes on to hit a map stop.
                if (hit == default(RaycastHit2D))
		        {
                    this.CloseAllForm();
		        }
                else
                    return;
		    }

			RaycastHit2D stopHit = this.RaycastForAllCollider(position, "MapStop");
			if (stopHit != default(RaycastHit2D))
			{
				// Stop colliders are children of a slice, so the slice is found by searching up
				// from the hit object.
				MapSlice slice = stopHit.collider.gameObject.GetComponentInParent<MapSlice>();
				if (slice != null)
				{
					slice.OnStop();
				}
			}
		}
		#endregion
	}
}
