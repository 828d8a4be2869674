/*
 * Defines the serializable shapes of a battle level and of a player's saved progress through the
 * levels. LevelData stores a level's result and star count under short JSON keys. It derives rank,
 * promotion and availability from the level's position in the chain. Level groups the definitions
 * that configure a battle: wind, sky, clouds, stars, ground, landscape, supply boxes and units.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CyviLin.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Scorched.Core;
using Scorched.Core.Player;
using Scorched.Core.Battle;
using Scorched.Core.Evaluate;
using Scorched.Scenes.Battle;
using Scorched.Units;
using Scorched.Units.Armament;

namespace Scorched.Core.Battle {
	[Serializable()]
	public class LevelData {
		
		/// <summary>
		/// Only these two properties are serialized, under the keys R and S; every JsonIgnore
		/// member is rebuilt at runtime.
		/// </summary>
		[JsonProperty("R")] public float Result { get; set; }
		[JsonProperty("S")] public int StarCount { get; set; }
		/// <summary>
		/// PreviousLevel and Index place this entry in the level chain at runtime; Rank, Promoting
		/// and Available all depend on them.
		/// </summary>
		[JsonIgnore] public LevelData PreviousLevel { get; set; }
		[JsonIgnore] public int Index { get; set; }
		[JsonIgnore] public const int LevelPerRank = 10;
		
		/// <summary>
		/// Rank is computed from the next index, so the last level of each block of ten already
		/// carries the next rank. For example, Index 8 gives 9/10 = 0 and Index 9 gives 10/10 = 1.
		/// Past RankUtil.Count * LevelPerRank the rank is held at RankUtil.Count.
		/// </summary>
		[JsonIgnore] public Rank Rank {
			get {
				if (this.Index > RankUtil.Count * LevelPerRank)
					return (Rank) RankUtil.Count;
				return (Rank) (((this.Index + 1) / LevelPerRank) % RankUtil.Count);
			}
		}
		
		/// <summary>
		/// True when Rank differs from the rank computed from Index alone. Index 9 has Rank 1 while
		/// 9/10 gives 0, so it promotes; Index 10 gives 1 both ways, so it does not. Past the cap
		/// it is false.
		/// </summary>
		[JsonIgnore] public bool Promoting {
			get {
				if (this.Index > RankUtil.Count * LevelPerRank)
					return false;
				Rank prevRank = (Rank) (this.Index / LevelPerRank % RankUtil.Count);
				return this.Rank != prevRank;
			}
		}
		
		[JsonIgnore] public Vector3 StopPosition { get; set; }
		[JsonIgnore] public Vector3 ControlPoint { get; set; }
		/// <summary>
		/// Index 0 is always open. Any other level opens once it or its predecessor is
		/// accomplished, so PreviousLevel must be set whenever this level is not accomplished.
		/// </summary>
		[JsonIgnore] public bool Available { get { return this.Index == 0 || this.Accomplished || this.PreviousLevel.Accomplished; }}
		/// <summary>
		/// Result holds the battle's earnings, so a level counts as accomplished only when it paid
		/// more than zero.
		/// </summary>
		[JsonIgnore] public bool Accomplished { get { return this.Result > 0; }}	
	}
	
	[Serializable()]
	public class Level {
		public int Id { get; set; }
		public string ShortPitch { get; set; }
		public BattleOrder Order { get; set; }
		public int TurnLength { get; set; }
		public JArray Objective { get; set; }
		public WindDef Wind { get; set; }
		public BackgroundDef Background { get; set; }
		public CloudDef Clouds { get; set; }
		public StarDef Stars { get; set; }
		public GroundDef Ground { get; set; }
		public LandscapeDef Landscape { get; set; }
		public BoxDef Boxes { get; set; }
		public bool AllWeaponsAvailable {get; set; }
		public bool TrajectoryPrediction { get; set; }
		public List<UnitDef> Units { get; set; }
	}
	
	[Serializable()]
	public class BackgroundDef {
		public BackgroundType Type { get; set; }
		public Color32 Begin { get; set; }
		/// <summary>
		/// The Hexa properties are write-only: assigning a hex string converts it through
		/// ColorUtil.ToColor into the paired Color32 property, and the string itself is not kept.
		/// </summary>
		public string BeginHexa { set { this.Begin = (Color32) ColorUtil.ToColor(value);} }
		public Color32 End { get; set; }
		public string EndHexa { set { this.End = (Color32) ColorUtil.ToColor(value); } }
		public Color32 Color { get; set; }
		public string ColorHexa { set { this.Color = (Color32) ColorUtil.ToColor(value); } }
	}
	
	[Serializable()]
	public class CloudDef {
		public int Count { get; set; }
		public float ShadeLow { get; set; }
		public float ShadeHigh { get; set; }
		public int ScaleLow { get; set; }
		public int ScaleHigh { get; set; }
		public float SpeedLow { get; set; }
		public float SpeedHigh { get; set; }
	}
	
	[Serializable()]
	public class StarDef {
		public Color32 Color { get; set; }
		public string ColorHexa { set { this.Color = (Color32) ColorUtil.ToColor(value); } }
		public int ColumnFrequency { get; set; }
		public int StarsPerColumn { get; set; }
		public int BigStarThreshold { get; set; }
		public int VeryBigStarThreshold { get; set; }
	}
	
	[Serializable()]
	public class WindDef {
		public Wind.Direction Direction { get; set; }
		public float MinimumSpeed { get; set; }
		public float MaximumSpeed { get; set; }
	}
	
	[Serializable()]
	public class GroundDef {
		public float Width { get; set; }
		public GroundType Type { get; set; }
		public int InitialRange { get; set; }
		public int GroundLow { get; set; }
		public int GroundHigh { get; set; }
		public int MaxDelta { get; set; }
		public List<IntVector2> Points { get; set; }
		public GroundFill GroundFill { get; set; }
		public Color32 FillColor { get; set; }
		public string FillColorHexa { set { this.FillColor = (Color32) ColorUtil.ToColor(value); } }
		public Color32 FillBegin { get; set; }
		public string FillBeginHexa { set { this.FillBegin = (Color32) ColorUtil.ToColor(value); } }
		public Color32 FillEnd { get; set; }
		public string FillEndHexa { set { this.FillEnd = (Color32) ColorUtil.ToColor(value); } }
		public Overlay Overlay { get; set; }
		public bool DrawControlPoints { get; set; }
		public bool DrawSegmentPoints { get; set; }
		public bool DrawLimiters { get; set; }
	}
	
	[Serializable()]
	public class LandscapeDef {
		public Landscape Landscape { get; set; }
		public Color Color { get; set; }
		public bool Flipped { get; set; }
	}
	
	[Serializable()]
	public class BoxDef {
		public List<TypeDef> Types { get; set; }
		public int Count { get; set; }
		public bool PutBackLost { get; set; }
		public float LeftPosition { get; set; }
		public float RightPosition { get; set; }
		public float DelayLow { get; set; }
		public float DelayHigh { get; set; }
	}
	
	[Serializable()]
	public class TypeDef {
		public BoxType Type { get; set; }
		public int Chance { get; set; }
		public int[] Amount { get; set; }
	}
	
	[Serializable()]
	public class UnitDef {
		public string Name { get; set; }
		public UnitType Type { get; set; }
		public string[] Strategies { get; set; }
		public Owner Owner { get; set; }
		public Color32 Color { get; set; }
		public string ColorHexa { set { this.Color = (Color32) ColorUtil.ToColor(value); } }
		public float Insertion { get; set; }
		public Unit.UnitDirection Direction { get; set; }
		/// <summary>
		/// Speed is derived from EngineGrade through GameMechanics and left out of JSON, so only
		/// the grade is stored.
		/// </summary>
		[JsonIgnore] public float Speed { get { return GameMechanics.GetSpeed(this.EngineGrade); } }
		public int EngineGrade { get; set; }
		public Amount Armour { get; set; }
		public int ArmourGrade { get; set; }
		public Amount Strength { get; set; }
		public int StrengthGrade { get; set; }
		public Amount Fuel { get; set; }
		public int FuelGrade { get; set; }
		public Amount Parachute { get; set; }
		public int ParachuteGrade { get; set; }
		public List<Weapon> Weapons { get; set; }
		public IntVector2 MapPosition { get; set; }
		/// <summary>
		/// Info is looked up from the shared UnitDefinitions by Type on every read rather than
		/// stored.
		/// </summary>
		[JsonIgnore] public Scorched.Units.Definition.UnitInfo Info { get { return Scorched.Units.Definition.UnitDefinitions.Instance.GetInfo(this.Type); } }
		
		/// <summary>
		/// Clone builds a separate copy: arrays, lists, amounts and the map position get new
		/// instances, while value fields and strings are assigned directly.
		/// </summary>
		public UnitDef Clone() {
			UnitDef unit = new UnitDef();
			unit.Name = this.Name;
			unit.Owner = this.Owner;
			unit.Type = this.Type;
			
			// A null Strategies array or Weapons list stays null in the copy rather than becoming
			// empty.
			if(this.Strategies != null) {
				unit.Strategies = new string[this.Strategies.Length];
				for(int i = 0; i < this.Strategies.Length; i++) {
					unit.Strategies[i] = this.Strategies[i];
				}
			}
			
			unit.Color = this.Color;
			unit.Insertion = this.Insertion;
			unit.Direction = this.Direction;
			unit.EngineGrade = this.EngineGrade;
			// Armour, Strength, Fuel and Parachute are cloned without a null check, so each must
			// be set before Clone is called.
			unit.Armour = this.Armour.Clone();
			unit.ArmourGrade = this.ArmourGrade;
			unit.Strength = this.Strength.Clone();
			unit.StrengthGrade = this.StrengthGrade;
			unit.Fuel = this.Fuel.Clone();
			unit.FuelGrade = this.FuelGrade;
			unit.Parachute = this.Parachute.Clone();
			unit.ParachuteGrade = this.ParachuteGrade;
			
			if(this.Weapons != null) {
				unit.Weapons = new List<Weapon>();
				for(int i = 0; i < this.Weapons.Count; i++) {
					unit.Weapons.Add(this.Weapons[i].Clone());
				}
			}
			
			// The position is copied through IntVector2's copy constructor only when it is
			// present.
			if(this.MapPosition != null)
				unit.MapPosition = new IntVector2(this.MapPosition);
			
			return unit;
		}
	}
}
