/*
 * Shows up to three top scorers for a rank beside its badge, with the current player's line
 * highlighted. Init hides the whole panel when no winner list exists. Show and Hide set the canvas
 * group's alpha at once, while FadeIn animates it from 0 to 255 over half a second and Update
 * applies each step.
 */
using CyviLin.Util;
using Scorched.Communication;
using Scorched.Core;
using Scorched.Core.Player;
using Scorched.Scenes;
using UnityEngine;
using UnityEngine.UI;

namespace Scorched.UI
{
    public class RankPanel : MonoBehaviour
    {
        public CanvasGroup CanvasGroup;
        public Image Rank;
        public Image GoldMedal;
        public Image SilverMedal;
        public Image BronzeMedal;
        public Text GoldText;
        public Text SilverText;
        public Text BronzeText;
        private readonly AnimatonInt animTransparency = new AnimatonInt();

        public void Init(Rank rank, int transparency = 255)
        {
            var scores = ScoreBoard.Instance.GetRankWinners(rank);

            if (scores == null)
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);
            Rank.sprite = rank.Sprite();

            if (CanvasGroup != null) Animaton.SetTransparency(CanvasGroup, transparency);

            // Entries are taken from the end of the list. Three entries [a, b, c] put c in bronze,
            // b in silver and a in gold. Two entries [a, b] fill only silver and bronze, and any
            // label not filled keeps its old text.
            if (scores.Count > 0)
            {
                BronzeText.text = CreateText(scores[scores.Count - 1]);
                scores.RemoveAt(scores.Count - 1);
            }
            if (scores.Count > 0)
            {
                SilverText.text = CreateText(scores[scores.Count - 1]);
                scores.RemoveAt(scores.Count - 1);
            }
            if (scores.Count > 0)
            {
                GoldText.text = CreateText(scores[scores.Count - 1]);
                scores.RemoveAt(scores.Count - 1);
            }
        }

        private string CreateText(ScoreCollector collector)
        {
            // Produces, for example, "name - 12,345"; the n0 format groups thousands using the
            // current culture.
            var text = string.Format("{0} - {1:n0}", collector.name, collector.score);
            if (collector.uid == Session.Instance.UID)
            {
                // The rich-text color tag marks the entry whose uid matches the session's UID.
                text = "<color=#FFFFFFFF>" + text + "</color>";
            }
            return text;
        }

        public void Show()
        {
            Animaton.SetTransparency(CanvasGroup, 255);
        }

        public void Hide()
        {
            Animaton.SetTransparency(CanvasGroup, 0);
        }

        public void FadeIn()
        {
            animTransparency.StartAnimation(Animaton.AnimType.ConstantTime, 0, 255, .5f);
        }

        private void Update()
        {
            if (animTransparency.IsAnimating) animTransparency.SetTransparency(CanvasGroup);
        }
    }
}
