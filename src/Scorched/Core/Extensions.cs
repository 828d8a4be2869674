/*
 * Loads a battle order's sprite from Resources/Images/BattleOrder, using its lowercased enum name.
 */
using System;
using UnityEngine;
using Scorched.Core;
using Scorched.Core.Battle;

namespace Scorched.Core {
	public static class Extensions {
		public static Sprite Sprite(this BattleOrder order) { 
			return Resources.Load<Sprite>("Images/BattleOrder/"+ order.ToString().ToLower());
		}
	}
}
