/*
 * Creates the requested number of clouds from the Cloud prefab under this object, names them
 * Cloud00, Cloud01 and onward, and initialises each one with the shared sprite set.
 */
using UnityEngine;

namespace Scorched.Scenes.Battle {
    public class CloudManager : MonoBehaviour {

        public Sprite[] images;

        private GameObject[] clouds;

        public void StartManager(int count)
        {
            clouds = new GameObject[count];
            for (int i = 0; i < count; i++)
            {
                clouds[i] = Instantiate(Resources.Load("Prefabs/Battle/Cloud"), transform) as GameObject;
                clouds[i].gameObject.name = "Cloud" + i.ToString("00");
                clouds[i].GetComponent<Cloud>().InitCloud(images);
            }
        }
	}
}
