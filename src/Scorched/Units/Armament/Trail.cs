/*
 * Drives a projectile's trail particles: StartTrail loops and plays them, while StopTrail only
 * clears looping, so emission ends after the current cycle.
 */
using UnityEngine;

namespace Scorched.Units.Armament
{
    public class Trail : MonoBehaviour
    {


        private ParticleSystem particle;
        private ParticleSystem.MainModule particleMain;

        private void Awake()
        {
            particle = GetComponent<ParticleSystem>();
            particleMain = particle.main;
        }

        public void StartTrail()
        {
            particleMain.loop = true;
            particle.Play();
        }
        public void StopTrail()
        {
            particleMain.loop = false;
        }
    }
}
