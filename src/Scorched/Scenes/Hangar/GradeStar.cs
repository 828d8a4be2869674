/*
 * Caches its Image and parent FeatureCard in Awake, which Set and OnClick rely on; a click is
 * passed to that card's grade purchase.
 */
using UnityEngine;
using UnityEngine.UI;
using Scorched.Core.Battle;

namespace Scorched.Scenes.Hangar
{
	public class GradeStar : MonoBehaviour
	{
		private Image image;
		private FeatureCard card;

		private void Awake()
		{
			image = GetComponent<Image>();
			card = GetComponentInParent<FeatureCard>();
		}

		public void OnClick()
		{
			card.OnBuyGrade();
		}

		public void Set(Sprite sprite, Color color)
		{
			image.sprite = sprite;
			image.color = color;
		}
	}
}
