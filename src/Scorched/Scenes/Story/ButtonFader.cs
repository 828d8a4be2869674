/*
 * Fades a UI button and its child text between alpha 0 and 255. The button starts invisible and
 * inactive. FadeIn activates it before animating, while FadeOut deactivates it once the animation
 * completes. Update applies the alpha only while an animation runs, and Display shows the button
 * at once without animating.
 */
using UnityEngine;
using UnityEngine.UI;
using CyviLin.Util;

namespace Scorched.Scenes.Story
{
	public class ButtonFader : MonoBehaviour 
	{
		private Image Image;
		private Text Text;
		private AnimatonInt animFader = new AnimatonInt();
		public float Speed = 1;

		private void Awake ()
		{
			this.Image = GetComponent<Image>();
			this.Text = GetComponentInChildren<Text>();
			CyviLin.Util.Animaton.SetTransparency(this.Image, 0);
			CyviLin.Util.Animaton.SetTransparency(this.Text, 0);
			this.gameObject.SetActive(false);
		}

		private void Update ()
		{
			if (animFader.IsAnimating)
			{
				animFader.SetTransparency(this.Image);
				animFader.SetTransparency(this.Text);
			}
		}

		public void Display()
		{
			this.gameObject.SetActive(true);
			CyviLin.Util.Animaton.SetTransparency(this.Image, 255);
			CyviLin.Util.Animaton.SetTransparency(this.Text, 255);
		}

		public void FadeIn()
		{
			this.gameObject.SetActive(true);
			animFader.StopAnimation();
			// Any running fade is stopped first, so a new fade replaces it. ConstantTime makes
			// Speed the duration of the fade.
			animFader.StartAnimation(CyviLin.Util.Animaton.AnimType.ConstantTime, 0, 255, this.Speed);
		}

		public void FadeOut()
		{
			animFader.StopAnimation();
			animFader.StartAnimation(CyviLin.Util.Animaton.AnimType.ConstantTime, 255, 0, this.Speed, 
				delegate() {
					this.gameObject.SetActive(false);
				});
		}
	}
}
