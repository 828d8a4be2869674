/*
 * A turn indicator that is hidden in Awake and shown only while Flash runs. Because the object is
 * inactive, Flash must be started as a coroutine from another active MonoBehaviour. Flash shows
 * the indicator in a fully opaque color for the given number of seconds, hides it, and then
 * invokes the notification.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace Scorched.Units
{
    public class TurnControl : MonoBehaviour
    {
        SpriteRenderer render; 

        // Use this for initialization
        void Awake()
        {
            render = GetComponent<SpriteRenderer>();
            gameObject.SetActive(false);
        }

        public IEnumerator Flash(Color32 color, float time, int mirror, System.Action notification)
        {
            var scale = transform.localScale;
            // The mirror argument becomes the x scale directly: 1 keeps the indicator as is, -1
            // flips it, and 0 collapses it.
            scale.x = mirror;
            transform.localScale = scale;
            
            color.a = 255;
            render.color = color;

            gameObject.SetActive(true);
            yield return new WaitForSeconds(time);
            gameObject.SetActive(false);

            notification();
        }
    }
}
