using System;
using System.Collections.Generic;
using Scorched.Communication;
using Scorched.Core;
using Scorched.Core.Battle;
using Scorched.UI;
using Scorched.Units;
using Scorched.Units.Armament;
using Scorched.Units.AI;
using Scorched.Audio;
using UnityEngine;
using CyviLin.Util;

namespace Scorched.Scenes.Battle {

  /// <summary>
  /// Destructible ground held as one point-filtered texture plus per-column heights; shots carve
  /// circles, loose columns settle over later frames, and the edge collider follows the heights.
  /// </summary>
  public class Ground : MonoBehaviour, HitTarget 
  {
    // The ground structure is an array of x columns of pixels (color or Color.clear)
    // These pixel columns have a height representing the ground level at the given column,
    // as referenced to a 2D array of y rows. So basically, two arrays represent the ground:
    // colHeights, an array of ints (the heights), colored, an array of arrays (of colors)

    const int ColliderPointFrequency = 3;       // To keep the collider optimized by avoiding
                                                // too many collider points, only every third
                                                // pixel column gets a collider point

    private int uid;
    /// <summary>
    /// Pending landslide ranges; several can run at once and each is dropped once a pass moves
    /// nothing.
    /// </summary>
    private List<MaintenanceInfo> maintenances;
    const float maintenanceFrequency = 0.005f;
    float lastMaintenance;
    public OverviewPane OverviewPane;
                                                
    void Init_Control() 
    {
      uid = SceneController.GetNextUid;
      maintenances = new List<MaintenanceInfo>();
    }

    /// <summary>
    /// Updates the ground heights of the columns between begin and end,
    /// the height being the first non-transparent pixel from the top
    /// </summary>
    private void UpdateGroundHeights(bool initial, int begin, int end, int starty = 0) {
      // Each column's search starts from the previous column's height, so neighbouring columns are
      // found near one another.
      int nextHeight = starty;
      for (int i = begin; i < end; i++) {
        // A clear bottom pixel means the column has no ground, so its height is zero.
        if (!initial && texture.GetPixel(i, 0) == Color.clear) {
          colHeights[i] = 0;
        }
        else {
          if (initial) {
            // Initial generation searches only 25 rows either way of the previous height, which is
            // enough for the thin curve line.
            nextHeight = GetNextHeight(i, nextHeight, 25);
          } else {
            // After terrain changes a column can be much taller or shorter, so the search may
            // cover the full 700 rows.
            nextHeight = GetNextHeightReal(i, nextHeight, Config.MaintainedGameAreaHeight);
          }
          colHeights[i] = nextHeight;
        }
      }
    }

    /// <summary>
    /// Returns the top solid row of column x. If starty is solid it climbs to the last solid row
    /// under a gap; if starty is clear it descends to the first solid row. Falls back to starty
    /// when nothing is found within max steps.
    /// </summary>
    private int GetNextHeightReal(int x, int starty, int max) {
      bool useUpside = true;
      if (texture.GetPixel(x, starty) == Color.clear) {
        useUpside = false;
      }

      int step = -1;
      int stop = 0;   // Upside
      if (useUpside) {
        step = 1;
        stop = texture.height - 1;
      }

      int found = -1;
      int h = starty;
      // The loop ends before testing stop itself, so the top or bottom row is never returned as
      // found.
      while (h != stop) {
        if (texture.GetPixel(x, h) == Color.clear) {
          if (useUpside) {
            found = h - 1;
            break;
          }
        } else if (!useUpside) {
          found = h;
          break;
        }

        // Post-decrement allows max + 2 iterations before giving up.
        if ((max--) < 0) {
          break;
        }
        h += step;
      } // for

      if (found == -1) {
        found = starty;
      }

      return found;
    }

