/*
 * Drives one pooled supply crate. Drop resets it, places it above the field and starts its
 * parachute rocking, and the first collision stops the rocking. A live unit touching it, or a call
 * to Hit, applies the contents and recycles the crate, with BoxBlower's effect for player units.
 * Otherwise it fades after a configured delay. Leaving the field sideways or falling below the
 * dashboard also recycles it, and PutBackLost makes a crate lost over the side request a new drop.
 */
using System;
using System.Collections;
using CyviLin.Util;
using Scorched.Audio;
using Scorched.Core;
using Scorched.Core.Battle;
using Scorched.Core.Data;
using Scorched.Core.Evaluate;
using Scorched.Units;
using Scorched.Units.AI;
using Scorched.Units.Armament;
using UnityEngine;

namespace Scorched.Scenes.Battle
{
    public class Box: MonoBehaviour, HitTarget
    {
        public BoxParachute Parachute;
        public Sprite Crate;
        public Sprite Booty;

        /// <summary>
        /// A fresh id from SceneController on each Drop, returned by GetUid.
        /// </summary>
        private int uid;
        private SpriteRenderer BoxImage;

        /// <summary>
        /// Keeps the expiry timer to one per drop.
        /// </summary>
        private Coroutine crExpire;
        /// <summary>
        /// True from Drop until the first contact; it also ends the rocking chain.
        /// </summary>
        private bool isRotating;
        private bool hit;

        private AnimatonVector3 animRocking = new AnimatonVector3();
        private AnimatonInt animCrateDisappearing = new AnimatonInt();

        public BoxBlower BoxBlower { get; set; }

        private BoxType Type { get; set; }
        private int Amount { get; set; }
        private bool PutBackLost { get; set; }

        private void Awake()
        {
            BoxImage = GetComponent<SpriteRenderer>();
            BoxImage.gameObject.SetActive(false);
        }

        /// <summary>
        /// Pooled boxes are reused, so every per-drop field is reset here.
        /// </summary>
        public void Drop(BoxType type, int value, float horizontalPosition, bool putBackLost)
        {
            uid = SceneController.GetNextUid;

            isRotating = true;
            hit = false;
            crExpire = null;
            Type = type;
            Amount = value;
            PutBackLost = putBackLost;

            BoxImage.sprite = type == BoxType.Booty ? Booty : Crate;
            // horizontalPosition is a percentage of the ground width: 50 drops mid-field.
            float x = Ground.Instance.Width * horizontalPosition / 100f;
            // Twice the orthographic size is the view's full height; the sprite's height is added
            // on top.
            float y = Camera.main.orthographicSize * 2 + BoxImage.sprite.bounds.size.y;
            transform.localPosition = new Vector3(x, y, 0);

            // Stops a fade or rocking left from a previous use so it does not carry into this
            // drop.
            if (animCrateDisappearing.IsAnimating)
                animCrateDisappearing.StopAnimation();

            if (animRocking.IsAnimating)
                animRocking.StopAnimation();

            BoxImage.gameObject.SetActive(true);
            GetComponent<Rigidbody2D>().simulated = true;

            Animaton.SetTransparency(BoxImage, 255);

            Parachute.Open();
            RockingRight();
        }

        /// <summary>
        /// Swings between -10 and 10 degrees on z, each swing starting the opposite one when it
        /// ends; once isRotating is false, the next swing is not started.
        /// </summary>
        private void RockingRight()
        {
            if (isRotating)
                animRocking.StartAnimation(Animaton.AnimType.ConstantTime, new Vector3(0, 0, -10), new Vector3(0, 0, 10), 1, RockingLeft);
        }

        private void RockingLeft()
        {
            if (isRotating)
                animRocking.StartAnimation(Animaton.AnimType.ConstantTime, new Vector3(0, 0, 10), new Vector3(0, 0, -10), 1, RockingRight);
        }

