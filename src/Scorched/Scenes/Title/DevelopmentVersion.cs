/*
 * Disables this object's Text unless Config.Development is true.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Scorched.Scenes.Title
{
    public class DevelopmentVersion : MonoBehaviour
    {
        private void Start()
        {
            if (!Config.Development)
            {
                gameObject.GetComponent<Text>().enabled = false;
            }
        }
    }
}