    /// <summary>
    /// Searches outward from starty, alternating up and down, for the nearest non-clear pixel
    /// within max steps; returns -1 if carryon is false and nothing is found.
    /// </summary>
    private int GetNextHeight(int x, int starty, int max, bool carryon = true) {
      int i = 0;
      // The pixels are top-down, so we start at the bottom of the texture
      // and go up/down

      int found = -1;
      for (int n = max; found == -1 && n > 0; n--) {
        if (starty + i <= texture.height && texture.GetPixel(x, starty + i) != Color.clear) {
          found = starty + i;
        } else if (starty - i >= 0 && texture.GetPixel(x, starty - i) != Color.clear) {
          found = starty - i;
        }
        i++;
      }

      // If we haven't found a non-clear pixel, let's
      // go to the next row

      if (found == -1 && carryon) {
        // Looks one column right without further recursion; an empty neighbour gives height 0,
        // otherwise the column keeps starty.
        int nextPixel = GetNextHeight(x + 1, starty, max, false);
        if (nextPixel == -1) {
          found = 0;
        } else {
          found = starty;
        }
      }

      return found;
    }

    private void UpdateEdgeCollider() {
      EdgeCollider2D collider = GetComponent<EdgeCollider2D>();
      List<Vector2> colliderPoints = new List<Vector2>();

      // This first point only seeds the left edge and is overwritten below, so the real column 0
      // point follows from the loop.
      CalculateColliderPoint(colliderPoints, 0);

      // Pushes the left end 100 units past the texture so objects cannot slip off the edge.
      colliderPoints[0] = new Vector2 (-100, colliderPoints[0].y);
      for (int i = 0; i < texture.width; i += ColliderPointFrequency) {
        CalculateColliderPoint(colliderPoints, i);
      }
      CalculateColliderPoint(colliderPoints, texture.width - 1);
      // Mirrors the left extension 100 units past the right edge at the last point's height.
      colliderPoints.Add(new Vector2(texture.width + 100, colliderPoints[colliderPoints.Count - 1].y));

      collider.points = colliderPoints.ToArray();
    }

    private void CalculateColliderPoint(List<Vector2> colliderPoints, int x) {
      int y = colHeights[x];
      // Empty columns drop the collider below the dashboard so things fall through holes instead
      // of resting at y = 0.
      if (y == 0) {
        y = - (int)Dashboard.Height;
      }

      colliderPoints.Add(new Vector2(x, y));
    }

    void Update_Control() 
    {
      // We need to do some readjusting after movement
      if (maintenances.Count == 0) {
        return;
      }

      // Don't overload. We have to detect all movement in a certain time
      // Sometimes when we delete a chunk of sand, other chunks can be affected
      // The user sees a delay too, but this provides better precision.
      if (Time.time - lastMaintenance > maintenanceFrequency) {
        // Walks backwards so RemoveAt does not shift entries still to be visited.
        for (int i = maintenances.Count - 1; i >= 0; i--) {
          Maintenance(maintenances[i]);

          if (maintenances[i].done) {
            maintenances.RemoveAt(i);
          }
        }

        lastMaintenance = Time.time;
      }
    }

    /// <summary>
    /// Queues a landslide over columns [begin, end), swapped into order and clamped to the texture
    /// width, and resets their cached bottoms so settling rescans from row 0.
    /// </summary>
    public void Maintain(int begin, int end) {
      // Sets the ground in order to allow the sand to drop
      // by overwriting the cached bottom
      // As it takes some time for the movement to complete
      // we run an async check on the change during the movement

      MaintenanceInfo maintenance = new MaintenanceInfo();
      maintenance.done = false;
      if (begin < end) {
        maintenance.begin = begin;
        maintenance.end = end;
      } else {
        maintenance.begin = end;
        maintenance.end = begin;
      }

      if (maintenance.begin < 0) {
        maintenance.begin = 0;
      }
      if (maintenance.end > texture.width) {
        maintenance.end = texture.width;
      }

      for (int i = maintenance.begin; i < maintenance.end; i++) {
        colBottoms[i] = 0;
      }

      // This is the only place we re calling
      // a landslide
      maintenance.landslideHandle = AudioController.Instance.PlayTimescaleDependantSound(Sound.landslide, 0);

      maintenances.Add(maintenance);
    }

