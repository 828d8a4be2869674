/*
 * Renders one level of the mission map, covering its background, stop marker, stars, rank, top
 * scorers, clouds and a dashed path from the previous level's stop. Init must run first each time
 * the slice is taken from the pool, because it resets the path and moves the stop group to the
 * level's stop position. DrawPath and CollectCtrlPoints build a four-point cubic Bezier from the
 * left neighbour's stop to this stop, in the path texture's pixel space. The three levels just
 * past the top available level plus SliceCount are faded and clouded, and their stops ignore
 * clicks.
 */
using UnityEngine;
using System.Collections.Generic;
using Scorched.Core;
using Scorched.Core.Battle;
using CyviLin.Util;
using Scorched.Communication;
using Scorched.Core.Evaluate;
using Scorched.Core.Player;
using Scorched.Audio;
using Scorched.UI;

namespace Scorched.Scenes.Map
{
	public class MapSlice : MonoBehaviour 
	{
		public SpriteRenderer slice;
		public CloudController Clouds;
		public GameObject stopGroup;
		public SpriteRenderer stop;
		public SpriteRenderer star1;
		public SpriteRenderer star2;
		public SpriteRenderer star3;
		public SpriteRenderer rank;
		public SpriteRenderer battleType;
		public SpriteRenderer challenge;
		public SpriteRenderer path;
		public TopScorers TopScorers;
		/// <summary>
		/// Owned by this slice: it is destroyed together with its sprite before DrawPath makes a
		/// replacement.
		/// </summary>
		private Texture2D pathTexture;

		public LevelData Level { get; set; }
		private Scorched.Scenes.Map.Map Map { get; set; }
		
		public void Init(Scorched.Scenes.Map.Map map, LevelData level)
		{
			this.Map = map;
			this.Level = level;

			// Turning the path off lets DrawPath draw again after the slice has been reused from
			// the pool.
			this.path.enabled = false;

			this.slice.sprite = this.Map.GetSliceImage(level.Index);
			this.challenge.sprite = Session.Instance.ActiveMission.GetChallengeOf(level.Index).Sprite();
			this.battleType.sprite = AutoLevelMission.GetOrder(level.Rank, Session.Instance.ActiveMission.Seeds[level.Index]).Sprite();

			if (level.Promoting)
			{
				this.rank.enabled = true;
				this.rank.sprite = level.Rank.Sprite();
				this.stop.transform.localScale = new Vector3(1.3f, 1.3f, 1);

				Vector3 pos = rank.transform.localPosition;
				// Ranks numbered above 5 lift the rank badge to y 1.8.
				pos.y = (int)level.Rank > 5 ? 1.8f : 0.0f;
				this.rank.transform.localPosition = pos;
			}
			else
			{
				this.rank.enabled = false;
				this.stop.transform.localScale = new Vector3(1, 1, 1);
			}


			Vector3 path_position = path.transform.localPosition;
			// The path texture is anchored at the slice's bottom edge.
			path_position.y = -this.slice.bounds.size.y / 2.0f; 
			path.transform.localPosition = path_position;

			Vector3 stop_position = this.stopGroup.transform.localPosition;
			stop_position.x = this.Level.StopPosition.x;
			stop_position.y = this.Level.StopPosition.y;
			this.stopGroup.transform.localPosition = stop_position;

			this.stop.color = this.Level.Available ? new Color32(253, 197, 76, 255) : new Color32(255, 255, 255, 180);

			if (!this.Level.Accomplished)
			{
				this.star1.enabled = false;
				this.star2.enabled = false;
				this.star3.enabled = false;
			}
			else
			{
				this.star1.enabled = true;
				this.star2.enabled = true;
				this.star3.enabled = true;
				// Stars fill in the order first, third, middle: StarCount 2 lights star1 and
				// star3, and the middle star needs 3.
				this.star1.sprite = Resources.Load<Sprite> (this.Level.StarCount >= 1 ? "Images/mapstar_1" : "Images/mapstar_0");
				this.star2.sprite = Resources.Load<Sprite> (this.Level.StarCount >= 3 ? "Images/mapstar_1" : "Images/mapstar_0");
				this.star3.sprite = Resources.Load<Sprite> (this.Level.StarCount >= 2 ? "Images/mapstar_1" : "Images/mapstar_0");
			}

			if (ScoreBoard.Instance.LevelScoresAvailable)
			{
				this.TopScorers.Init(ScoreBoard.Instance.GetLevelScores(level.Index));
			}
			else
			{
				this.TopScorers.gameObject.SetActive(false);
			}


			ControlSliceTransparency();
		}

