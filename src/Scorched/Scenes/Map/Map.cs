/*
 * Keeps a sliding window of SliceCount map slices, one per mission level, laid out left to right
 * in level order, and pans the main camera across them. As the camera nears an end of the window,
 * Panning recycles the slice at the far end through the object pool and spawns the next level's
 * slice at the near end. It also enables and places MapTank whenever the slice for the current
 * level enters or leaves the window. InitMap builds the first window around the current level,
 * centres it through Panning and starts the tank, and TearOffSlices must run before InitMap is
 * called again.
 */
using UnityEngine;
using System.Collections.Generic;
using CyviLin.Util;
using Scorched.Core;

namespace Scorched.Scenes.Map
{
	public class Map : MonoBehaviour 
	{
		public const int SliceCount = 10;

		public MapTank MapTank;
		/// <summary>
		/// Always ordered by level index, with index 0 at the left, and holds SliceCount entries
		/// once InitMap has run.
		/// </summary>
		private List<MapSlice> slices = new List<MapSlice>();

		public int LineLength = 20;
		public int SpaceLength = 20;
		private Sprite[] sliceImages;

		/// <summary>
		/// Half the visible world width, used to compare the camera's edges with slice edges.
		/// </summary>
		private float cameraHalfWidth;

		private void Awake ()
		{
			this.sliceImages = Resources.LoadAll<Sprite>("Images/missionmap");
			this.cameraHalfWidth = Camera.main.orthographicSize * Camera.main.aspect;
		}

		public Sprite GetSliceImage(int index)
		{
			// The modulo repeats the loaded images when there are more levels than images.
			return this.sliceImages[index % sliceImages.Length];
		}

		/// <summary>
		/// A positive delta moves the camera left, toward lower levels, and a negative one moves it
		/// right; the camera is moved only after the window has been extended or the position
		/// clamped.
		/// </summary>
		public void Panning(float delta)
		{
			Mission mission = Session.Instance.ActiveMission;

			Vector3 newCameraPos = Camera.main.transform.position;
			newCameraPos.x -= delta;

			if (delta >= 0)
			{
				float halfWidth = this.slices[0].slice.bounds.size.x / 2.0f;
				// At level 0 there is nothing more to load, so the camera's left edge is held at
				// the first slice's left edge.
				if (this.slices[0].Level.Index == 0)
				{
					if (newCameraPos.x - this.cameraHalfWidth <= this.slices[0].transform.position.x - halfWidth)
					{
						newCameraPos.x = this.slices[0].transform.position.x - halfWidth + this.cameraHalfWidth;
					}
				}
				else
				{
					// Loops because one large pan can uncover more than one slice; each pass
					// shifts the window one level left and is checked against the new first slice.
					while (newCameraPos.x - this.cameraHalfWidth < this.slices[0].transform.position.x + halfWidth)
					{
						int sliceIndex = this.slices[0].Level.Index - 1;
						if (sliceIndex < 0)
						{
							break;
						}

						// The rightmost slice drops out of the window; if it held the current
						// level, the tank is hidden along with it.
						ObjectPool.Instance.Recycle (this.slices [SliceCount - 1].gameObject);
						if (this.slices[SliceCount - 1].Level.Index == mission.LevelIndex)
						{
							this.MapTank.Enable = false;
						}

						MapSlice newSlice = ObjectPool.Instance.Spawn<MapSlice> ("MapSlice", this.transform);
						newSlice.Init (this, mission.LevelData [sliceIndex]);
						// Placed so that its right edge touches the old first slice's left edge.
						newSlice.transform.position = new Vector3 (this.slices [0].transform.position.x - this.slices [0].slice.bounds.size.x / 2.0f - newSlice.slice.bounds.size.x / 2.0f, 0, 0);
						this.slices.RemoveAt (SliceCount - 1);
						this.slices.Insert (0, newSlice);

						// The path is drawn on the right-hand slice of each pair, from the left
						// neighbour's stop to its own; the call does nothing if that slice has
						// already drawn one.
						this.slices [1].DrawPath (newSlice);
						
						if (newSlice.Level.Index == mission.LevelIndex)
						{
							this.MapTank.Enable = true;
							this.MapTank.SetPosition(newSlice.GetStopPosition());
						}
					}
				}
			}

			if (delta < 0)
			{
				float halfWidth = this.slices[SliceCount - 1].slice.bounds.size.x / 2.0f;
				// Scrolling right stops at the last level, or at the fully clouded slice
				// SliceCount levels past the top available level.
				if (this.slices[SliceCount - 1].Level.Index == mission.LevelCount - 1 || this.slices[SliceCount - 1].Level.Index == mission.TopAvailableLevel + SliceCount)
				{
					if (newCameraPos.x + this.cameraHalfWidth >= this.slices[SliceCount - 1].transform.position.x + halfWidth)
					{
						newCameraPos.x = this.slices[SliceCount - 1].transform.position.x + halfWidth - this.cameraHalfWidth;
					}
				}
				else
				{
					while (newCameraPos.x + this.cameraHalfWidth > this.slices[SliceCount - 1].transform.position.x - halfWidth)
					{
						int sliceIndex = this.slices[SliceCount - 1].Level.Index + 1;
						if (sliceIndex > mission.LevelCount - 1)
						{
							break;
						}

						ObjectPool.Instance.Recycle (this.slices [0].gameObject);
						if (this.slices[0].Level.Index == mission.LevelIndex)
						{
							this.MapTank.Enable = false;
						}

						MapSlice newSlice = ObjectPool.Instance.Spawn<MapSlice> ("MapSlice", this.transform);
						newSlice.Init (this, mission.LevelData [sliceIndex]);
						newSlice.transform.position = new Vector3 (this.slices [SliceCount - 1].transform.position.x + this.slices [SliceCount - 1].slice.bounds.size.x / 2.0f + newSlice.slice.bounds.size.x / 2.0f, 0, 0);
						this.slices.RemoveAt (0);
						this.slices.Add (newSlice);

						// The new slice is the right-hand one of the pair, so it draws the path
						// from the previous last slice.
						newSlice.DrawPath (this.slices [this.slices.Count - 2]);

						if (newSlice.Level.Index == mission.LevelIndex)
						{
							this.MapTank.Enable = true;
							this.MapTank.SetPosition(newSlice.GetStopPosition());
						}
					}
				}
			}

			Camera.main.transform.position = newCameraPos;
		}
		
