/*
 * Batches JSON event records in a single shared Events object and passes each batch to
 * RegisterEvents. Each static reporter returns at once when Config.Development is set. Otherwise
 * it builds an info object and hands it to Add, which wraps it with a name and the local time and
 * appends it to the buffer. Once the buffer passes Config.EventContainerMaxCapacity, Send ships it
 * with the device identifier and starts a new array. Send can also be called directly to flush
 * early.
 */
using System;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Wellaren.Uplink.Message;
using Scorched.Core;
using Scorched.Core.Data;

namespace Scorched.Communication
{
	public class Events
	{
		public enum Start
		{
			Normal,
			FromPaused,
			LostFocus
		}
		/// <summary>
		/// Created on the first read of Instance; the private constructor means no other code can
		/// make one.
		/// </summary>
		private static Events instance = null;

		private JArray container;

		private Events ()
		{
			container = new JArray();
		}

		public static Events Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new Events();
				}
				return instance;
			}
		}

		public void Add(string name, JToken info)
		{
			JObject obj = new JObject();
			obj.Add("name", name);
			obj.Add ("info", info);
			obj.Add ("date", System.DateTime.Now);
			container.Add(obj);
			// The check is strictly greater-than: with a capacity of 50, the 51st Add triggers
			// Send, so automatic batches hold capacity plus one records.
			if (container.Count > Config.EventContainerMaxCapacity)
			{
				Send();
			}
		}

		public void Send()
		{
			RegisterEvents register = new RegisterEvents();
			register.Send (SystemInfo.deviceUniqueIdentifier, container);
			// The buffer is replaced rather than cleared, so the array already given to the
			// register is left intact.
			container = new JArray();
		}

		public static void StartGame(string localIp, string externalIp, Events.Start start)
		{
			if (Config.Development) return;

			JObject info = new JObject();
			info.Add ("Start", start.ToString ());
			info.Add ("Started", LocalData.Instance.GameStarts);
			info.Add ("Version", Config.Version + "." + Config.Revision);
			info.Add ("Defaults", Defaults.Get<string>("Version"));
			if (localIp != null)
			{
				info.Add ("LocalIp", localIp);
				info.Add ("ExternalIp", externalIp);
			}
			Events.Instance.Add ("StartGame", info);
		}

		public static void CloseGame()
		{
			if (Config.Development) return;

			JObject info = new JObject();
			// Balance is included only while a mission is active.
			if (Session.Instance.ActiveMission != null) info.Add ("Balance", Session.Instance.ActiveMission.Player.Stash);
			Events.Instance.Add ("CloseGame", info);
		}

		public static void OpenScene(string scene)
		{
			if (Config.Development) return;

			JObject info = new JObject();
			info.Add ("Scene", scene);
			Events.Instance.Add ("OpenScene", info);
		}

		public static void ReportEvent(string name, string value)
		{
			if (Config.Development) return;

			JObject info = new JObject();
			// The value is nested under the caller's key, so every generic report shares the
			// record name "Event".
			info.Add (name, value);
			Events.Instance.Add("Event", info);
		}

		public static void ReportEvent(string name, int value)
		{
			if (Config.Development) return;

			JObject info = new JObject();
			info.Add (name, value);
			Events.Instance.Add("Event", info);
		}

		public static void ReportEvent(string name, bool value)
		{
			if (Config.Development) return;

			JObject info = new JObject();
			info.Add (name, value);
			Events.Instance.Add("Event", info);
		}

		public static void ReportEvent(string name, float value)
		{
			if (Config.Development) return;

			JObject info = new JObject();
			info.Add (name, value);
			Events.Instance.Add("Event", info);
		}

		public static void ReportEvent(string name, JObject value)
		{
			if (Config.Development) return;

			JObject info = new JObject();
			info.Add (name, value);
			Events.Instance.Add("Event", info);
		}

		public static void ReportEvent(string name, params string[] values)
		{
			if (Config.Development) return;

			// Values are read as key/value pairs. For example, ("Buy", "item", "gun", "cost", "5")
			// yields {"Buy": {"item": "gun", "cost": "5"}}. An odd count logs an error and drops
			// the event.
			if (values.Length % 2 != 0)
			{
				Debug.LogError ("ReportEvent variable parameters are not even...");
				return;
			}

			JObject infos = new JObject();
			for (int i = 0; i < values.Length; i += 2)
			{
				infos.Add(values[i], values[i+1]);
			}

			JObject info = new JObject();
			info.Add (name, infos);
			Events.Instance.Add("Event", info);
		}
	}
}