        private void Update()
        {
            if (transform.localPosition.y < -Dashboard.Height + 50)
                ObjectPool.Instance.Recycle(gameObject);

            // Reaching either side of the ground recycles the crate, after requesting a new drop
            // when PutBackLost is set.
            if (transform.localPosition.x <= 0 || transform.localPosition.x >= Ground.Instance.Width)
            {
                if (PutBackLost)
                    SceneController.Instance<BattleSceneController>().BoxManager.Drop();

                ObjectPool.Instance.Recycle(gameObject);
            }

            if (animRocking.IsAnimating)
            {
                transform.eulerAngles = animRocking.Actual;
                // The parachute turns the opposite way at half the angle.
                Parachute.transform.eulerAngles = animRocking.Actual * -0.5f;
            }

            if (animCrateDisappearing.IsAnimating)
                animCrateDisappearing.SetTransparency(BoxImage);
        }

        /// <summary>
        /// The first contact closes the parachute. A contact that is not a live unit starts a single
        /// expiry timer; after a pickup, further contacts are ignored.
        /// </summary>
        private void OnCollisionEnter2D(Collision2D ocollider)
        {
            if (hit)
                return;

            if (isRotating)
            {
                AudioController.Instance.PlaySound(Sound.boxthump, 0.2f);

                isRotating = false;
                animRocking.StopAnimation();
                Parachute.Close();
            }

            if (ocollider.gameObject.tag == "Unit" && ocollider.gameObject.GetComponent<Unit>().Alive)
                Hit(ocollider.gameObject.GetComponent<Unit>());
            else if (crExpire == null)
                crExpire = StartCoroutine(StartExpire());
        }

        /// <summary>
        /// Scaled time, so pausing time delays the expiry; the fade then recycles the crate.
        /// </summary>
        private IEnumerator StartExpire()
        {
            yield return new WaitForSeconds(Defaults.Get<float>("Boxes.Expires"));

            animCrateDisappearing.StartAnimation(Animaton.AnimType.ConstantTime, 255, 0, 0.5f, () =>
            {
                ObjectPool.Instance.Recycle(gameObject);
            });
        }

        public float GetDistance(Projectile projectile)
        {
            return Vector3.Distance(projectile.transform.position, transform.position);
        }

        public int GetUid()
        {
            return uid;
        }

        /// <summary>
        /// Dead units are ignored. The hit flag blocks further collision handling, and physics is
        /// switched off so the crate stays put during its 0.15 fade.
        /// </summary>
        public void Hit(Unit unit, Projectile projectile = null, float effectiveness = 0)
        {
            if (!unit.Alive)
                return;

            hit = true;

            GetComponent<Rigidbody2D>().simulated = false;
            animCrateDisappearing.StartAnimation(Animaton.AnimType.ConstantTime, 255, 0, 0.15f);

            Parachute.Close();

            AudioController.Instance.PlaySound(Sound.crash, 0.2f);


            switch (Type)
            {
                // Amount applies to the four supply types; a booty crate adds one to StatBooty
                // instead.
                case BoxType.Ammo: unit.AdjustAmmunitionOfActiveWeapon(Amount); break;
                case BoxType.Fuel: unit.AdjustFuel(Amount); break;
                case BoxType.Parachute: unit.AdjustParachute(Amount); break;
                case BoxType.Armour: unit.AdjustArmour(Amount); break;
                case BoxType.Booty: unit.StatBooty++; break;
            }
            // Each pickup counts as one box consumed for the objective.
            Objective.Instance.Challenge.Consumed(Asset.Box, 1);

            if (Type != BoxType.Booty)
                unit.NotifyStrategy(Notification.DestroyedBox, transform.localPosition);

            // Player pickups recycle only when BoxBlower's effect ends, so BoxBlower must be set;
            // other units' pickups recycle after 0.7.
            if (unit.IsPlayerControlled)
                BoxBlower.Blow(Type, () => ObjectPool.Instance.Recycle(gameObject));
            else
                StartCoroutine(WaitWithParachuteClose());
        }

        private IEnumerator WaitWithParachuteClose()
        {
            yield return new WaitForSeconds(0.7f);
            ObjectPool.Instance.Recycle(gameObject);
        }
    }
}