    /// <summary>
    /// One settling pass: per column, finds the first gap and slides everything above it down by at
    /// most 2 rows. Ranges stay pending while any column still moves.
    /// </summary>
    private void Maintenance(MaintenanceInfo info) {

      info.done = true;
      for (int x = info.begin; x < info.end; x++) {
        int y;
        // texture.height marks a column that has already settled.
        if (colBottoms[x] == texture.height) {
          // This colBottom is reset in Maintain(x,y)
          continue;
        }

        int freeStart = -1;
        for (y = colBottoms[x]; y < texture.height; y++) {
          if (texture.GetPixel(x, y) == Color.clear) {
            if (freeStart == -1) {
              freeStart = y;
            }
          } else if (freeStart != -1) {

            // we have reached a non-empty pixel without
            // a clear pixel, so we can move the void
            break;
          }
        }

        if (freeStart != -1) {
          // y is the first solid row above the gap, or texture.height if the gap runs to the top,
          // in which case the copy is empty.
          Color[] gcolors = texture.GetPixels(x, y, 1, texture.height - y);
          
          // We are causing sometimes cracks in the ground
          // We can neutralize this by keeping the offset
          
          if (y - freeStart > 2) {
            // Drops at most 2 rows per pass, so a 10-row gap needs five passes and the fall looks
            // gradual.
            texture.SetPixels(x, y - 2, 1, gcolors.Length, gcolors);
          } else {
            texture.SetPixels(x, y - (y - freeStart), 1, gcolors.Length, gcolors);
          }
          // Remembering the gap start lets the next pass resume there instead of rescanning from
          // the bottom.
          colBottoms[x] = freeStart;
          info.done = false;

          // If we have moved sand, it's possible
          // there are further pixels that can be moved
          // later on; this is checked in next iteration
          // if we reached the end (y == texture.height)
          if (y == texture.height) {
            // Move to the end, where we will break
            colBottoms[x] = texture.height;
          }
        } else {
          colBottoms[x] = texture.height;
        }
      } // endfor x

      // This notifies that the texture is ready
      texture.Apply();

      // The following stuff is done after the landslide has
      // finished
      if (info.done) {
        // Starting the height search from column begin's old height keeps it near the surface,
        // unless there is no ground there to start from.
        if (info.begin == 0 || colHeights[info.begin] == 0) {
          this.UpdateGroundHeights(false, info.begin, info.end, 0);
        } else {
          this.UpdateGroundHeights(false, info.begin, info.end, colHeights[info.begin]);
        }

        this.UpdateEdgeCollider();
        if (info.landslideHandle.Player != null) {
          info.landslideHandle.Player.FadeOut(1.0f);
        }

      }
    }

    public float GetDistance(Projectile projectile) {
      Vector3 pos = projectile.transform.localPosition;
      // Distance is measured in whole pixels: for example a projectile at y = 130.7 over ground
      // height 120 gives 10.
      return (int)pos.y - this.GetHeightAt((int)pos.x);
    }

    public int GetUid() {
      return this.uid;
    }

    public void Hit(Unit unit, Projectile projectile, float effectiveness) {
      // Crater radius is half the rounded effective power; for example power 40 at effectiveness
      // 0.5 gives 20 / 2 = 10 pixels.
      int scale = (int)Mathf.Round(
        projectile.GetPower() * effectiveness) / 2;

      Vector3 pos = projectile.transform.localPosition;

      // No explosion on lame hits
      if (effectiveness > 0.50f) {
        // Apply little explosion
        Explosion explosion = ObjectPool.Instance.Spawn<Explosion>("Explosion", transform);
        explosion.transform.localPosition = pos;
        explosion.Ignition(this.GetColorAt((int)pos.x));
      }

      // The texture pos is top-left
      TextureUtil.DrawFilledCircle(texture, (int)pos.x, texture.height - (int)pos.y, scale, Color.clear);
      
      // This causes the explosion to be colored up for this frame
      texture.Apply();

      // Settles a band 2 columns wider than the crater on each side so the rims can slide too.
      this.Maintain((int)pos.x - scale - 2, (int)pos.x + scale + 2);

      unit.NotifyStrategy(Notification.HitGround, projectile.transform.localPosition);
    }

    public static Ground Instance { get; set;}
    public int Width { get { return texture.width; } }
    public int Height { get { return texture.height; } }

    private Texture2D texture;
    private int[] colBottoms;
    private int[] colHeights;
    private Color[] nullColor; // For *colored clearing
    private GroundDef definition;

