/*
 * Fades a child Image's alpha from 0 to 255 or back over Speed real-time seconds, driven each
 * frame by an integer animation; FadeIn activates the object first, and FadeOut deactivates it
 * once alpha reaches 0.
 */
using UnityEngine;
using CyviLin.Util;

namespace CyviLin.UI
{
    public class ImageFader : MonoBehaviour
	{
    	private UnityEngine.UI.Image Image;
    	public float Speed = 0.5f;
    	
    	private AnimatonInt animFader = new AnimatonInt();
    	
    	// Use this for initialization
		void Start ()
		{
			Image = GetComponentInChildren<UnityEngine.UI.Image>();
			// Start leaves the image transparent and the object hidden until FadeIn runs.
			Animaton.SetTransparency(Image, 0);
			gameObject.SetActive(false);
		}
    	
    	// Update is called once per frame
    	void Update ()
    	{
        	if (animFader.IsAnimating)
            	animFader.SetTransparency(Image);
    	}

    	public void FadeIn()
    	{
			gameObject.SetActive(true);
        	animFader.StartAnimation(Animaton.AnimType.ConstantTime, 0, 255, Speed);
    	}

    	public void FadeOut()
    	{
        	animFader.StartAnimation(Animaton.AnimType.ConstantTime, 255, 0, Speed, () => gameObject.SetActive(false));
    	}
	}
}