		private void ControlSliceTransparency()
		{
			// With top available level 5 and SliceCount 10, level 15 gets alpha 0.25 and full
			// cloud, level 14 gets 0.45 and 70, level 13 gets 0.6 and 55, and every other level is
			// opaque with the background at 0.61 and no clouds. Activate keeps existing clouds, so
			// a repeated call does not change their coverage.
			if (this.Level.Index == Scorched.Core.Session.Instance.ActiveMission.TopAvailableLevel + Scorched.Scenes.Map.Map.SliceCount)
			{
				SetSliceTransparency(0.25f, -1);
				this.Clouds.Activate(100);
			}
			else if (this.Level.Index == Scorched.Core.Session.Instance.ActiveMission.TopAvailableLevel + Scorched.Scenes.Map.Map.SliceCount - 1)
			{
				SetSliceTransparency(0.45f, -1);
				this.Clouds.Activate(70);
			}
			else if (this.Level.Index == Scorched.Core.Session.Instance.ActiveMission.TopAvailableLevel + Scorched.Scenes.Map.Map.SliceCount - 2)
			{
				SetSliceTransparency(0.6f, -1);
				this.Clouds.Activate(55);
			}
			else 
			{
				SetSliceTransparency(1f, 0.61f);
				this.Clouds.Deactivate();
			}
		}

		/// <summary>
		/// Clouds are skipped so that they stay opaque. A negative specBackground leaves the
		/// background at the common alpha, and InfoBlock is scaled by 125/255, so 0.6 gives about
		/// 0.29.
		/// </summary>
		private void SetSliceTransparency(float transparency, float specBackground = -1)
		{
			SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>();
			foreach (SpriteRenderer renderer in renderers)
			{
				if (renderer.gameObject.name == "Cloud")
					continue;

				var color = renderer.color;

				if (specBackground >= 0 && renderer.gameObject.name == "Background")
				{
					color.a = specBackground;
				}
				else if (renderer.gameObject.name == "InfoBlock")
				{
					color.a = transparency * 125 / 255;
				}
				else
				{
					color.a = transparency;
				}

				renderer.color = color;
			}

			TextMesh[] texts = GetComponentsInChildren<TextMesh>();
			foreach (TextMesh textMesh in texts)
			{
				var color = textMesh.color;
				color.a = transparency;
				textMesh.color = color;
			}
		}

		/// <summary>
		/// Returns the left slice's stop and control point, then this slice's reflected control
		/// point and stop: four points in path-texture pixels. Zero height or width is taken from
		/// the slice height and from the horizontal distance between the two stops.
		/// </summary>
		public List<IntVector2> CollectCtrlPoints(MapSlice leftSlice, int height = 0, int width = 0)
		{
			if (height == 0)
			{
				height = (int)this.slice.bounds.size.y;
			}
			if (width == 0)
			{
				width = (int)this.stopGroup.transform.position.x - leftSlice.GetStopPosition().x;
			}

			List<IntVector2> ctrlPoints = leftSlice.GetLeftCtrlPoints(height);
			foreach(IntVector2 point in this.GetCtrlPoints (width, height))
			{
				ctrlPoints.Add(point);
			}
			return ctrlPoints;
		}

