/*
 * Marker that sits on the ground at a given x and bobs over it. PutSign reads the ground height
 * there and sets a base. Update then swings the y position between that base and 15 units above it
 * at 20 units per second.
 */
namespace Scorched.Scenes.Battle
{
    using UnityEngine;

    public class Sign : MonoBehaviour
    {
        private float bottomPosition;
        private float Height { get; set; }
        private float Speed = 20f;
        private int Amplitudo = 15;

        public void PutSign(int x)
        {
            this.Height = Ground.Instance.GetHeightAt(x);
            this.transform.localPosition = new Vector3(x, this.Height, -1);

            // Amplitudo / 2 is integer division and gives 7, so on ground height 100 the sign
            // moves between 93 and 108.
            this.bottomPosition = this.Height - this.Amplitudo / 2;
        }

        private void Update()
        {
            var height = this.bottomPosition + Mathf.PingPong(Time.time * this.Speed, this.Amplitudo);
            this.transform.localPosition = new Vector3(this.transform.localPosition.x, height, this.transform.localPosition.z);
        }
    }
}
