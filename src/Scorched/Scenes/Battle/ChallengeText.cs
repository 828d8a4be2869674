/*
 * Shows a two-stage animated banner when a challenge starts. The generic challenge caption grows
 * from font size 10 to 300 over 0.75 seconds at partial opacity and then fades out over 0.5
 * seconds. A coroutine then runs the same sequence with the text and sound of the given challenge
 * type. Each stage starts from the completion callback of the previous animation, and Update
 * copies the animated size and transparency onto the Text while they run.
 */
using System.Collections;
using System.Collections.Generic;
using CyviLin.Util;
using Scorched.Audio;
using Scorched.Core;
using Scorched.Core.Evaluate;
using UnityEngine;
using UnityEngine.UI;

namespace Scorched.Scenes.Battle {
    public class ChallengeText : MonoBehaviour {
        
        /// <summary>
        /// Each caption starts at this opacity before fading to 0.
        /// </summary>
        private const int defaultTransparency = 150;
        private ChallengeType challengeType;
        private Text text;
        private readonly AnimatonInt animFontSize = new AnimatonInt();
        private readonly AnimatonInt animTransparency = new AnimatonInt();

        private void Awake() {
            text = GetComponent<Text>();
            // Hidden until Animate first sets and animates the text.
            text.enabled = false;
        }

        public void Animate(ChallengeType type) {
            challengeType = type;
            text.fontSize = 10;
            text.SetTransparency(defaultTransparency);
            text.text = LangManager.GetText("Challenge.Challenge");
            text.enabled = true;
            animFontSize.StartAnimation(Animaton.AnimType.ConstantTime, 10, 300, 0.75f, () => {
                animTransparency.StartAnimation(Animaton.AnimType.ConstantTime, defaultTransparency, 0, 0.5f, () => {
                    StartCoroutine(startSecondText());
                });
            });
            AudioController.Instance.PlaySound(Sound.ch_challenge,0f);
        }

        IEnumerator startSecondText() {
            yield return null; //to avoid blinking of startFontSize = 10
            text.fontSize = 10;
            text.SetTransparency(defaultTransparency);
            text.text = challengeType.Text();
            animFontSize.StartAnimation(Animaton.AnimType.ConstantTime, 10, 300, 0.75f, () => {
                animTransparency.StartAnimation(Animaton.AnimType.ConstantTime, defaultTransparency, 0, 0.5f);
            });
            AudioController.Instance.PlaySound(challengeType.Sound(),0f);
        }

        private void Update() {
            if (animFontSize.IsAnimating) text.fontSize = animFontSize.Actual;
            if (animTransparency.IsAnimating) animTransparency.SetTransparency(text);
        }
    }
}
