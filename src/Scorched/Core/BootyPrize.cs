/*
 * Holds a labelled prize amount, paid either as coins or as a refill.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Scorched.Core;

namespace Scorched.Core {
	public class BootyPrize {
		
		public PrizeType Type { get; set; }
		public string Label { get; set; }
		public float Value { get; set; }
		public enum PrizeType { Coin, Refill }
	}
}
