/*
 * Toggles the Light on and off forever, waiting at least time seconds, counted by subtracting
 * frame times, between toggles.
 */
using UnityEngine;
using System.Collections;

/* --------------------------------------------------------
 * 
 * Simple script to make a light flicker
 * edit the time to taste!
 * 
 * --------------------------------------------------------
 *  */

[RequireComponent(typeof(Light))]
public class WFX_LightFlicker : MonoBehaviour
{
	private float timer;
	public float time = 0.05f;

	void Start()
	{
		this.timer = this.time;
		this.StartCoroutine("Flicker");
	}

	IEnumerator Flicker()
	{
		while (true)
		{
			this.GetComponent<Light>().enabled = !this.GetComponent<Light>().enabled;
			do
			{
				this.timer -= Time.deltaTime;
				yield return null;
			}
			while (this.timer > 0);

			// Any overshoot is dropped; at 60 frames per second a time of 0.05 lasts about three
			// frames.
			this.timer = this.time;
		}
	}
}
