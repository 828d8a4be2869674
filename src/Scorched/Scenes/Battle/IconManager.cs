/*
 * Assigns sprites to UI image slots in order, using a cursor that ResetIndex rewinds.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Scorched.Scenes.Battle
{
    public class IconManager : MonoBehaviour
    {
        public Image[] icons;

        int index;

        public void ResetIndex()
        {
            index = 0;
        }

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }

        public void SetIcon(Sprite sprite)
        {
            // Writes the current slot, then advances; calls beyond icons.Length throw until
            // ResetIndex runs.
            icons[index++].sprite = sprite;
        }
    }
}
