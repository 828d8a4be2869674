/*
 * Starts this panel and its linked ground object hidden, then toggles them together.
 */
using UnityEngine;

namespace Scorched.Scenes.Battle.Admin
{
    public class GroundPanel : MonoBehaviour
    {
        public GameObject AdminGround;

        private void Awake()
        {
            gameObject.SetActive(false);
            AdminGround.SetActive(false);
        }

        public void SetVisibility()
        {
            gameObject.SetActive(!gameObject.activeSelf);
            // Reads activeSelf after the toggle, so the ground object always takes the panel's new
            // state.
            AdminGround.SetActive(gameObject.activeSelf);
        }
    }
}