		/// <summary>
		/// Returns null without drawing if the path is already shown. Otherwise it returns the
		/// control points used.
		/// </summary>
		public List<IntVector2> DrawPath(MapSlice leftSlice)
		{
			if (this.path.enabled)
			{
				return null;
			}

			int width = (int)this.stopGroup.transform.position.x - leftSlice.GetStopPosition().x;
			int height = (int)this.slice.bounds.size.y;

			Vector3 path_position = path.transform.localPosition;
			// Shifts the texture's left edge to the left neighbour's stop, since the texture spans
			// the width from that stop to this one.
			path_position.x = this.stopGroup.transform.localPosition.x - width;
			path.transform.localPosition = path_position;

			this.path.enabled = true;
			// The previous path's texture and sprite are released before new ones are made.
			if (this.pathTexture != null)
			{
				Destroy(this.path.sprite);
				Destroy(this.pathTexture);
			}
			this.pathTexture = new Texture2D (width, height, TextureFormat.ARGB32, false);
			this.pathTexture.filterMode = FilterMode.Point;
			// At one pixel per unit with a bottom-left pivot, texture pixels map straight onto
			// world units from the path's position.
			this.path.sprite = Sprite.Create(this.pathTexture, new Rect(0.0f, 0.0f, width, height), new Vector2(0.0f, 0.0f), 1);
			TextureUtil.Clear(this.pathTexture);

			List<IntVector2> ctrlPoints = CollectCtrlPoints(leftSlice, height, width);

			List<IntVector2> points = Bezier.CalculateDrawingPoints(ctrlPoints, 10);

			// The helper is passed by ref, so its state carries across every segment of the curve.
			SpecLineHelper specLine = new SpecLineHelper(this.Map.LineLength, this.Map.SpaceLength);
			for (int i=0; i < points.Count - 1; ++i)
			{
				TextureUtil.DrawSpecLine(this.pathTexture, 
				                         points[i].x, points[i].y, 
				                         points[i + 1].x, points[i + 1].y,
				                         new Color32(150, 0, 0, 255), 8, ref specLine);
			}

			this.pathTexture.Apply();
			// Runs again so that the newly enabled path renderer takes the slice's current alpha.
			ControlSliceTransparency();

			return ctrlPoints;
		}
		
		private List<IntVector2> GetCtrlPoints(int width, int height)
		{
			List<IntVector2> points = new List<IntVector2>();

			// Shifts x so that this stop lands at x = width, the texture's right edge. For
			// example, width 300 with a stop at local x 40 gives deltaX 260. Y is flipped around
			// half the height.
			int deltaX = width - (int)this.stopGroup.transform.localPosition.x;
			int half_height = height / 2;

			// The control point is mirrored through the stop, so the incoming tangent is the
			// mirror of the level's own control point.
			Vector3 reflection = Bezier.PointReflection(this.stopGroup.transform.localPosition, this.Level.ControlPoint);
			points.Add(new IntVector2(deltaX + (int)reflection.x, half_height - (int)reflection.y));
			points.Add(new IntVector2(deltaX + (int)this.stopGroup.transform.localPosition.x, half_height - (int)this.stopGroup.transform.localPosition.y));

			return points;
		}

		private List<IntVector2> GetLeftCtrlPoints(int height)
		{
			List<IntVector2> points = new List<IntVector2>();

			// Shifts x so that this stop lands at x 0, the texture's left edge, with its control
			// point keeping the same offset from it.
			int deltaX = (int)this.stopGroup.transform.localPosition.x;
			int half_height = height / 2;

			points.Add(new IntVector2((int)this.stopGroup.transform.localPosition.x - deltaX, half_height - (int)this.stopGroup.transform.localPosition.y));
			points.Add(new IntVector2((int)this.Level.ControlPoint.x - deltaX, half_height - (int)this.Level.ControlPoint.y));
			
			return points;
		}

		public IntVector2 GetStopPosition()
		{
			// The world position is truncated to whole units.
			return new IntVector2()
			{
				x = (int)this.stopGroup.transform.position.x,
				y = (int)this.stopGroup.transform.position.y
			};
		}

		public void OnStop()
		{
			// The three faded, clouded slices ignore clicks without showing any message.
			if (this.Level.Index >= Scorched.Core.Session.Instance.ActiveMission.TopAvailableLevel + Scorched.Scenes.Map.Map.SliceCount - 2)
				return;
			
			if (!this.Level.Available)
			{
				QuickNote.Instance.ShowError("Map.BattleNotAvailable");
				return;
			}

			AudioController.Instance.PlaySound(Sound.click, 0f);

			var mission = Session.Instance.ActiveMission;
			// The direction is stored in the session so that Map.InitMap can animate the tank when
			// the map is built again.
			if (mission.LevelIndex < this.Level.Index)
			{
				Session.Instance.MapTankStatus = Session.MapTankMove.FORWARD;
			}
			else if (mission.LevelIndex > this.Level.Index)
			{
				Session.Instance.MapTankStatus = Session.MapTankMove.BACKWARD;
			}
			else
			{
				Session.Instance.MapTankStatus = Session.MapTankMove.STATIONARY;
			}

			mission.LevelIndex = this.Level.Index;
			SceneController.Base.LoadScene(Scene.Battle, null);
		}
	}
}
