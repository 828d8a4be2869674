/*
 * A Bezier handle under a GroundPoint anchor. Sibling gives the anchor's other handle:
 * ControlPoint2 when Index is 1, otherwise ControlPoint1.
 */
using UnityEngine;

namespace Scorched.Scenes.Battle.Admin
{
    public class GroundControlPoint : MonoBehaviour
    {
        public int Index { get; set; }
        public GroundPoint BasePoint { get { return GetComponentInParent<GroundPoint>(); } }
        public GroundControlPoint Sibling
        {
            get
            {
                if (Index == 1)
                    return BasePoint.ControlPoint2;

                return BasePoint.ControlPoint1;
            }
        }
    }
}
