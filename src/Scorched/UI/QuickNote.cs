/*
 * Shows a one-line localized message on a shared text element. The font shrinks from 250 to 30
 * over half a second, the text then stays for Config.NoteDisplayLength seconds, fades out over two
 * seconds and is hidden. Errors use ErrorColor and play a clink sound. A new message cancels any
 * pending wait and fade and restarts the sequence. The animations only advance numbers; Update
 * copies them to the text each frame.
 */
using CyviLin.Util;
using Scorched.Audio;
using Scorched.Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Scorched.UI
{
    public class QuickNote : MonoBehaviour
    {
        private static QuickNote instance = null;
        private AnimatonInt animSize;
        private AnimatonInt animTransparency;
        public static QuickNote Instance
        {
            get
            {
                // Found once by GameObject name through SceneController, then cached.
                if (instance == null) { instance = SceneController.GetGOComponent<QuickNote>("QuickNote"); }
                return instance;
            }
        }
        public Color NoteColor = Color.white;
        public Color ErrorColor = new Color32(107, 6, 6, 255);
        private Text Text;
        private Coroutine waiterSizeEnd;

        private void Awake()
        {
            animSize = new AnimatonInt();
            animTransparency = new AnimatonInt();

            Text = GetComponentInChildren<Text>();
            Text.gameObject.SetActive(false);
        }

        public void ShowNote(string noteid, float delay = 0)
        {
            ShowNoteOrError(noteid, NoteColor, delay);
        }

        public void ShowError(string noteid, float delay = 0)
        {
            ShowNoteOrError(noteid, ErrorColor, delay, true);
        }

        /// <summary>
        /// Reads the cached instance field, which is set once Instance has been read, as it is for
        /// callers going through Instance.ShowNote.
        /// </summary>
        private static void ShowNoteOrError(string noteid, Color color, float delay = 0f, bool isError = false)
        {
            var note = LangManager.GetText(noteid);
            // An id with no translation is shown as it is.
            if (note == null) note = noteid;
            if (delay > 0)
            {
                // The text is looked up now; only its display waits for the delay.
                instance.StartCoroutine(instance.ShowNoteOrErrorDelayed(note, color, delay, isError));
            }
            else
            {
                instance.Show(note, color, isError);
            }
        }

        IEnumerator ShowNoteOrErrorDelayed(string note, Color color, float delay, bool isError)
        {
            yield return new WaitForSeconds(delay);
            Show(note, color, isError);
        }

        public void Show(string note, Color color, bool isError)
        {
            Text.gameObject.SetActive(true);
            Text.text = note;
            Text.color = color;
            // Cancels the wait left by a previous note and resets full opacity, so this note
            // starts fresh.
            if (waiterSizeEnd != null) StopCoroutine(waiterSizeEnd);
            animTransparency.StopAnimation();
            Animaton.SetTransparency(Text, 255);
            animSize.StartAnimation(Animaton.AnimType.ConstantTime, 250, 30, 0.5f, WaitingSizeEnd);

            if (isError) AudioController.Instance.PlaySound(Sound.clink);
        }

        public void Hide(bool immediately = false)
        {
            if (immediately)
            {
                animSize.StopAnimation();
                animTransparency.StopAnimation();
                if (waiterSizeEnd != null)
                    StopCoroutine(waiterSizeEnd);
                ClearCoroutine();
            }
            else
            {
                // A fade that is already running is left to finish rather than restarted.
                if (animTransparency.IsAnimating) return;
                animSize.StopAnimation();
                animTransparency.StartAnimation(Animaton.AnimType.ConstantTime, 255, 0, 2f, ClearCoroutine);
            }
        }

        private void Update()
        {
            if (animSize.IsAnimating) Text.fontSize = animSize.Actual;
            if (animTransparency.IsAnimating) animTransparency.SetTransparency(Text);
        }

        private void WaitingSizeEnd()
        {
            // The handle is kept so Show and Hide can cancel the wait before the fade begins.
            waiterSizeEnd = StartCoroutine(StartFading());
        }

        private IEnumerator StartFading()
        {
            yield return new WaitForSeconds(Config.NoteDisplayLength);
            animTransparency.StartAnimation(Animaton.AnimType.ConstantTime, 255, 0, 2f, ClearCoroutine);
        }

        private void ClearCoroutine()
        {
            // Runs at the end of a fade and on an immediate hide; it drops the finished wait
            // handle and hides the text.
            waiterSizeEnd = null;
            Text.gameObject.SetActive(false);
        }
    }
}
