/*
 * Keeps per-device settings and progress in a persistent singleton. Update loads the user-specific
 * save through Persistent; if none loads, it builds a record from configured defaults and saves
 * it. ValuesUpgrade then fills missing entries in the free-form Values object. The instantiation
 * flag makes Instance return null during Update instead of starting another one, because
 * Persistent's load and save paths read LocalData.Instance for the user key.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Scorched.Core.Player;

namespace Scorched.Core.Data
{
	public class LocalData : Persistent
	{
		//#########################################################
		// Enum
		//#########################################################
		public enum Keys
		{
			Rated,
			RateCounter
		}

		//#########################################################
		// Object
		//#########################################################
		public          LocalData() {}
        [JsonIgnore]
        private static  LocalData instance;
        [JsonIgnore]
        private static  bool instantiation = false;
        public  Language Language;
        public  bool GamePurchased;
        public  int  SpentMoney;
        public  float  MusicVolume;
        public  float  SoundVolume;
        public  List<string> MissionNames;

        //#########################################################
        // Property
        //#########################################################
        public static LocalData Instance
		{
			get 
            {
				if(instance==null && !instantiation)
                {
                    Update();
                }
                return instance;
			}
		}
		public static void Update()
		{
			instantiation = true;

            instance = Load<LocalData>(Config.LocalDataFileName, true);			
			if (instance == null)
			{
				instance = CreateNew();
				instance.Save(Config.LocalDataFileName, true);
			}

            // Runs on loaded and fresh records alike, so an older save without Values gains both
            // keys.
            instance.ValuesUpgrade();
			instantiation = false;
		}

		public  bool    DeviceRegistered
		{ get; set; }
		public  LocalPlayer LocalPlayer
		{ get; set; }
		public  bool BattleHelpFoilNeeded
		{ get; set; }		
		public  bool HangarHelpFoilNeeded
		{ get; set; }		
		public  int  GameStarts
		{ get; set; }

		//#########################################################
		// New Persistent() 
		//#########################################################
		private static LocalData CreateNew()
		{
			LocalData localData = new LocalData();

			localData.DeviceRegistered  = false;
			localData.BattleHelpFoilNeeded = true;
			localData.HangarHelpFoilNeeded = true;

			// Enum.Parse throws if Config.DefaultLanguage names no Language member.
			localData.Language		    = (Language)Enum.Parse(typeof(Language), Config.DefaultLanguage);
			localData.GamePurchased		= false;
			localData.SpentMoney		= 0;
			localData.MusicVolume		= Config.DefaultMusicVolume;
			localData.SoundVolume		= Config.DefaultSoundVolume;
            localData.MissionNames      = new List<string>();
			// Seeds the list with the persistent name of the default career mission.
			localData.MissionNames.Add(Mission.ReadFromDefault("career").PersistentName);
			localData.GameStarts		= 0;

			localData.LocalPlayer		= new LocalPlayer();

			return localData;
		}

		//#########################################################
		// Values
		// On upgrades use this method
		//#########################################################
		public JObject Values{ get; set; }
		public static  T Get<T>(Keys name) 
		{ 
			// A missing key yields default(T), e.g. 0 for int, instead of throwing.
			if (Instance.Values.GetValue(name.ToString()) == null) return default(T);
			return Instance.Values[name.ToString()].Value<T>(); 
		}
		public static  void Set(Keys name, JToken value) 
		{ 
			// Only changes memory; nothing is written until a later Save.
			Instance.Values[name.ToString()] = value;
		}

		private void ValuesUpgrade() 
		{
			bool save = false;

			if (Values == null)
			{
				Values  = new JObject();
				save = true;

			}
			if (Values[Keys.Rated.ToString()] == null)
			{
				Values[Keys.Rated.ToString()] = false;
				save = true;
			}
			if (Values[Keys.RateCounter.ToString()] == null)
			{
				// Starts from Defaults.RateNagFreq; if that path is absent, Defaults.Get returns
				// 0.
				Values[Keys.RateCounter.ToString()] = Defaults.Get<int>("Defaults.RateNagFreq");
				save = true;
			}			


			// Save without a file name reuses the one recorded by Load or the first Save, and it
			// stamps Saved with the current time.
			if (save) Save();
		}
	}
}