    void Awake() {
      Instance = this;
    }

    /// <summary>
    /// Sets up a texture 1000 per width unit wide and 700 high, anchored bottom-left so pixel rows
    /// match world heights, then generates the terrain and control state.
    /// </summary>
    public void InitGround(GroundDef def) {
      definition = def;

      // Height is 700 for all cases
      int width = (int)(Config.MaintainedGameAreaBaseWidth * definition.Width);
      // Initialize overview camera
      OverviewCamera overview = Core.SceneController.Instance<BattleSceneController>().OverviewCamera.gameObject.GetComponent<OverviewCamera>();
      overview.SetCamera(OverviewPane, width, Config.MaintainedGameAreaHeight);
      // Set basic ground info
      this.colBottoms = new int[width];
      this.colHeights = new int[width];

      // ""-ground column
      this.nullColor = new Color[Config.MaintainedGameAreaHeight];
      nullColor.Populate(Color.clear);

      // Start with empty texture
      this.texture = new Texture2D(width, Config.MaintainedGameAreaHeight,TextureFormat.ARGB32,false);
      this.texture.filterMode = FilterMode.Point;
      this.texture.wrapMode = TextureWrapMode.Clamp;
      this.GetComponent<SpriteRenderer>().sprite = Sprite.Create(
        this.texture, 
        new Rect(0.0f, 0.0f, width, Config.MaintainedGameAreaHeight), 
        new Vector2(0.0f,0.0f), 
        1.0f
      );

      Vector3 pos = this.transform.localPosition;
      // Centres the ground on the origin and lifts its bottom to the top of the dashboard.
      pos.x = - width / 2;
      pos.y = - (Camera.main.orthographicSize - Dashboard.Height);
      this.transform.localPosition = pos;

      // Generate it according to the ground type
      this.Generate(definition.Type);
      // Start main script
      this.Init_Control();
    }

    public void Generate(GroundType type) {
      switch (type) {
      case GroundType.Line:
        this.DrawLine();
        break;
      case GroundType.Bezier:
        this.CreateBezierCurve(false);
        break;
      case GroundType.BalancedBezier:
        this.CreateBezierCurve(true);
        break;
      case GroundType.Points:
        this.CreateFromPoints();
        break;
      default:
        Debug.LogError("Unknown ground type.");
        break;
      }

    }	

    void Update() {
      this.Update_Control();
    }

    /// <summary>
    /// Gets the color of the ground at specified x coordinate
    /// </summary>
    public Color GetColorAt(int x) {
      // Samples 5 rows under the surface so the colour comes from the fill and not from the edge;
      // returns black off the map or for very low columns.
      if (x < 0 || x >= texture.width || colHeights.Length <= x ||
        colHeights[x] - 5 < 0) {
        return Color.black;
      }

      // We can use GetPixels but need to be carefull
      // with lower left origin
      // However we only need one color so this simplified
      // func should be better
      return texture.GetPixel(x, colHeights[x] - 5);
    } // endfunc

    /// <summary>
    /// Gets the height at the specified x coordinate
    /// </summary>
    public int GetHeightAt(int x) {
      if (x < 0 || x >= texture.width) {
        return 0;
      }

      return colHeights[x];
    }

