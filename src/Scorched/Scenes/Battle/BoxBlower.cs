/*
 * Plays the pickup effect for a box: the image shows the box type's sprite at full opacity, grows
 * to 25 times its size while fading out over 0.75 and calls the given action when the fade ends.
 */
using CyviLin.Util;
using Scorched.Audio;
using Scorched.Core.Battle;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Scorched.Scenes.Battle
{
    public class BoxBlower : MonoBehaviour
    {
        public Sprite Ammo;
        public Sprite Fuel;
        public Sprite Parachute;
        public Sprite Armour;
        public Sprite Booty;

        private Image Image;

        private AnimatonInt animTransparency = new AnimatonInt();
        private AnimatonVector3 animBlow = new AnimatonVector3();

        void Awake()
        {
            Image = GetComponent<Image>();
        }

        public void Blow(BoxType type, Action finished)
        {
            Animaton.SetTransparency(Image, 255);

            // A type with no case keeps the previous sprite.
            switch (type)
            {
                case BoxType.Ammo: Image.sprite = Ammo; break;
                case BoxType.Fuel: Image.sprite = Fuel; break;
                case BoxType.Parachute: Image.sprite = Parachute; break;
                case BoxType.Armour: Image.sprite = Armour; break;
                case BoxType.Booty: Image.sprite = Booty; break;
            }

            AudioController.Instance.PlaySound(Sound.firework, 0.25f);

            animTransparency.StartAnimation(Animaton.AnimType.ConstantTime, 255, 0, 0.75f, finished);
            // Scale follows the fade's progress, so growth and fade end together.
            animBlow.BindAnimation(animTransparency, new Vector3(1, 1, 1), new Vector3(25, 25, 1));
        }

        /// <summary>
        /// Values are written only while fading, so afterwards the image stays transparent at its
        /// last scale.
        /// </summary>
        void Update()
        {
            if (animTransparency.IsAnimating)
            {
                animTransparency.SetTransparency(Image);
                transform.localScale = animBlow.Actual;
            }
        }
    }
}
