/*
 * Numbers a ground point's two control points 1 and 2 on wake; its own Index is assigned from
 * outside.
 */
using UnityEngine;

namespace Scorched.Scenes.Battle.Admin
{
    public class GroundPoint : MonoBehaviour
    {
        public int Index { get; set; }

        public GroundControlPoint ControlPoint1;
        public GroundControlPoint ControlPoint2;

        void Awake()
        {
            ControlPoint1.Index = 1;
            ControlPoint2.Index = 2;
        }
    }
}
