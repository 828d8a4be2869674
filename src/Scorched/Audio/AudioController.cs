/*
 * Runs a persistent singleton that plays music playlists on one AudioSource and sound effects on a
 * pool of AudioPlayer children. Music advances through its list whenever the source goes idle, and
 * PlayMusic fades the current clip out in Update_Music before the new list starts. Sounds take the
 * first free pooled player; the pool grows on demand up to Config.MaxNumberOfAudioSources, and
 * destroyed entries are pruned as lists are walked. Players flagged as time dependent are paused
 * while Time.timeScale is zero. Awake must build both the music source and the pool before the
 * volume setters run, since the setters write to them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CyviLin.Util;
using Scorched.Core.Data;
using UnityEngine;

namespace Scorched.Audio
{
	public class AudioController : MonoBehaviour
	{
		public static AudioController Instance = null;

		/************************************************************************/
		/* MUSIC PLAY                                                           */
		/* Manages music playback of the game                                   */
		/************************************************************************/
		private float musicVolume = 0.0f;
		private AudioSource MusicPlayer { get; set; }
		Music[] tracks;
		int musicIndex;
		bool musicPlayable;
		bool musicFading;
		float musicPrevVolume;

		public float MusicVolume {
			get { return this.musicVolume; }
			set {
				this.musicVolume = value;
				this.MusicPlayer.volume = this.musicVolume;
				// Exactly zero pauses and clears musicPlayable, so Update_Music stops advancing
				// tracks; a positive value resumes only if music was paused.
				if (this.musicVolume == 0)
					this.PauseMusic();
				else if (this.musicVolume > 0 && !this.musicPlayable)
					this.ResumeMusic();
			}
		}

		private void Awake_Music()
		{
			this.MusicPlayer = this.gameObject.AddComponent<AudioSource>();
			this.MusicPlayer.loop = false;
			this.PlayMusic(new Music[1]); //silence
			
			// Runs after PlayMusic above, so the setter already has a source to write to.
			this.MusicVolume = LocalData.Instance.MusicVolume;
		}

		public void PlayMusic(Music[] list)
		{
			this.musicIndex = 0;
			this.tracks = list;
			this.musicPlayable = true;

			// A playing clip is not cut off: Update_Music fades it out, stops it, and the idle
			// source then starts the new list from index 0.
			if (this.MusicPlayer.isPlaying)
			{
				this.musicFading = true;
				this.musicPrevVolume = this.MusicPlayer.volume;
			}
			else
			{
				PlayNextTrack();
			}
		}
		private void PlayNextTrack()
		{
			// The clip is loaded by the track's string form under Musics/, and the index wraps
			// after the last entry, so three tracks play 0, 1, 2, 0 and so on.
			this.MusicPlayer.clip = Resources.Load<AudioClip>("Musics/" + this.tracks[this.musicIndex]);
			if (this.musicIndex < this.tracks.Length - 1)
				musicIndex++;
			else
				this.musicIndex = 0;

			this.MusicPlayer.Play();
		}

		private void Update_Music()
		{
			if (!this.musicPlayable) return;

			if (this.musicFading)
			{
				if (this.MusicPlayer.volume > 0)
				{
					// At 0.35 volume per second, fading from 0.7 takes about two seconds.
					this.MusicPlayer.volume -= 0.35f * Time.deltaTime;
				}
				else
				{
					this.musicFading = false;
					this.MusicPlayer.Stop();
					// The volume is restored after stopping so the next track plays at the set
					// MusicVolume. The next frame sees the source idle and starts the new
					// list.
					this.MusicPlayer.volume = this.musicVolume;
				}
			}
			else
			{
				// Clips do not loop, so a finished clip leaves the source idle and the next track
				// starts on the following frame.
				if (!this.MusicPlayer.isPlaying && this.tracks.Length > 0)
				{
					PlayNextTrack();
				}
			}
		}

		public void ResumeMusic()
		{
			this.musicPlayable = true;
			this.MusicPlayer.Play();
		}
		public void PauseMusic()
		{
			this.musicPlayable = false;
			this.MusicPlayer.Pause();
		}

		/************************************************************************/
		/* SOUND PLAY                                                            */
		/* Manages sound playback of the game                                   */
		/************************************************************************/

		#region SoundPlayback
		private float soundVolume = 0.0f;
		private List<AudioPlayer> SoundPlayers;
		private bool timeDependantPaused = false;

		public float SoundVolume
		{
			get { return this.soundVolume; }
			set
			{
				this.soundVolume = value;
				// Removing an entry shifts the next one into slot i, so i is stepped back to avoid
				// skipping it.
				for (int i = 0; i < this.SoundPlayers.Count; i++)
				{
					if (this.SoundPlayers[i] == null)
					{
						this.SoundPlayers.RemoveAt(i);
						i--;
						continue;
					}
					this.SoundPlayers[i].Volume = this.soundVolume;
				}
			}
		}

  
		private void Awake_Sound()
		{
			this.SoundPlayers = new List<AudioPlayer>();
			// Five players are made up front; PlaySound adds more only when all are busy.
			this.SoundPlayers.Add(AudioPlayer.CreatePlayer(gameObject));
			this.SoundPlayers.Add(AudioPlayer.CreatePlayer(gameObject));
			this.SoundPlayers.Add(AudioPlayer.CreatePlayer(gameObject));
			this.SoundPlayers.Add(AudioPlayer.CreatePlayer(gameObject));
			this.SoundPlayers.Add(AudioPlayer.CreatePlayer(gameObject));

			this.SoundVolume = LocalData.Instance.SoundVolume;
		}

		/// <summary>
		/// External players receive volume changes and time-dependent pausing, but PlaySound never
		/// picks them because it skips any player with External set.
		/// </summary>
		public void AddExternal(AudioPlayer player)
		{
			if (!this.SoundPlayers.Contains(player))
			{
				player.External = true;
				this.SoundPlayers.Add(player);
			}
		}
		public void RemoveExternal(AudioPlayer player)
		{
			if (this.SoundPlayers.Contains(player))
				this.SoundPlayers.Remove(player);
		}

		/// <summary>
		/// Plays one of a number of sounds, chosen at random.
		/// </summary>
		/// <param name="sounds"></param>
		public void PlaySound(params Sound[] sounds)
		{
			// The chosen sound plays with no pitch or volume variation.
			Sound s = sounds[Rnd.Range(0, sounds.Length)];
			PlaySound(s, 0f);
		}

		// Plays the sound on one of the AudioSources
		public SoundHandle PlaySound(Sound sound, float dynaRange=0)
		{
			bool played = false;
			AudioPlayer player = null;
			// A player qualifies only if its source is active and enabled, not playing, not paused
			// and not external.
			for (int i = 0; i < this.SoundPlayers.Count; i++)
			{
				player = this.SoundPlayers[i];
				if (player == null)
				{
					// A destroyed player is dropped and the whole search restarts from the first
					// entry.
					this.SoundPlayers.RemoveAt(i);
					return PlaySound(sound, dynaRange);
				}

				if (player.Source.isActiveAndEnabled &&  !player.Source.isPlaying && !player.Paused && !player.External)
				{
					//Load the sound
					player.Source.clip = LoadSound(sound);

					// With dynaRange 0.1, pitch falls between 0.9 and 1.1 and volume between 0.8
					// and 1.3 times SoundVolume.
					if (dynaRange != 0)
					{
						player.Source.pitch = Rnd.Range(1.0f - dynaRange, 1.0f + dynaRange);
						player.Volume = SoundVolume * Rnd.Range(0.8f, 1.3f);
					}
					else
					{
						player.Source.pitch = 1;
						player.Volume = SoundVolume;
					}

					//Play this!
					player.Source.Play();
					// A reused player may have served a time-dependent sound, so the flag is
					// cleared here and set again only by PlayTimescaleDependantSound.
					player.TimeDependant = false;
					played = true;
					break;
				}
			}
			if (!played)
			{
				// The recursion ends once the new player is picked or the pool reaches the cap,
				// after which the caller gets a handle with no player.
				if (this.SoundPlayers.Count < Config.MaxNumberOfAudioSources )
				{
					this.SoundPlayers.Add(AudioPlayer.CreatePlayer(gameObject));
					return PlaySound(sound, dynaRange);
				}

				Debug.Log("No AudioSource available: " + sound );
				return SoundHandle.CreateVoid();
			}

			// Creating the handle expires any handle the player held, so earlier holders see
			// IsExpired.
			return new SoundHandle(player);
		}

		/// <summary>
		/// Plays a sound that pauses while the game is paused.
		/// </summary>
		/// <param name="sound"></param>
		/// <returns></returns>
		public SoundHandle PlayTimescaleDependantSound(Sound sound, float dynaRange = 0f)
		{
			SoundHandle id = PlaySound(sound, dynaRange);
			// A void handle has no player, so there is nothing to flag.
			if (id.Player != null)
				id.Player.TimeDependant = true;
			return id;
		}
		

		public void PlaySoundDelayed(Sound sound, float delay)
		{
			StartCoroutine(PlaySoundInternal(sound, delay));
		}

		protected IEnumerator PlaySoundInternal(Sound sound, float delay)
		{
			yield return new WaitForSeconds(delay);
			PlaySound(sound);
		}

		//Loads the sound.
		public static AudioClip LoadSound(Sound effect)
		{
			return Resources.Load<AudioClip>("Sounds/" + effect);
		}


		private void Update_Sound()
		{
			//Game pause
			if (Time.timeScale == 0 && !this.timeDependantPaused)
			{
				this.timeDependantPaused = true;
				this.PauseTimeDependantSounds();
			}
			else if (Time.timeScale != 0 && this.timeDependantPaused)
			{
				this.timeDependantPaused = false;
				this.ResumeTimeDependantSounds();
			}

		}

		private void PauseTimeDependantSounds()
		{
			for (int i = 0; i < this.SoundPlayers.Count; i++)
			{
				if (this.SoundPlayers[i] == null)
				{
					this.SoundPlayers.RemoveAt(i);
					i--;
					continue;
				}
				if (this.SoundPlayers[i].TimeDependant)
					this.SoundPlayers[i].Pause();
			}
		}
		private void ResumeTimeDependantSounds()
		{
			for (int i = 0; i < this.SoundPlayers.Count; i++)
			{
				if (this.SoundPlayers[i] == null)
				{
					this.SoundPlayers.RemoveAt(i);
					i--;
					continue;
				}
				if (this.SoundPlayers[i].TimeDependant)
					this.SoundPlayers[i].Resume();
			}
		}

		#endregion
		
		private void Awake()
		{
			// The first instance becomes Instance and survives scene loads.
			if (AudioController.Instance == null)
			{
				AudioController.Instance = this;
			}
			else if (AudioController.Instance != this)
			{
				Destroy(this.gameObject);
			}
			gameObject.name = "AudioController";
			DontDestroyOnLoad(gameObject);

			// Each setup step finishes by applying the volume stored in LocalData.
			this.Awake_Music();
			this.Awake_Sound();

		}

		private void Update()
		{
			this.Update_Music();
			this.Update_Sound();
		}
	}
}
