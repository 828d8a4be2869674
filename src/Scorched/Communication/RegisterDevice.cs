/*
 * Gathers this device's identity, hardware, operating system, platform and language from Unity's
 * SystemInfo and Application into one JSON object. It then sends that object as an update to the
 * device document store, selected by the device's unique identifier.
 */
using System;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Wellaren;
using Wellaren.Uplink;
using Wellaren.Uplink.Message;
using Scorched.Core;


namespace Scorched.Communication {
	public class RegisterDevice {
		
		public static void Register() {
			
			JObject info = new JObject();
			info.Add("Date",DateTime.Now);
			info.Add("DeviceId", SystemInfo.deviceUniqueIdentifier);
			info.Add("Name", SystemInfo.deviceName);
			info.Add("Type",SystemInfo.deviceType.ToString());
			info.Add("Model",SystemInfo.deviceModel);
			info.Add("OS",SystemInfo.operatingSystem);
			info.Add("OSFamily",SystemInfo.operatingSystemFamily.ToString());
			info.Add("CPU Count",SystemInfo.processorCount);
			info.Add("CPU Freq",SystemInfo.processorFrequency);
			info.Add("CPU Type",SystemInfo.processorType);
			info.Add("Memory",SystemInfo.systemMemorySize);
			info.Add("Platform", Application.platform.ToString());
			info.Add("Language", Application.systemLanguage.ToString());
			
			// The filter matches records whose DeviceId equals this device's identifier, which is
			// the same value stored in info.
			new UpdateDocStore().SendAsync(
				Store.device.ToString(),
				"DeviceId == '"+ SystemInfo.deviceUniqueIdentifier +"'", 
				info,
				true,
				null,
				null
			);
		}
	}
}