		public void InitMap()
		{
			Mission mission = Session.Instance.ActiveMission;

			// A pending score update runs once here and is then cleared to -1.
			if (Session.Instance.MapScoreUpdate >= 0)
			{
				Scorched.Communication.ScoreBoard.Instance.UpdateLevelScore(Session.Instance.MapScoreUpdate, Scorched.Core.Data.Defaults.Get<int> ("Defaults.LevelScoresSize"));
				Session.Instance.MapScoreUpdate = -1;
			}

			int firstIndex = 0;
			float x = 0;
			// With 30 levels: current level 27 gives slices 20 to 29, level 12 gives 7 to 16, and
			// level 6 gives 0 to 9.
			if (mission.LevelIndex >= mission.LevelCount - SliceCount / 2) {
				firstIndex = mission.LevelCount - SliceCount;
			} else if (mission.LevelIndex > SliceCount - 1) {
				firstIndex = mission.LevelIndex - SliceCount / 2;
			}

			int centeredSliceIndex = 0;

			for (int index = firstIndex; index <= firstIndex + SliceCount - 1; ++index)
			{
				MapSlice newSlice = ObjectPool.Instance.Spawn<MapSlice> ("MapSlice", this.transform);
				newSlice.Init (this, mission.LevelData [index]);
				this.slices.Add (newSlice);

				// The first slice stays at x 0; each later centre is moved on by the new slice's
				// width, which places equal-width slices edge to edge.
				if (this.slices.Count != 1)
				{
					x += newSlice.slice.bounds.size.x;
				}

				newSlice.transform.position = new Vector3(x, 0, 0);

				if (this.slices.Count != 1)
				{
					newSlice.DrawPath(this.slices[this.slices.Count - 2]);
				}

				if (newSlice.Level.Index == mission.LevelIndex)
				{
					centeredSliceIndex = this.slices.Count - 1;
				}
			}

			// Center game slice
			MapSlice centeredSlice = this.slices[centeredSliceIndex];
			// If the current stop lies past the right edge of the view, the sign is flipped so
			// that Panning moves the camera right toward it, loading slices as needed.
			float deltaToCenter = centeredSlice.GetStopPosition().x;
			if (deltaToCenter > this.cameraHalfWidth)
			{
				deltaToCenter *= -1;
			}
			this.Panning(deltaToCenter);

			// Panning may have recycled and inserted slices, so the current slice's index is
			// looked up again.
			centeredSliceIndex = this.slices.IndexOf(centeredSlice);
			this.MapTank.Enable = true;
			switch (Session.Instance.MapTankStatus)
			{
				case Session.MapTankMove.STATIONARY:
					this.MapTank.SetPosition (this.slices [centeredSliceIndex].GetStopPosition());
					break;
				case Session.MapTankMove.FORWARD:
					// Going forward, the tank drives from the previous slice's stop to the current
					// one; going backward, it uses the curve from the current stop to the next
					// slice's stop, run in reverse.
					this.MapTank.MoveTo(
						this.slices [centeredSliceIndex].CollectCtrlPoints (this.slices [centeredSliceIndex - 1]),
						this.slices [centeredSliceIndex].GetStopPosition().x);
					break;
				case Session.MapTankMove.BACKWARD:
					this.MapTank.MoveTo (
						this.slices [centeredSliceIndex + 1].CollectCtrlPoints (this.slices [centeredSliceIndex]),
						this.slices [centeredSliceIndex + 1].GetStopPosition().x);
					break;
			}
			
		}
		
		public void TearOffSlices ()
		{
			foreach (MapSlice slice in this.slices)
			{
				// Clouds go back to the pool before their slice does.
				slice.Clouds.Deactivate();
				ObjectPool.Instance.Recycle (slice.gameObject);
			}
			this.slices = new List<MapSlice> ();

			// Only x and y are reset; z is kept.
			Vector3 cameraPos = Camera.main.transform.position;
			cameraPos.x = 0;
			cameraPos.y = 0;
			Camera.main.transform.position = cameraPos;
		}
	}
}