    /// <summary>
    /// Prepares the ground, deleting holes/hills
    /// so a base can be placed on it
    /// </summary>
    public void PrepareUnitBase(int xc, int height, int basewidth) {
      int begin = xc - basewidth / 2;
      if (begin < 0) {
        begin = 0;
      }
      int end = xc + basewidth / 2;
      if (end >= texture.width) {
        end = texture.width - 1;
      }

      // Erase color related stuff
      int beginHeight = colHeights[begin];
      int endHeight = colHeights[end];
      for (int x = begin; x < end; x++) {
        if (colHeights[x] == height) {
          continue;
        }

        if (colHeights[x] < height) {
          Color color = texture.GetPixel(x, colHeights[x] - 1);
          for (int y = colHeights[x]; y < height; y++) {
            texture.SetPixel(x, y, color);
          }
        } else {
          for (int y = height; y < colHeights[x]; y++) {
            texture.SetPixel(x, y, Color.clear);
          }
        }
      }

      // make a slope if not during base
      float slopeWidth = Math.Abs((begin - end) / 0.8f);
      if (beginHeight > endHeight) {
        Color color = texture.GetPixel(end, colHeights[end] - 1);
        for (int x = end; x < end + slopeWidth && x < texture.width; x++) {
          float aslope = (x - end) / slopeWidth;
          int diffHeight = (int)((beginHeight - endHeight) * aslope);
          diffHeight = (beginHeight - endHeight) - diffHeight;
          for (int y = colHeights[x]; y < colHeights[x] + diffHeight; y++) {
            texture.SetPixel(x, y, color);
          }
        }
        end = Math.Min(end + (int)slopeWidth, texture.width - 1);
      } else {
        // The left ramp is built from begin - slopeWidth; near the left edge only its part on the
        // map is drawn.
        int start = (int)(begin - slopeWidth), first = Math.Max(start, 0);
        Color color = texture.GetPixel(first, colHeights[first] - 1);
        for (int x = first; x < begin; x++) {
          float aslope = (x - start) / slopeWidth;
          int diffHeight = (int)((endHeight - beginHeight) * aslope);
          for (int y = colHeights[x]; y < colHeights[x] + diffHeight; y++) {
            texture.SetPixel(x, y, color);
          }
        }
        begin = Math.Max(begin - (int)slopeWidth, 0);
      }

      texture.Apply();
      if (begin == 0) {
        this.UpdateGroundHeights(false, begin, end, 0);
      } else {
        // Seeds the height search with the column left of the changed range.
        this.UpdateGroundHeights(false, begin, end, colHeights[begin - 1]);
      }
      this.UpdateEdgeCollider();
      this.PaintTerrain(begin, end);
      this.PaintOverlay(begin, end);
      texture.Apply();
    }

    //--------------------------------------------------
    // Ground generation and painting routines
    //--------------------------------------------------
    public List<IntVector2> ControlPoints { get; set; }

    public int ControlPointCount { 
      get { 
        return ControlPoints != null ? ControlPoints.Count : 0;
      }
    }

    private void DrawLine() {
      ControlPoints = new List<IntVector2>();
      int y = Rnd.Range(texture.height - definition.GroundLow,
                        definition.GroundHigh);
      ControlPoints.Add(new IntVector2(0, y));
      ControlPoints.Add(new IntVector2(20, y));
      int middle = texture.width / 2;
      ControlPoints.Add(new IntVector2(middle - 20, y));
      ControlPoints.Add(new IntVector2(middle, y));
      ControlPoints.Add(new IntVector2(middle + 20, y));
      ControlPoints.Add(new IntVector2(texture.width - 20, y));
      ControlPoints.Add(new IntVector2(texture.width, y));

      // The points we have created do not fill the bezier gap immediately,
      // so we can use a bezier approach here as well to create a straight
      // line
      DrawBezierCurve();
    }

