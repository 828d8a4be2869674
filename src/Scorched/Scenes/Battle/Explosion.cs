/*
 * Plays a particle explosion, optionally tinted, and returns it to the object pool after the
 * particle system's main duration.
 */
using System.Collections;
using Scorched.Audio;
using CyviLin.Util;
using UnityEngine;

namespace Scorched.Scenes.Battle {
    public class Explosion : MonoBehaviour {

        private ParticleSystem explosion;
        private ParticleSystem.MinMaxGradient startColor;

        private void Awake() {
            explosion = GetComponent<ParticleSystem>();
            // Keeps the prefab's start colour, so passing Color.clear restores it after an earlier
            // tint.
            startColor = explosion.main.startColor;
        }


        public void Ignition(Color color) {
            var main = explosion.main;
            main.startColor = color!=Color.clear ? color : startColor;
            explosion.Play();
            StartCoroutine(Recycle());
        }

        IEnumerator Recycle() {
            yield return new WaitForSeconds(explosion.main.duration);
            ObjectPool.Instance.Recycle(gameObject);
        }
    }
}
