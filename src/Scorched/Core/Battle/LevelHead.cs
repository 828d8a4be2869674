/*
 * LevelHead is a serializable header for one level in a list. Only Rank and Achievement go to
 * JSON, and availability is judged from the achievements of neighbouring entries.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Scorched.Core.Player;
using Scorched.Core.Evaluate;

namespace Scorched.Core.Battle {

	[Serializable()]
	public class LevelHead {
		
		public LevelHead() { }
		
		[JsonIgnore] public int Index { get; set; }
		[JsonIgnore] public List<LevelHead> LevelList { get; set; }
		[JsonIgnore] public int Seed { get; set; }
		public Rank Rank { get; set; }
		[JsonIgnore] public bool Promoting { get; set; }
		[JsonIgnore] public Vector3 StopPosition { get; set; }
		[JsonIgnore] public Vector3 ControlPoint { get; set; }
		/// <summary>
		/// Index 0 short-circuits before LevelList[Index - 1] is read. Any other entry needs
		/// LevelList to be set and to hold both positions.
		/// </summary>
		[JsonIgnore] public bool Available { 
			get { 
				return this.Index == 0 || 
				this.LevelList[this.Index].Achievement.Accomplished || 
				this.LevelList[this.Index - 1].Achievement.Accomplished; 
			}
		}
		public Achievement Achievement { get; set; }
	}
}