    private void CreateBezierCurve(bool balanced) {
      ControlPoints = new List<IntVector2>();
      // Integer division first: for height 700 and InitialRange 10, hlimiter = 7 * 10 = 70.
      int hlimiter = (int)((texture.height / 100f)) * definition.InitialRange;
      int llimiter = texture.height - hlimiter;

      int lowLimit = texture.height - definition.GroundLow;
      int highLimit = definition.GroundHigh;
      int maxDelta = definition.MaxDelta;

      float amountOfPoints = (texture.width / 50f);

      // Adjusts the count towards a value that works in groups of three, matching the cubic
      // segment layout in the balanced branch.
      amountOfPoints -= (int)amountOfPoints % 3 - 1;
      amountOfPoints -= 1;

      float stepby = ((texture.width) / amountOfPoints);

      int y = Rnd.Range(llimiter, hlimiter);

      if (!balanced) {
        float acx = 0;
        while (acx <= texture.width) {
          ControlPoints.Add(new IntVector2((int)acx, y));
          // Each next y may move at most maxDelta from the last, clamped to GroundHigh and to
          // height - GroundLow.
          hlimiter = (y - maxDelta < highLimit ? highLimit : y - maxDelta);
          llimiter = (y + maxDelta > lowLimit ? lowLimit : y + maxDelta);
          y = Rnd.Range(llimiter, hlimiter);

          acx += stepby;
        }
      } else {
        int xstep = 0;
        IntVector2 last = IntVector2.zero;
        IntVector2 reflect = IntVector2.zero;
        float xacc = 0;
        while (xacc <= texture.width) {

          // Control points:
          // p0 <-- p1 p2 <-- p3 p4 p5 <-- (reflected p5) ...
          // 0 + 3n = start point
          // 1 + 3n = end point, reflection point of 2 + 3n
          // 2 + 3n = control point

          if (xstep != 1 && xstep % 3 == 1) {
            ControlPoints.Add(Bezier.PointReflection(last, reflect));
          } else if (xstep % 3 == 2) {
            reflect = new IntVector2((int)xacc, y);
            ControlPoints.Add(reflect);
          } else {
            last = new IntVector2((int)xacc, y);
            ControlPoints.Add(last);
          }

          hlimiter = (y - maxDelta < highLimit ? highLimit : y - maxDelta);
          llimiter = (y + maxDelta > lowLimit ? lowLimit : y + maxDelta);
          y = Rnd.Range(llimiter, hlimiter);
          xstep++;

          xacc += stepby;
        }
      }

      // Enforce rightmost area is filled after the possible deviation
      // of the "projectile" in CreateBezier
      ControlPoints[ControlPoints.Count - 1].x = texture.width;
      DrawBezierCurve();
    }

    private void CreateFromPoints() {
      ControlPoints = definition.Points;
      DrawBezierCurve();
    }

    public void DrawBezierCurve() {

      // Clear texture
      texture.Clear();

      // The curve is drawn in white only to be found by the height scan; painting overwrites it
      // below.
      var points = Bezier.CalculateDrawingPoints(ControlPoints, 10);
      for (int i = 0; i < points.Count - 1; i++) {
        texture.DrawLine(points[i].x, points[i].y, 
                         points[i + 1].x, points[i + 1].y, Color.white);
      }

      // Paint last column (of image) since the bezier drawing point curve
      // does not go that far
      texture.DrawLine(points[points.Count - 1].x, points[points.Count - 1].y, 
                       texture.width, points[points.Count - 1].y, Color.white);

      // The seed is flipped from texture rows into the upward height space used by colHeights.
      this.UpdateGroundHeights(true, 0, texture.width, texture.height - points[0].y);
      this.UpdateEdgeCollider();

      // Do Terrain Painting
      if (definition.GroundFill != GroundFill.None) {
        this.PaintTerrain();
        this.PaintOverlay();
      }

      // Draw points (for debug only)
      if (definition.DrawControlPoints) {
        for (int i = 0; i < ControlPoints.Count; i++) {
          if (i % 3 == 0) {
            texture.DrawFilledCircle(ControlPoints[i].x, ControlPoints[i].y, 3, Color.red);
          } else {
            texture.DrawFilledCircle(ControlPoints[i].x, ControlPoints[i].y, 3, Color.yellow);
          }
        }
      }

      if (definition.DrawSegmentPoints) {
        for (int i = 0; i < points.Count; i++) {
          texture.DrawFilledCircle(points[i].x, points[i].y, 3, Color.red);
        }
      }

      // Draw limiters lines (for debug only)
      if (definition.DrawLimiters) {
        texture.DrawLine(0, definition.GroundHigh, texture.width, definition.GroundHigh, Color.red);
        texture.DrawLine(0, texture.height - definition.GroundLow, texture.width, texture.height - definition.GroundLow, Color.red);
      }

      texture.Apply();
    }

    /// <summary> 
    /// Fills the whole ground
    /// </summary>
    private void PaintTerrain() {
      PaintTerrain(0, texture.width - 1);
    }

