/*
 * Builds a vertical stack of cloned title and text labels under this transform, then scrolls the
 * whole stack upward until its lowest label has moved past the top of the camera view. AddTitle
 * and AddText clone the Title and Text templates. Each clone goes through SetPosition, which
 * places it below the previous clone and records it in lastElement. Run hides the templates and
 * starts the scroll. Update then raises the carrier one unit whenever more than DeltaTime/100
 * seconds have passed since the last step.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

namespace Scorched.Scenes.Story
{
    public class Carrier : MonoBehaviour
    {
        public Text Title;
        public Text Text;

        /// <summary>
        /// Both Update and StorySceneController.OnContinuePressed copy this callback, clear it and
        /// then invoke the copy, so whichever path runs first consumes it.
        /// </summary>
        public Action Finished
        {
            get;
            set;
        }

        /// <summary>
        /// Reads and writes only the local y, keeping x and z, so StorySceneController can add drag
        /// deltas straight to it.
        /// </summary>
        public float Position
        {
            get
            {
                return transform.localPosition.y;
            }

            set
            {
                var position = transform.localPosition;
                position.y = value;
                transform.localPosition = position;
            }
        }

        /// <summary>
        /// The most recently placed, or else the lowest found, label. Null until the first label is
        /// added; the end-of-scroll test in Update measures against it.
        /// </summary>
        private RectTransform lastElement;

        /// <summary>
        /// Measured in hundredths of a second, so 5 allows at most one step per 0.05 s. At most one
        /// step happens per frame, so very small values are capped by the frame rate.
        /// </summary>
        public float DeltaTime;
        private float prevTime;

        public bool Running = true;

        private void Awake()
        {
            lastElement = null;
        }

        public void AddTitle(string title)
        {
            var ti = Instantiate<GameObject>(Title.gameObject);
            ti.transform.SetParent(this.transform);
            ti.name = "Title";
            ti.GetComponent<Text>().text = title;
            SetPosition(ti);
        }

        public void AddText(string text)
        {
            var t = Instantiate<GameObject>(Text.gameObject);
            t.GetComponent<Text>().text = text;
            t.transform.SetParent(this.transform);
            t.name = "Text";
            t.GetComponent<Text>().text = text;
            SetPosition(t);
        }

        /// <summary>
        /// The first label is placed at local y = 50. Each later label goes 50 below the previous
        /// one's bottom edge: a previous label at y = 50 with height 120 puts the new one at 50 -
        /// 120 - 50 = -120.
        /// </summary>
        private void SetPosition(GameObject obj)
        {
            if (lastElement == null)
            {
                var position = obj.transform.localPosition;
                position.y = 50;
                obj.transform.localPosition = position;
            }
            else
            {
                // Forces canvas layout so the previous label's size reflects its current text
                // before its height is read below.
                Canvas.ForceUpdateCanvases();
                var position = obj.transform.localPosition;
                position.y = lastElement.anchoredPosition.y - lastElement.sizeDelta.y - 50; // 50 = height between text element
                obj.transform.localPosition = position;
            }

            lastElement = obj.GetComponent<RectTransform>();
        }

        public void Run()
        {
            // The templates stay as children but are switched off, so only the clones show while
            // scrolling.
            Title.gameObject.SetActive(false);
            Text.gameObject.SetActive(false);

            Running = true;
        }

        private void Update()
        {
            if (!Running)
                return;

            if ((Time.time - prevTime) > DeltaTime / 100.0f)
            {
                prevTime = Time.time;
                var position = transform.localPosition;
                position.y += 1;
                transform.localPosition = position;
                // Used when labels were not added through SetPosition, for example when Running is
                // set directly without SetStory.
                if (lastElement == null)
                    FindLastElement();

                // Scrolling ends once the lowest label's world y exceeds the camera's orthographic
                // size, which is half the view height, plus that label's own height.
                if (lastElement.position.y >= Camera.main.orthographicSize + lastElement.sizeDelta.y)
                {
                    Running = false;
                    // The callback is cleared before it is called, so a callback that assigns a
                    // new Finished is not wiped afterwards.
                    Action finished = Finished;
                    Finished = null;
                    if (finished != null)
                        finished();
                }
            }
        }

        /// <summary>
        /// Keeps the Text child with the smallest world y. GetComponentsInChildren without
        /// arguments skips inactive objects.
        /// </summary>
        private void FindLastElement()
        {
            var texts = GetComponentsInChildren<Text>();
            foreach (var txt in texts) {
                if (lastElement == null) {
                    lastElement = txt.rectTransform;
                } else if (txt.rectTransform.position.y < lastElement.position.y) { // We find the lowest one
                	lastElement = txt.rectTransform;
                }
            }
        }
    }
}
