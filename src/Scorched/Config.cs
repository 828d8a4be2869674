/*
 * Holds game-wide constants and settings read elsewhere, such as default volumes, file name
 * patterns, battle colours, camera timings and the audio pool cap.
 */
using UnityEngine;

namespace Scorched
{
	public static class Config
	{
		public const string Version = "1.4";
		public const int Revision = 522;

		public const string DefaultLanguage = "English";
		public const float DefaultMusicVolume = 0.7f;
		public const float DefaultSoundVolume = 0.6f;

		/// <summary>
		/// AudioController stops growing its sound pool here; past this, PlaySound logs and returns
		/// a handle with no player.
		/// </summary>
		public const int MaxNumberOfAudioSources = 40;
		
		public static bool Development { get { return false; } }
		public static bool Crypted = false;

		public const int CryptKey = 1970;

		public const string LocalDataFileName = "/scorched_local.data";
		public const string MissionFilePrefix = "/scorched_{0}.mission";
		public const string DefaultsFileName = "/defaults18529.data";

		public const int EventContainerMaxCapacity = 25;
		public const int MaintainedGameAreaBaseWidth = 1000;
		public const int MaintainedGameAreaHeight = 700;

		/// <summary>
		/// AutoLevelMission draws a random ground width between these bounds, and
		/// MinimumGroundWidth also floors the width derived from the number of units.
		/// </summary>
		public const float MinimumGroundWidth = 1.24f;
		public const float MaximumGroundWidth = 2.5f;

		//Battle
		public static Color32 TankColor = new Color32(0xf9, 0xd4, 0xae, 255);
		public static Color32 RocketColor = new Color32(0x7b, 0x85, 0xa5, 255);
		public static Color32 CannonColor = new Color32(0x9c, 0x7b, 0xa5, 255);

		public const float AimZoomCameraSize = 200f;
		public const float AimZoomStationaryWaiting = 0.3f;

		public const float CameraSpeedByKey = 5f;
		public const float NoteDisplayLength = 4f;
		public const float DoubleClickGap = 0.25f;
	}
}