    /// <summary> 
    /// Fills the ground between 2 indexes
    /// </summary>
    private void PaintTerrain(int begin, int end) {
      Color[] gcolors = new Color[texture.height];
      if (definition.GroundFill == GroundFill.Solid) {
        gcolors.Populate(definition.FillColor);
      } else {
        FillGradient(gcolors, definition.FillBegin, definition.FillEnd);
      }

      for (int i = begin; i <= end; i++) {
        int y = colHeights[i];
        switch (definition.GroundFill) {
        case GroundFill.Solid:
        case GroundFill.Gradient:
          // Only the first y gradient colours are used, so a column always starts from the bottom
          // colour.
          texture.SetPixels(i, 0, 1, y, gcolors);
          break;
        case GroundFill.InverseGradient:
          Color[] precalc = new Color[y];
          // Uses the top y gradient entries instead, so every surface carries the same top colour.
          Array.Copy(gcolors, gcolors.Length - y, precalc, 0, y);
          texture.SetPixels(i, 0, 1, y, precalc);
          break;
        }
        // Clears everything above the surface, removing any leftover curve line.
        texture.SetPixels(i, y, 1, texture.height - y, nullColor);
      }
    }

    private void FillGradient(Color[] array, Color top, Color bottom) {
      Vector3 svtop = new Vector3(top.r, top.g, top.b);
      Vector3 svbottom = new Vector3(bottom.r, bottom.g, bottom.b);
      for (int i = 0; i < array.Length; i++) {
        // For example index 350 of 700 gives 0.5, halfway along the spherical blend from bottom to
        // top.
        float progressive = ((float)i) / ((float)array.Length);
        Vector3 vgradient = Vector3.Slerp(svbottom, svtop, progressive);
        array[i] = new Color(vgradient.x, vgradient.y, vgradient.z);
      }
    }

    /// <summary> 
    /// Overlays the whole ground
    /// </summary>
    private void PaintOverlay() {
      PaintOverlay(0, Width - 1);
    }

    private void PaintOverlay(int begin, int end) {
      Sprite sprite = Resources.Load<Sprite>("Images/Overlay/" + definition.Overlay);
      if (sprite == null) {
        return;
      }

      for (int i = begin; i <= end; i++) {
        // The overlay sprite tiles horizontally by wrapping x.
        int x = i % sprite.texture.width;
        int height = GetHeightAt(i);
        Color[] gcolors;

        if (height <= sprite.texture.height) {
          gcolors = sprite.texture.GetPixels(x, 0, 1, height);
        } else {
          int ptr = 0;
          gcolors = new Color[height];
          Color[] pattern = sprite.texture.GetPixels(x, 0, 1, sprite.texture.height);

          // Repeats the sprite's column vertically until it covers the full column height.
          while (height - ptr > sprite.texture.height) {
            Array.Copy(pattern, 0, gcolors, ptr, pattern.Length);
            ptr += pattern.Length;
          }
          Array.Copy(pattern, 0, gcolors, ptr, height - ptr);
        }

        // Iterate over the copy of the overlay, and combine the colors
        // with the current ground's colors
        for (int j = 0; j < gcolors.Length; j++) {
          // Force alpha value for maximum overlay
          // transparency (25%)
          gcolors[j].a = 0.25f;

          Color pcolor = texture.GetPixel(i, j);
          Color overlay = gcolors[j];

          float alpha1 = overlay.a;
          float diffalpha = (1.0f - overlay.a);
          float alpha = alpha1 + (diffalpha * pcolor.a);
          // Standard "over" blend of the 25% overlay onto the existing pixel, renormalised by the
          // combined alpha.
          gcolors[j] = (overlay * alpha1 + pcolor * pcolor.a * diffalpha) / alpha;
          gcolors[j].a = alpha;
        }
        texture.SetPixels(i, 0, 1, height, gcolors);
      }
    }
    //--------------------------------------------------

    private void DrawContour() {
      for (int i = 0; i < texture.width; i++) {
        if (i == 0) {
          continue;
        }
        texture.DrawLine(i - 1, texture.height - colHeights[i - 1], 
                                i, texture.height - colHeights[i], Color.red, 3);
      }
    }
  }

  /// <summary>
  /// Data for landslide maintenance
  /// </summary>
  class MaintenanceInfo {
    public bool done { get; set; }
    public int begin { get; set; }
    public int end { get; set; }
    public SoundHandle landslideHandle { get; set; }
  }
}
