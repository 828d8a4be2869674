/*
 * Wraps one AudioSource on its own child GameObject, created through CreatePlayer. It remembers
 * the last volume set, tracks whether it paused a playing clip, and runs optional fade-in or
 * fade-out animations whose volume Update copies into the source each frame. A SoundHandle links a
 * caller to the player until the player is given a newer handle.
 */
using CyviLin.Util;
using static CyviLin.Util.Animaton;
using UnityEngine;

namespace Scorched.Audio
{
	public class AudioPlayer : MonoBehaviour
	{
		public AudioSource Source { get; set; }

		private SoundHandle handle = null;
		public SoundHandle Handle
		{
			get { return handle; }
			set
			{
				// Only the latest handle holder keeps a live reference.
				if (this.handle != null)
				{
					this.handle.Expire();
				}
				this.handle = value;
			}
		}

		public bool External { get; set; }

		/// <summary>
		/// Is this audio player a time dependent? (will it pause when the game pauses)
		/// </summary>
		public bool TimeDependant { get; set; }

		private float originalVolume;
		/// <summary>
		/// The stored value is what Play restores and what fades start from or aim for.
		/// </summary>
		public float Volume
		{
			get { return this.Source.volume; }
			set 
			{
				this.Source.volume = value;
				this.originalVolume = value;
			}
		}

		public bool Paused { get; set; }

		#region Fading

		enum Fading { None, FadeIn, FadeOut };

		private AnimatonFloat animVolume = new AnimatonFloat();
		private Fading fading = Fading.None;

		#endregion
		
		//Factory function: Creates a new AudioPlayer as a child of the specified GameObject
		public static AudioPlayer CreatePlayer(GameObject controller)
		{
			GameObject go = new GameObject("AudioPlayer");
			go.transform.parent = controller.transform;
			AudioPlayer player = go.AddComponent<AudioPlayer>();
			player.Initialise(go);

			player.External = false;
			player.Paused = false;
			player.TimeDependant = false;
			return player;
		}

		private void Initialise(GameObject go)
		{
			this.Source = go.AddComponent<AudioSource>();
			this.Source.loop = false;
		}

		/// <summary>
		/// If a clip is already playing, any running fade stops and the volume jumps back to the
		/// stored value; otherwise a nonzero fadeInTime ramps from 0 to it.
		/// </summary>
		public void Play(float fadeInTime = 0)
		{
			this.Source.volume = this.originalVolume;
			if (Source.isPlaying)
			{
				if (this.animVolume.IsAnimating)
				{
					this.animVolume.StopAnimation();
				}
			}
			else
			{
				if (fadeInTime != 0)
				{
					this.fading = Fading.FadeIn;
					this.animVolume.StartAnimation(AnimType.ConstantTime, 0, this.originalVolume, fadeInTime, FadedIn);
					this.Source.volume = this.animVolume.Actual;
				}
				Source.Play();
			}
		}

		public void Pause()
		{
			// Paused is set only when a playing clip was paused, so Resume never restarts a clip
			// that had stopped.
			if (Source.isPlaying)
			{
				Source.Pause();
				this.Paused = true;
			}
		}
		public void Resume()
		{
			if (this.Paused)
			{
				Source.Play();
				this.Paused = false;
			}
		}

		private void FadedIn()
		{
			this.fading = Fading.None;
		}

		public void FadeOut(float time)
		{
			if (!this.Source.isPlaying)
			{
				return;
			}
			// A second call during a running fade-out is ignored so the fade does not restart from
			// full volume.
			if (this.fading == Fading.FadeOut && this.animVolume.IsAnimating)
			{
				return;
			}
			this.animVolume.StartAnimation(AnimType.ConstantTime, this.originalVolume, 0, time, FadedOut);
			this.fading = Fading.FadeOut;
		}
		/// <summary>
		/// Runs when the fade-out animation ends, leaving the source stopped and idle for reuse.
		/// </summary>
		private void FadedOut()
		{
			this.Source.Stop();
			this.Source.loop = false;
			this.fading = Fading.None;
		}

		#region MonoBehaviour
		void Update()
		{
			// Fade progress reaches the source only through this per-frame copy.
			if (this.animVolume.IsAnimating)
			{
				this.Source.volume = this.animVolume.Actual;
			}
		}
		#endregion
	}
}
