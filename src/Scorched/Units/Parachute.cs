/*
 * A parachute visual that stays inactive and folded at x = -90 until Open is called. Open
 * activates it and unfolds it to z = -10 in 0.25 s. After that, RockingRight and RockingLeft chain
 * through completion callbacks to swing it between -10 and 10 every 1.5 s, with no end. Close
 * starts a 0.5 s fold back to -90. The fold's callback deactivates the object only if Opened is
 * still false, so reopening during the fold keeps it visible. The Opened flag stops a repeated
 * Open or Close from restarting animations and replaying sounds.
 */
using Scorched.Core.Battle;
using static CyviLin.Util.Animaton;
using CyviLin.Util;
using UnityEngine;
using Scorched.Audio;

namespace Scorched.Units
{
    // Parachute element
    public class Parachute: MonoBehaviour
    {
        public bool Opened { get; set; }

        public bool Closed { get { return !Opened; } }

        // animation of rocking parachute
        AnimatonVector3 animRocking = new AnimatonVector3();

        // Use this for initialization
        void Awake()
        {
            Opened = false;
            transform.eulerAngles = new Vector3(-90, 0, 0);

            gameObject.SetActive(false);
        }

        // Opens paracchute
        public void Open()
        {
            if (Opened)
                return;

            gameObject.SetActive(true);
            animRocking.StartAnimation(AnimType.ConstantTime, new Vector3(-90, 0, 0), new Vector3(0, 0, -10), 0.25f, RockingRight);

            Opened = true;

            AudioController.Instance.PlaySound(Sound.parachute_open);
        }

        // Closes it
        public void Close()
        {
            if (!Opened)
                return;

            // The fold always starts from (0, 0, 0), not from the current rocking angle, so a
            // parachute tilted at 10 snaps upright before folding.
            animRocking.StartAnimation(AnimType.ConstantTime, new Vector3(0, 0, 0), new Vector3(-90, 0, 0), 0.5f, AnimFinished);
            Opened = false;

            AudioController.Instance.PlaySound(Sound.parachute_close);
        }

        void RockingRight()
        {
            animRocking.StartAnimation(AnimType.ConstantTime, new Vector3(0, 0, -10), new Vector3(0, 0, 10), 1.5f, RockingLeft);
        }

        void RockingLeft()
        {
            animRocking.StartAnimation(AnimType.ConstantTime, new Vector3(0, 0, 10), new Vector3(0, 0, -10), 1.5f, RockingRight);
        }

        void AnimFinished()
        {
            gameObject.SetActive(Opened);
        }

        // Update is called once per frame
        void Update()
        {
            if (animRocking.IsAnimating)
                transform.eulerAngles = animRocking.Actual;
        }
    }
}
