/*
 * Admin panel that starts hidden, with its ground editor hidden too. The ground button toggles the
 * editor; the background button only logs.
 */
using UnityEngine;


namespace Scorched.Scenes.Battle.Admin
{
    public class AdminMenu : MonoBehaviour
    {
        public GameObject AdminGround;

        void Awake()
        {
            AdminGround.SetActive(false);

            gameObject.SetActive(false);
        }

        public void OnGroundClick()
        {
            AdminGround.SetActive(!AdminGround.activeSelf);
        }

        public void OnBackgroundClick()
        {
            Debug.Log("Background");
        }
    }
}
