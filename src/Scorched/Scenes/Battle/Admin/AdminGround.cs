/*
 * Editing tool for the battle ground's Bezier curve. InitGround copies Ground's control points
 * into GroundPoint children, each an anchor with two handles stored as offsets from it. It then
 * draws the curve on a texture. Adding, removing or spreading anchors redraws the preview.
 * OnUpdateGroundClick reads the children back into Ground's point list and has Ground redraw.
 * Between the two, y is mirrored with texture.height - y in both directions.
 */
using UnityEngine;
using Newtonsoft.Json;
using CyviLin.Util;
using System.Collections.Generic;



namespace Scorched.Scenes.Battle.Admin
{
    public class AdminGround : MonoBehaviour
    {
        public Texture2D texture { get; set; }
        public int ControlPointCount
        {
            get
            {
                // Counts anchors only; handles are not GroundPoint objects.
                return GetComponentsInChildren<GroundPoint>().Length;
            }
        }

        public void InitGround()
        {
            texture = new Texture2D(Ground.Instance.Width, Ground.Instance.Height, TextureFormat.ARGB32, false);
            texture.filterMode = FilterMode.Point;
            texture.wrapMode = TextureWrapMode.Clamp;
            // The pivot is at the bottom left with 1 pixel per unit, so on an unscaled object a
            // local position in units matches a texture pixel.
            GetComponent<SpriteRenderer>().sprite = Sprite.Create(texture, new Rect(0, 0, Ground.Instance.Width, Ground.Instance.Height), new Vector2(0, 0), 1.0f);

            TextureUtil.Clear(texture);
            texture.Apply();

            int pointIndex = 0;

            IntVector2 incomingHandle = null;
            GroundPoint gp = null;

            // Ground's list repeats anchor, outgoing handle, then the next anchor's incoming
            // handle, and i % 3 picks which. For example, indices 0, 1, 2, 3 are anchor 0, its
            // handle, anchor 1's incoming handle and anchor 1.
            for (int i = 0; i < Ground.Instance.ControlPointCount; i++)
            {
                if (i % 3 == 0)
                {
                    GameObject point = Instantiate(Resources.Load("Prefabs/Battle/GroundPoint"), transform) as GameObject;
                    point.name = "GroundPoint";
                    gp = point.GetComponent<GroundPoint>();
                    gp.Index = pointIndex++;
                    gp.transform.localPosition = new Vector3(Ground.Instance.ControlPoints[i].x, texture.height - Ground.Instance.ControlPoints[i].y, 0);
                    // The incoming handle held from the last pass becomes ControlPoint1, relative
                    // to this anchor. The first anchor has none.
                    if (incomingHandle != null)
                        gp.ControlPoint1.transform.localPosition = new Vector3(incomingHandle.x - gp.transform.localPosition.x, texture.height - incomingHandle.y - gp.transform.localPosition.y);
                }
                else if (i % 3 == 1)
                {
                    gp.ControlPoint2.transform.localPosition = new Vector3(Ground.Instance.ControlPoints[i].x - gp.transform.localPosition.x, texture.height - Ground.Instance.ControlPoints[i].y - gp.transform.localPosition.y);
                }
                else
                {
                    // Held until the next anchor exists to attach it to.
                    incomingHandle = Ground.Instance.ControlPoints[i];
                }
            }

            DrawGround();
        }

        public void OnAddPointClick()
        {
            GroundPoint[] stops = GetComponentsInChildren<GroundPoint>();
            GameObject point = Instantiate(Resources.Load("Prefabs/Battle/GroundPoint"), transform) as GameObject;
            point.name = "GroundPoint";
            var gp = point.GetComponent<GroundPoint>();
            // The new anchor takes the last anchor's index + 1 and its position; redistribution
            // then spreads all anchors.
            gp.Index = stops[stops.Length - 1].Index + 1;
            gp.transform.localPosition = stops[stops.Length - 1].transform.localPosition;

            UpdatePointDistribution();
        }

        public void OnRemovePointClick()
        {
            var stops = GetComponentsInChildren<GroundPoint>();
            // At least three anchors always remain.
            if (stops.Length <= 3)
                return;

            DestroyImmediate(stops[stops.Length - 1].gameObject);

            UpdatePointDistribution();
        }

        private void UpdatePointDistribution()
        {
            var stops = GetComponentsInChildren<GroundPoint>();
            // Integer division: a width of 1000 with 4 anchors gives 333, so x becomes 0, 333, 666
            // and 999. Only x changes.
            var width = Ground.Instance.Width / (stops.Length - 1);

            for(int i = 0; i < stops.Length; i++)
            {
                var pos = stops[i].transform.localPosition;
                pos.x = i * width;
                stops[i].transform.localPosition = pos;
            }

            DrawGround();
        }

        public void DrawGround()
        {
            // Clearing first removes the previous curve. Consecutive sample points are then joined
            // by 3-pixel yellow lines.
            TextureUtil.Clear(texture);
            List<IntVector2> drawPoints = Bezier.CalculateDrawingPoints(ReadControlPoints(), 15);

            for (int i = 0; i < drawPoints.Count - 1; i++)
            {
                TextureUtil.DrawLine(texture, drawPoints[i].x, drawPoints[i].y, drawPoints[i+1].x, drawPoints[i+1].y, Color.yellow, 3);
            }

            texture.Apply();         
        }

        private List<IntVector2> ReadControlPoints()
        {
            var controlPoints = new List<IntVector2>();
            var stops = GetComponentsInChildren<GroundPoint>();

            for(int i = 0; i < stops.Length; i++)
            {
                var point = new IntVector2((int)stops[i].transform.localPosition.x, (int)stops[i].transform.localPosition.y);
                var cpoint1 = new IntVector2((int)stops[i].ControlPoint1.transform.localPosition.x + point.x, (int)stops[i].ControlPoint1.transform.localPosition.y + point.y);
                var cpoint2 = new IntVector2((int)stops[i].ControlPoint2.transform.localPosition.x + point.x, (int)stops[i].ControlPoint2.transform.localPosition.y + point.y);

                // The handle at or left of the anchor goes before it and the other after,
                // whichever child is which. The first anchor drops its leading handle and the last
                // its trailing one.
                if (point.x >= cpoint1.x)
                {
                    if (i != 0)
                        controlPoints.Add(cpoint1);

                    controlPoints.Add(point);

                    if (i != (stops.Length - 1))
                        controlPoints.Add(cpoint2);
                }
                else
                {
                    if (i != 0)
                        controlPoints.Add(cpoint2);

                    controlPoints.Add(point);

                    if (i != (stops.Length - 1))
                        controlPoints.Add(cpoint1);
                }
            }

            for(int i = 0; i < controlPoints.Count; i++)
            {
                // Mirrors y back into Ground's system, the inverse of the flip in InitGround.
                controlPoints[i].y = texture.height - controlPoints[i].y;
            }

            return controlPoints;
        }

        public void OnUpdateGroundClick()
        {
            // Ground gets the same points the preview drew; they are then logged as JSON.
            Ground.Instance.ControlPoints = ReadControlPoints();
            Ground.Instance.DrawBezierCurve();
            Debug.Log(JsonConvert.SerializeObject(Ground.Instance.ControlPoints));
        }
    }
}
