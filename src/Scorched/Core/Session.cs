/*
 * Keeps one session object alive across scene loads: the first instance survives through
 * DontDestroyOnLoad, and any later copy destroys itself. Start begins an IP lookup that ends in
 * OnIPObtained reporting the game start. Once the uplink opens, the device is registered a single
 * time, and pausing or quitting closes the uplink. The nag and ad properties decrement their
 * counters on each read, so reading them changes state.
 */
using System;
using Wellaren.Uplink;
using CyviLin.Util;
using Scorched.Communication;
using Scorched.Core.Data;



namespace Scorched.Core
{
    /// <summary>
    /// Awake, Start and the application callbacks are Unity message names, called by the engine
    /// because IPRequester derives from MonoBehaviour.
    /// </summary>
    public class Session : IPRequester
    {
        public static Session Instance = null;

        public enum MapTankMove
        {
            STATIONARY,
            FORWARD,
            BACKWARD
        }

        /// <summary>
        /// Uses the device identifier until the local player has a user key.
        /// </summary>
        public string UID { get { return LocalData.Instance.LocalPlayer.UserKey == null ? UnityEngine.SystemInfo.deviceUniqueIdentifier : LocalData.Instance.LocalPlayer.UserKey; } }

        /// <summary>
        /// The first nags come after a random count; Rnd.Range leaves out its upper bound.
        /// </summary>
        private int shopFormNagCounter = Rnd.Range(2, 5);
        private int adNagCounter = 2;
        private int showAdsButtonCounter = 2;
        private int multiNagCounter = Rnd.Range(2, 10);



        public MapTankMove MapTankStatus { get; set; }
        public bool Restarted { get; set; }
        public bool TitleAnimated { get; set; }
        public int MapScoreUpdate { get; set; }
        public Mission ActiveMission { get; set; }
        public Events.Start GameStart { get; set; }

        private void Awake()
        {
            // The early return keeps a duplicate from resetting the shared state below, since
            // Destroy only takes effect later.
            if (Instance == null)
            {
                Instance = this;
            }
            else if (Instance != this)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            UnityEngine.Object.DontDestroyOnLoad(gameObject);


            MapTankStatus = MapTankMove.STATIONARY;
            TitleAnimated = true;
            Restarted = false;
            MapScoreUpdate = -1;
            GameStart = Events.Start.Normal;
        }


        void Start()
        {
            GameStart = Events.Start.Normal;
            // The lookup's result arrives in OnIPObtained, which reports the start using the
            // GameStart value set here or on resume.
            NetworkUtil.GetDeviceIp(this);
            Uplink.Instance.UserKey = LocalData.Instance.LocalPlayer.UserKey;
        }

        public override void OnIPObtained(string localIp, string externalIp)
        {
            Events.StartGame(localIp, externalIp, GameStart);
        }

        public void OnUplinkOpened()
        {
            LocalData.Update();
            Defaults.Update();

            // The flag is saved, so later uplink openings skip registration.
            if (!LocalData.Instance.DeviceRegistered)
            {
                RegisterDevice.Register();
                LocalData.Instance.DeviceRegistered = true;
                LocalData.Instance.Save();
            }
        }

        private void OnApplicationQuit()
        {
            AppQuiting();
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                AppQuiting();
            }
            else
            {
                // On resume, it reconnects only if the uplink is neither open nor connecting, and
                // marks the next start report as FromPaused.
                if(Uplink.Ready)
                {
                    if (Uplink.Instance.Status != Status.Opened && Uplink.Instance.Status != Status.Connecting)
                    {
                        Uplink.Instance.Connect();
                        GameStart = Events.Start.FromPaused;
                        NetworkUtil.GetDeviceIp(this);
                    }
                }
            }
        }

        private void AppQuiting()
        {
            // Pausing and quitting do nothing unless the uplink is open.
            if(!Uplink.Ready || Uplink.Instance.Status != Status.Opened)
                return;

            // The close event is queued and sent before the uplink is closed.
            Events.CloseGame();
            Events.Instance.Send();
            Uplink.Instance.Close();
        }

        public bool IsPhone { get { return ScreenUtil.DeviceDiagonalSizeInInches() < 6; } }

        public bool IsShopFormNaggingTime 
        { 
            get 
            {
                // This is a pre-decrement. With a counter of 2, the first read gives false (1),
                // and the second gives true (0) and draws a new counter from the configured range.
                if ((--shopFormNagCounter) <= 0)
                {
                    shopFormNagCounter = Rnd.Range(Defaults.Get<int>("Marketing.ShopCounterLow"), Defaults.Get<int>("Marketing.ShopCounterHigh"));
                    return true;
                }

                return false;
            } 
        }

        public bool IsAdTime
        {
            get
            {
                // All of these checks come before the decrement, so reads while ads are blocked
                // leave the counter untouched.
                if (!Defaults.Get<bool>("Marketing.AdsEnabled"))
                    return false;

                if (LocalData.Instance.GamePurchased)
                    return false;

                if (Config.Development)
                    return false;

                if ((--adNagCounter) <= 0)
                {
                    adNagCounter = Defaults.Get<int>("Marketing.AdCounterDefault");
                    return true;
                }

                return false;
            }
        }

        public bool IsAdButtonTime
        {
            get
            {
                if ((--showAdsButtonCounter) <= 0)
                {
                    // The period is fixed, so every second read returns true.
                    showAdsButtonCounter = 2;
                    return true;
                }

                return false;
            }
        }

        public bool IsMultiplayerNaggingTime
        {
            get
            {
                // Needs ActiveMission set; reads while multiplayer is enabled don't advance the
                // counter.
                if (ActiveMission.MultiplayerEnabled)
                    return false;

                if ((--multiNagCounter) <= 0)
                {
                    multiNagCounter = Rnd.Range(Defaults.Get<int>("Marketing.MultiCounterLow"), Defaults.Get<int>("Marketing.MultiCounterHigh"));
                    return true;
                }

                return false;
            }
        }
    } // Class Session.
} // Namespace Scorched.Core.-------------------------------------------------
