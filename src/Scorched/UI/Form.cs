/*
 * Base for panels that slide in from above with a small bounce and slide back out. Start records
 * the resting position, derives an off-screen position and an overshoot position from it, then
 * parks the panel hidden; the public calls run Start themselves if Unity has not done so yet.
 * CallIn animates from the current position to the overshoot and then to rest. CallOut animates
 * from rest to the overshoot and then off-screen, after which Hide deactivates the panel, tells
 * the scene controller and runs the finish action. LateUpdate copies the running animation's
 * position to the transform each frame.
 */
using CyviLin.Util;
using Scorched.Audio;
using Scorched.Scenes;
using Scorched.Scenes.Battle;
using Scorched.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Scorched.UI
{
    public class Form : MonoBehaviour
    {
        private bool initialised = false;
        private AnimatonVector3 animPos = new AnimatonVector3();

        public bool FormIsOnScreen
        {
            get
            {
                if (!initialised) Start();
                return gameObject.activeSelf;
            }
        }
        public bool Sounds { get; set; }
        public bool Modal { get; set; }
        protected Vector3 originalPosition;
        protected Vector3 outsidePosition;
        protected Vector3 middlePosition;
        private System.Action finishAction;
        private bool isCalled = false;
        private bool isCloseAll = false;

        private void Awake()
        {
            Modal = false;
            Sounds = true;
        }
        protected void Start()
        {
            if (initialised) return;

            initialised = true;
            Sounds = true;
            SceneController.Base.SubscribeForm(this);

            originalPosition = transform.localPosition;

            outsidePosition = new Vector3(originalPosition.x, originalPosition.y, originalPosition.z);
            // For example, with orthographic size 5 and height 200, the off-screen y is original +
            // 105 and the overshoot y is original - 25.
            outsidePosition.y += Camera.main.orthographicSize + ((RectTransform)this.transform).sizeDelta.y / 2;

            middlePosition = new Vector3(originalPosition.x, originalPosition.y, originalPosition.z);
            middlePosition.y -= ((RectTransform)this.transform).sizeDelta.y / 8;

            transform.localPosition = outsidePosition;
            gameObject.SetActive(false);
        }

        public void CallBack()
        {
            if (!initialised) Start();
            // A call made mid-animation cancels that animation and starts again from the current
            // position.
            if (FormIsOnScreen || isCalled) animPos.StopAnimation();

            isCalled = true;
            gameObject.SetActive(true);
            animPos.StartAnimation(Animaton.AnimType.ConstantTime, transform.localPosition, middlePosition, 0.2f, CallInSecond);
            if (Sounds)
                AudioController.Instance.PlaySound(Sound.form_open);
            SceneController.Base.OnOpen(this);
        }

        public void CallIn(System.Action finish = null)
        {
            CallBack();
            // Stored after CallBack. It only runs from Hide, once a later CallOut finishes, and
            // passing null here clears any earlier action.
            finishAction = finish;
        }

        void CallInSecond()
        {
            animPos.StartAnimation(Animaton.AnimType.ConstantTime, middlePosition, originalPosition, 0.1f, () => isCalled = false);
        }

        public void CallOut(bool closeAll = false)
        {
            isCloseAll = closeAll;

            if (!initialised) Start();

            if (!FormIsOnScreen) return;

            // isCalled stays true through every animation stage, so a close request made during an
            // open or close animation is ignored.
            if (isCalled) return;

            isCalled = true;
            animPos.StartAnimation(Animaton.AnimType.ConstantTime, originalPosition, middlePosition, 0.1f, CallOutSecond);
            if (Sounds)
                AudioController.Instance.PlaySound(Sound.form_close);
        }

        void CallOutSecond()
        {
            animPos.StartAnimation(Animaton.AnimType.ConstantTime, middlePosition, outsidePosition, 0.2f, Hide);
        }

        protected void Hide()
        {
            gameObject.SetActive(false);
            isCalled = false;
            SceneController.Base.OnClose(this);
            // A close started with closeAll skips the finish action.
            if (!isCloseAll)
                if (finishAction != null)
                    finishAction();
        }

        private void LateUpdate()
        {
            if (animPos.IsAnimating) transform.localPosition = animPos.Actual;
        }
    }
}
