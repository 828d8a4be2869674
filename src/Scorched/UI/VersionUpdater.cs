/*
 * Writes a version label into the attached Text, joining Config.Version, Config.Revision and the
 * Version default with dots, for example 1.2.3.
 */
using CyviLin.Util;
using Scorched.Core.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Scorched.UI
{
    public class VersionUpdater : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {
            Init();
        }

        public void Init()
        {
            var version = Config.Version + "." + Config.Revision + "." + Defaults.Get<string>("Version");

            // Ready is tested first, so Instance is only read once Uplink is up; on any server
            // other than production, the server name is added in front.
            if (Wellaren.Uplink.Uplink.Ready && Wellaren.Uplink.Uplink.Instance.Server != Wellaren.Uplink.Uplink.UplinkServer.Production)
            {
                version = Wellaren.Uplink.Uplink.Instance.Server + " - " + version;
            }

            GetComponent<Text>().text = version;
        }
    }
}
