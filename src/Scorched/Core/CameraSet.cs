/*
 * Sets the attached Camera's orthographic size to 350 on Awake.
 */
using UnityEngine;
using Scorched.Core;
using Scorched.Core.Data;

namespace Scorched.Core {
	public class CameraSet : MonoBehaviour {
		void Awake() {
			this.GetComponent<Camera>().orthographicSize = 350f;
		}
	}
}
