/*
 * Wraps the particle system on the same object. The IsPlaying field, not the system's own state,
 * decides whether StartSmoke calls Play, so repeated starts are ignored. StopSmoke always stops
 * the system and clears the flag. While the smoke plays, Update forces a fixed world rotation, so
 * the emission direction ignores the parent's tilt.
 */
using UnityEngine;
using UnityEngine.UI;
using Scorched.Core.Battle;

namespace Scorched.Units
{
    // Controlls smoke spawned by tank
    public class SmokeControl : MonoBehaviour
    {
        public ParticleSystem Particles { get; set; }

        private bool IsPlaying;

        void Awake()
        {
            Particles = GetComponent<ParticleSystem>();
        }

        // Starts smoke
        public void StartSmoke()
        {
            if (IsPlaying)
                return;

            Particles.Play();
            IsPlaying = true;
        }

        // Stops smoke
        public void StopSmoke()
        {
            Particles.Stop();
            IsPlaying = false;
        }

        // Update is called once per frame
        void Update()
        {
            if (!IsPlaying)
                return;

            transform.eulerAngles = new Vector3(-90, -90, 90);
        }
    }
}
