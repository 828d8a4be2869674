/*
 * Lays out Text as one cloned Character object per non-space letter across this RectTransform's
 * width, optionally bent onto a circle, and can reveal the letters one by one as they fly in.
 * PrepareTitle destroys the old letters and rebuilds the characters list. Under ExecuteInEditMode,
 * Update reruns it every editor frame so layout edits show live. In play mode, StartAnimation
 * rebuilds with the letters hidden, and Update then moves each letter from animPosStart while
 * shrinking it from a 10×10 scale, one at a time, calling finishNotification after the last.
 * SetTransparency and ShowTitle work on the characters list, so PrepareTitle must run first.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using CyviLin.Util;
using Scorched.Core;
using Scorched.Audio;

namespace Scorched.Scenes.Title
{
    [ExecuteInEditMode()]
    public class Title : MonoBehaviour
    {
        public string Text;
        public GameObject Character;
        /// <summary>
        /// The circle's center sits at y = -Radius. A positive value puts it below the text, a
        /// negative value puts it above, and PrepareTitle flips the letter rotation offset to
        /// match.
        /// </summary>
        public float Radius = 1000f; //Circle around the title, if radius == 0, title will be flat; within 5000 you won't see the difference on a texture

        private List<TitleCharacter> characters;
        readonly AnimatonVector3 animPos = new AnimatonVector3();
        readonly AnimatonVector3 animSize = new AnimatonVector3();
        Vector3 animPosStart;
        /// <summary>
        /// -1 means no letter has started yet; the next letter to animate is charIndex + 1.
        /// </summary>
        private int charIndex;
        /// <summary>
        /// The count of non-space characters, which is how many letters get animated.
        /// </summary>
        private int lengthWOS;

		private Action finishNotification;

        private bool Running
        {
            get;
            set;
        } = false;

        protected void Awake()
        {
            Running = false;
            charIndex = -1;
            lengthWOS = GetTextLengthWOSpaces();
            // Used as a local position, so every letter starts 500 units below the title's origin.
            animPosStart = new Vector3(0, -500, 0);
        }

        public void SetTransparency(byte value)
        {
            for (int i = 0; i < characters.Count; i++)
            {
                characters[i].SetTransparency(value);
            }
        }

        public void StartAnimation(Action finished)
        {
            finishNotification = finished;
            PrepareTitle(true);
            Running = true;
        }

        public void ShowTitle()
        {
            for (int i = 0; i < characters.Count; i++)
            {
                characters[i].gameObject.SetActive(true);
            }
        }

        protected void Update()
        {
            if (Application.isPlaying == false)
            {
                lengthWOS = GetTextLengthWOSpaces();
                PrepareTitle(false);
            }
            else if (Running)
            {
                // Three branches: start the next letter once the current move is done, advance a
                // move in progress, or finish once the last letter has landed.
                if (charIndex + 1 < lengthWOS && !animPos.IsAnimating)
                {
                    charIndex += 1;
                    // Each letter travels from the start point to the spot PrepareTitle gave it,
                    // with a random value between 0.06 and 0.18 as its timing argument.
                    animPos.StartAnimation(Animaton.AnimType.ConstantTime, animPosStart, characters[charIndex].transform.localPosition, Rnd.Range(0.06f, 0.18f));
                    animSize.BindAnimation(animPos, new Vector3(10, 10, 0), characters[charIndex].transform.localScale);
                    // The letter is moved to the animation's start before it is activated, so it
                    // never shows for a frame at its final spot.
                    characters[charIndex].transform.localPosition = animPos.Actual;
                    characters[charIndex].SetScale(animSize.Actual);
                    if (!characters[charIndex].transform.gameObject.activeSelf)
                        characters[charIndex].transform.gameObject.SetActive(true);
                    AudioController.Instance.PlaySound(Sound.shotgun);
                }
                else if (animPos.IsAnimating)
                {
                    characters[charIndex].transform.localPosition = animPos.Actual;
                    characters[charIndex].SetScale(animSize.Actual);
                }
                else if (charIndex + 1 == lengthWOS)
                {
                    // Running is cleared before the callback so finishNotification fires only
                    // once.
                    Running = false;
					finishNotification();
                }
            }
        }

        public void PrepareTitle(bool playing)
        {
            Clean();
            // cw is one letter's width and tw the whole title's width; a space counts as half a
            // letter width in aw.
            float cw = Character.transform.GetComponent<RectTransform>().rect.width; //width of the character
            float tw = GetComponent<RectTransform>().rect.width;

            float aw = cw * lengthWOS; //actual width of the letters
            aw += (Text.Length - lengthWOS) * (cw / 2);

            float sw = tw - aw; //width of the spaces
            // The leftover width is split into Text.Length equal gaps. For "AB C" with cw 100 and
            // tw 1000: aw = 300 + 50 = 350 and sw = 650/4 = 162.5. The first letter lands at -500
            // + 81.25 + 50 = -368.75, and the letters come out at -368.75, -106.25 and 368.75,
            // centered on zero.
            sw = sw / Text.Length; // width of one space

            float leftPos = -(tw / 2) + sw / 2 + cw / 2; //position of the first letter

            //calculate center for angle calculation
            Vector3 center = new Vector3(transform.position.x, -Radius, transform.position.z);
            // This distance serves as the circle radius for every letter, so when the title sits
            // at x = 0, z = 0, a letter at the middle keeps its height.
            float distance = Vector3.Distance(new Vector3(0, transform.position.y, 0), center);


            for (int i = 0; i < Text.Length; i++)
            {
                if (Text[i] == ' ')
                    leftPos += sw + cw / 2;
                else
                {
                    //create a character
                    GameObject charObject = Instantiate(Character, transform);
                    charObject.name = "Character_" + Text[i].ToString().ToUpper();
                    charObject.transform.localPosition = new Vector3(leftPos, 0, 0);
                    leftPos += sw + cw;

                    //Rotate the char on a circle
                    if (Radius > 0)
                    {
                        // GetAngle gives the signed angle from +x to the line from the center to
                        // the letter. Subtracting 90 turns a letter straight above the center to
                        // 0°, and others tilt to follow the arc. The negative-radius branch adds
                        // 90 because its letters lie below the center.
                        float angle = GetAngle(center, charObject.transform.position) - 90;

                        charObject.transform.eulerAngles = new Vector3(0, 0, angle);
                        // The letter is pushed along the line from the center until it lies
                        // exactly distance away.
                        charObject.transform.position = CalculateCharacterPositionOnCircle(charObject.transform.position, center, distance);
                    }
                    else if (Radius < 0)
                    {
                        float angle = GetAngle(center, charObject.transform.position) + 90;

                        charObject.transform.eulerAngles = new Vector3(0, 0, angle);
                        charObject.transform.position = CalculateCharacterPositionOnCircle(charObject.transform.position, center, distance);
                    }

                    //set initial data for the character
                    TitleCharacter ch = charObject.GetComponent<TitleCharacter>();
                    characters.Add(ch);
                    ch.SetText(Text[i]);

                    //when we are playing, do not display any character
                    if (playing)
                        charObject.SetActive(false);
                }
            }
        }

        private Vector3 CalculateCharacterPositionOnCircle(Vector3 point, Vector3 origo, float radius)
        {
            // Moves point along the ray from origo to the given radius. For origo (0, -1000),
            // point (300, 0) and radius 1000: d ≈ 1044.03, nv ≈ 0.958, and the result is about
            // (287.3, -42.2, 0). The z value is dropped.
            float d = Mathf.Sqrt(Mathf.Pow(point.x - origo.x, 2) + Mathf.Pow(point.y - origo.y, 2));
            float nv = radius / d;
            float x = (1 - nv) * origo.x + nv * point.x;
            float y = (1 - nv) * origo.y + nv * point.y;

            return new Vector3(x, y, 0);
        }

        float GetAngle(Vector3 a, Vector3 b)
        {
            Vector2 AA = new Vector2(a.x, a.y);
            Vector2 BB = new Vector2(b.x, b.y);
            Vector2 v = BB - AA;

            // Vector2.Angle is unsigned (0–180), so the sign is taken from whether b lies below a.
            float cross = ((BB.y < AA.y) ? (-1) : (1));

            return Vector2.Angle(Vector2.right, v) * cross;
        }

        private int GetTextLengthWOSpaces()
        {
            int wosLength = 0;
            for (int i = 0; i < Text.Length; i++)
            {
                if (Text[i] != ' ')
                    wosLength++;
            }
            return wosLength;
        }

        private void Clean()
        {
            characters = new List<TitleCharacter>();
            TitleCharacter[] list = gameObject.GetComponentsInChildren<TitleCharacter>();
            foreach (TitleCharacter c in list)
            {
                // DestroyImmediate also works in edit mode and removes the letters at once, so the
                // rebuild that follows does not find stale children.
                DestroyImmediate(c.transform.gameObject);
            }
        }
    }
}
