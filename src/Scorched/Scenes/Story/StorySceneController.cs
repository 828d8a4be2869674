/*
 * Drives the story scene. SetStory loads a title and paragraphs into the Carrier and starts it
 * scrolling, while Update tells drags from taps. A drag, from a moving touch, a mouse drag inside
 * the view or the vertical axis, moves the carrier directly. A tap pauses or resumes the scroll,
 * but only if no drag shows up within clickPanWait seconds. Any drag or tap fades in the continue
 * button once, and pressing that button fires the carrier's pending Finished callback. After a
 * drag ends, wasPanning and clearing block tap handling for clickPanWait seconds.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using Scorched.Audio;
using Scorched.Communication;
using Scorched.Core;

namespace Scorched.Scenes.Story
{
    public class StorySceneController : SceneController
    {
        public Carrier Carrier;
        public Button ContinueButton;

        private bool ClickChecked = false;
        private Vector3 dragPosition = Vector3.zero;

        private bool panning = false;
        private float clickPanWait = 0.1f;
        private bool wasPanning = false;
        private bool clearing = false;

        private Coroutine crWait;
        private Coroutine crClear;
        private bool ContinueButtonVisible = false;

        public override void InitScene()
        {
        }

        public override void SelfInitScene()
        {
        }

        public override void RefreshScene()
        {
        }

        public override void StartScene()
        {
            Events.OpenScene("Story");
            // Nothing scrolls until SetStory calls Run, which sets Running back to true.
            Carrier.Running = false;
        }

        //set finished to launch
        public void SetStory(string title, string text, Action finished = null)
        {
            // A null or empty title adds no title label.
            if (title != null && title != string.Empty)
                Carrier.AddTitle(title);

            // Paragraphs are split on blank lines. StringSplitOptions.None keeps empty pieces, so
            // "a\n\n\n\nb" yields "a", "" and "b" as three labels.
            var texts = text.Split(new string[] { "\n\n" }, StringSplitOptions.None);
            for (int i = 0; i < texts.Length; i++)
            {
                Carrier.AddText(texts[i]);
            }

            // Finished is assigned before Run so the callback is in place before the first
            // scrolling frame.
            Carrier.Finished = finished;
            Carrier.Run();
        }

        public void OnContinuePressed()
        {
            AudioController.Instance.PlaySound(Sound.click);
            // Taking and clearing the callback makes this button and the carrier's own end check
            // share a single invocation.
            Action finished = Carrier.Finished;
            Carrier.Finished = null;
            if (finished != null)
                finished();
        }

        private void Update()
        {
            panning = CheckPan();
            if (panning)
            {
                wasPanning = true;
            }
            else if (wasPanning)
            {
                // clearing keeps the cool-down coroutine from restarting every frame after a drag.
                // wasPanning stays true, blocking taps, until ClearPanningFlag finishes.
                if (!clearing)
                {
                    clearing = true;
                    if (crClear != null)
                        StopCoroutine(crClear);
                    crClear = StartCoroutine(ClearPanningFlag());
                }
            }
            else
            {
                CheckClick();
            }
        }

        private void CheckClick()
        {
            // A press is any touch, or the left mouse button while the pointer is inside the view.
            if (Input.touchCount > 0 || (Input.GetMouseButton(0) && IsMouseInView()))
            {
                if (!ClickChecked)
                {
                    ShowContinueButton();
                    if (crWait != null)
                        StopCoroutine(crWait);
                    // While a press is held still this restarts every frame, so the toggle lands
                    // clickPanWait seconds after the last such frame, usually just after release.
                    // A drag inside that window makes panning true and the toggle is skipped.
                    crWait = StartCoroutine(WaitForPanning());
                }
            }
            else
            {
                ClickChecked = false;
            }
        }

        private IEnumerator ClearPanningFlag()
        {
            yield return new WaitForSeconds(clickPanWait);

            wasPanning = false;
            clearing = false;
            crClear = null;
        }

        private IEnumerator WaitForPanning()
        {
            yield return new WaitForSeconds(clickPanWait);

            if (!panning)
            {
                // The tap pauses a running scroll or resumes a paused one.
                Carrier.Running = !Carrier.Running;
                ClickChecked = true;
            }
            crWait = null;
        }

        private bool CheckPan()
        {
            float diff = 0;
            if (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                Vector3 pointerPosition = Input.GetTouch(0).position;
                // Vector3.zero marks that no earlier sample exists, so the first sample of a drag
                // only records the point and moves nothing.
                if (dragPosition == Vector3.zero)
                {
                    dragPosition = pointerPosition;
                    return false;
                }
                else
                {
                    // The y difference between the two samples in world units, so the carrier
                    // follows the pointer.
                    diff = (Camera.main.ScreenToWorldPoint(pointerPosition) - Camera.main.ScreenToWorldPoint(dragPosition)).y;
                    dragPosition = pointerPosition;
                }
            }
            else if (Input.GetMouseButton(0) && IsMouseInView())
            {
                Vector3 pointerPosition = Input.mousePosition;
                if (dragPosition == Vector3.zero)
                {
                    dragPosition = pointerPosition;
                    return false;
                }
                else
                {
                    diff = (Camera.main.ScreenToWorldPoint(pointerPosition) - Camera.main.ScreenToWorldPoint(dragPosition)).y;
                    dragPosition = pointerPosition;
                }
            }
            else
            {
                dragPosition = Vector3.zero;
                // With no press, the drag origin is reset so the next drag starts fresh. The
                // keyboard axis then moves the carrier by axis × orthographicSize/5 per frame, for
                // example 1 unit per frame at full tilt with size 5.
                diff = Input.GetAxis("Vertical") * Camera.main.orthographicSize / 5;
            }

            // A press held without moving gives exactly zero and counts as a tap rather than a
            // pan.
            if (diff == 0)
                return false;

            Carrier.Position += diff;
            ShowContinueButton();
            return true;
        }

        private void ShowContinueButton()
        {
            // This class never clears the flag, so FadeIn runs at most once per controller.
            if (ContinueButtonVisible)
                return;

            ContinueButtonVisible = true;
            ContinueButton.GetComponent<ButtonFader>().FadeIn();
        }
    }
}
