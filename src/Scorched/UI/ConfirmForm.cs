/*
 * Asks a yes/no question. Show fills in the question and both button labels, slides the form in
 * and freezes game time. Either button restores time, plays a click, slides the form out and
 * reports true for button A or false for button B to the stored callback.
 */
using CyviLin.Util;
using Scorched.Audio;
using Scorched.Scenes;
using Scorched.Scenes.Battle;
using UnityEngine;
using UnityEngine.UI;

namespace Scorched.UI
{
    public class ConfirmForm : Form
    {
        public Text ButtonAText;
        public Text ButtonBText;
        public Text Question;
        private System.Action<bool> Callback;

        public ConfirmForm() : base()
        {
        }

        public void Show(string question, string buttonTrue, string buttonFalse, System.Action<bool> callback)
        {
            ButtonAText.text = buttonTrue;
            ButtonBText.text = buttonFalse;

            Question.text = question;
            Callback = callback;
            CallIn();

            Time.timeScale = 0f;
        }

        public void OnClickButtonA()
        {
            // Time is restored before the callback, so any code the callback runs sees the game
            // unpaused.
            Time.timeScale = 1f;
            AudioController.Instance.PlaySound(Sound.click);
            CallOut();
            Callback(true);
        }

        public void OnClickButtonB()
        {
            Time.timeScale = 1f;
            AudioController.Instance.PlaySound(Sound.click);
            CallOut();
            Callback(false);
        }
    }
}
