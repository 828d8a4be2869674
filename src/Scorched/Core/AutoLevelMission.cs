/*
 * Builds random battle levels for career missions from a stored seed. GenerateBattle reseeds Rnd,
 * then draws order, wind, background, clouds, ground, landscape, boxes and units one after
 * another, so adding or moving any Rnd call shifts every value drawn after it. Player rank limits
 * the battle order and the ground's roughness. AI opponents copy the player's active unit's
 * equipment maxima and weapon grades, so that unit must be set before a battle is generated.
 */
using System;
using System.Collections.Generic;
using CyviLin.Util;
using Scorched.Core.Battle;
using Scorched.Core.Data;
using Scorched.Core.Player;
using Scorched.Scenes.Battle;
using Scorched.Units;
using Scorched.Units.AI;
using UnityEngine;

namespace Scorched.Core
{
	public abstract class AutoLevelMission : Mission
	{
		/// <summary>
		/// The AutoLevelMission generates random battles. This property allows to access
		/// the seed used for that and its modfications
		/// </summary>
		private int CareerLevelSeed { get; set; }


		#region AutoLevelMission

		protected void SetCareerLevelSeed(int seed = 0)
		{
			// Zero means use the current tick count, so an explicit seed of 0 cannot be kept.
			this.CareerLevelSeed = seed == 0 ? System.Environment.TickCount : seed;
		}

		protected Level GenerateBattle()
		{
			return this.GenerateBattle(null, BattleOrder.Random);
		}

		public static BattleOrder GetOrder(Rank rank, int seed = -1)
		{
			// The default of -1 leaves the current Rnd stream untouched; any other value reseeds
			// it.
			if (seed != -1)
			{
				Rnd.SetSeed(seed);
			}
			//Order of the battle
			BattleOrder order;
			// Above Colonel any order except Random is allowed, drawn again until it differs.
			// Lower ranks get Sequential when the roll is above 50, otherwise Timed.
			if (rank > Rank.Colonel)
			{
				do
				{
					order = EnumUtil.GetRandom<BattleOrder>();
				} while (order == BattleOrder.Random);

			}
			else
				order = Rnd.Range(0, 100) > 50 ? BattleOrder.Sequential : BattleOrder.Timed;
			return order;
		}

		/// <summary>
		/// Creates the level of a battle with a computer (using Strategies)
		/// against a random number of opponents
		/// </summary>
		/// <returns>The Level</returns>
		private Level GenerateBattle(List<UnitDef> units, BattleOrder order)
		{
			//Set seed for reproducability
			Rnd.SetSeed(this.CareerLevelSeed);

			//Level
			Level level = new Level();
			level.ShortPitch = LangManager.GetText("Battle.CareerObjective");
			
			// A Random order is resolved here from the current stream without reseeding, so it
			// stays tied to the career seed.
			level.Order = order == BattleOrder.Random ? GetOrder(this.Player.Rank) : order;
			// Only timed battles get a turn length.
			if (level.Order == BattleOrder.Timed)
				level.TurnLength = Rnd.Range(5, 20);

			//Wind
			level.Wind = new WindDef();
			level.Wind.Direction = EnumUtil.GetRandom<Wind.Direction>();
			level.Wind.MinimumSpeed = Rnd.Range(0, 20);
			// The maximum is drawn from the minimum upward, so it is never lower.
			level.Wind.MaximumSpeed = Rnd.Range(level.Wind.MinimumSpeed, 20f);

			//Background
			level.Background = new BackgroundDef();
			// Both branches use a gradient; the second one uses a fixed dark gradient and adds
			// stars.
			if (Rnd.Range(0, 100) < 80)
			{//Color background
				level.Background.Type = BackgroundType.Gradient;
				level.Background.Begin = ColorUtil.GetRandom();
				level.Background.End = ColorUtil.GetRandom();
			}
			else
			{ //Starry background
				level.Background.Type = BackgroundType.Gradient;
				level.Background.Begin = Color.black;
				level.Background.End = new Color32(64, 64, 64, 255);
				
				level.Stars = new StarDef();
				level.Stars.ColorHexa = "BBBDA0FF";
				level.Stars.ColumnFrequency = 3;
				level.Stars.StarsPerColumn = 1;
				level.Stars.BigStarThreshold = 230;
				level.Stars.VeryBigStarThreshold = 250;
			}

			//Clouds
			level.Clouds = new CloudDef();
			level.Clouds.Count = Rnd.Range(5, 20);
			level.Clouds.ShadeLow = Rnd.Range(0.5f, 0.8f);
			// Each high value is drawn from its low value upward; ScaleHigh is at least 10 above
			// ScaleLow, so a ScaleLow of 20 gives a ScaleHigh between 30 and 45.
			level.Clouds.ShadeHigh = Rnd.Range(level.Clouds.ShadeLow, 1.0f);
			level.Clouds.ScaleLow = Rnd.Range(15, 25);
			level.Clouds.ScaleHigh = Rnd.Range(level.Clouds.ScaleLow + 10, 45);
			level.Clouds.SpeedLow = Rnd.Range(0.5f, 1.0f);
			level.Clouds.SpeedHigh = Rnd.Range(level.Clouds.SpeedLow, 2.0f);

			//Ground
			level.Ground = new GroundDef();
			if (units == null)
			{
				level.Ground.Width = Rnd.Range(Config.MinimumGroundWidth, Config.MaximumGroundWidth);
			}
			else
			{
				// Three units give 1.8; one unit gives 0.6, raised to 1.24; eight units give 4.8,
				// capped at 4.
				level.Ground.Width = units.Count * 0.6f;
				if (level.Ground.Width < Config.MinimumGroundWidth)
				{
					level.Ground.Width = Config.MinimumGroundWidth;
				}
				if (level.Ground.Width > 4f)
				{
					level.Ground.Width = 4f;
				}
			}

			level.Ground.Type = Rnd.Range(0, 100) > 70 ? GroundType.Bezier : GroundType.BalancedBezier;
			level.Ground.InitialRange = Rnd.Range(50, 75);
			level.Ground.GroundHigh = Rnd.Range(250, 350);
			level.Ground.GroundLow = Rnd.Range(150, 200);
		
			int maxdelta = 150;
			// Roughness follows the session's active mission player: below Lance_Corporal MaxDelta
			// is drawn from 20 to 30, up to Corporal from 20 to 70, otherwise from 20 to 150.
			if (Session.Instance.ActiveMission.Player.Rank < Rank.Lance_Corporal)
			{
				maxdelta = 30;
			}
			else if(Session.Instance.ActiveMission.Player.Rank <= Rank.Corporal)
			{
				maxdelta = 70;
			}
			level.Ground.MaxDelta = Rnd.Range(20, maxdelta);
			level.Ground.GroundFill = Rnd.Range(0, 100) > 30 ? GroundFill.Gradient : GroundFill.Solid;
			level.Ground.FillBegin = ColorUtil.GetRandom();
			level.Ground.FillEnd = ColorUtil.GetRandom();
			level.Ground.Overlay = EnumUtil.GetRandom<Overlay>();

			level.Landscape = new LandscapeDef();
			level.Landscape.Landscape = EnumUtil.GetRandom<Core.Battle.Landscape>();
			// The landscape colour lies 30 to 70 percent of the way between the ground fill
			// colours, then moves 30 to 50 percent toward white.
			Color32 col = Color.Lerp(level.Ground.FillBegin, level.Ground.FillEnd, Rnd.Range(0.3f, 0.7f));
			level.Landscape.Color = Color.Lerp(col, Color.white, Rnd.Range(0.3f, 0.5f));
			level.Landscape.Flipped = Rnd.Range(1, 100) > 50;
			
			//Items
			level.Boxes = new BoxDef();
			// Box counts, delays and amounts come from Defaults entries, and DelayHigh is drawn
			// from DelayLow upward.
			level.Boxes.Count = Rnd.Range(Defaults.Get<int>("Boxes.CountLow"), Defaults.Get<int>("Boxes.CountHigh"));
			level.Boxes.LeftPosition = 5f;
			level.Boxes.RightPosition = 95f;
			level.Boxes.DelayLow = Rnd.Range(Defaults.Get<float>("Boxes.DelayLowL"), Defaults.Get<float>("Boxes.DelayLowH"));
			level.Boxes.DelayHigh = Rnd.Range(level.Boxes.DelayLow, Defaults.Get<float>("Boxes.DelayHigh"));
			level.Boxes.Types = new List<TypeDef>();
			level.Boxes.Types.Add(CreateBoxType(BoxType.Ammo));
			level.Boxes.Types.Add(CreateBoxType(BoxType.Armour));
			level.Boxes.Types.Add(CreateBoxType(BoxType.Fuel));
			level.Boxes.Types.Add(CreateBoxType(BoxType.Parachute));

		
			// Lost boxes are put back only when booty is allowed at all.
			level.Boxes.PutBackLost = Defaults.Get<int>("Booty.MaxCount") > 0;

			//Units
			if (units == null)
			{
				GenerateBattleUnits(level);
			}
			else
			{
				level.Units = units;
			}

			return level;
		}

		private void GenerateBattleUnits(Level level)
		{
			//Random units, random strategies
			level.Units = new List<UnitDef>();
			// The player's unit comes first, followed by Rnd.Range(1, 4) AI opponents, each with a
			// generated name.
			level.Units.Add(this.Player.ActiveUnit);

			int units = Rnd.Range(1, 4);
			string[] names = UnitNameGenerator.GetNames(units);
			for (int i = 0; i < units; i++)
			{

				level.Units.Add(CreateAIUnit(this.Player.ActiveUnit, names[i]));
			}
		}

		/// <summary>
		/// Generate boxes type for the level
		/// </summary>
		private static TypeDef CreateBoxType(BoxType btype)
		{
			TypeDef tdef = new TypeDef();
			tdef.Amount = new int[2] { Defaults.Get<int>("Boxes.AmountLow"), Defaults.Get<int>("Boxes.AmountHigh") };
			tdef.Chance = 20;		//chance is equiprobable
			tdef.Type = btype;
			return tdef;
		}

		/// <summary>
		/// Generate an unit for the battle
		/// </summary>
		/// <param name="punit">The player unit.</param>
		/// <param name="name">The name of the Unit</param>
		private static UnitDef CreateAIUnit(UnitDef punit, string name)
		{
			UnitDef def = new UnitDef();
			def.Owner = Owner.AI;
			def.Strategies = new string[] { StrategyType.RandomAttacking.ToString() };
			def.Type = EnumUtil.GetRandom<UnitType>();
			def.Name = name;
			// Cannons always get engine grade 0; other types copy the player's grade.
			def.EngineGrade = (def.Type == UnitType.Cannon ? 0 : punit.EngineGrade);
			def.Color = ColorUtil.GetRandom();
			def.Insertion = -1;
			def.Direction = EnumUtil.GetRandom<Scorched.Units.Unit.UnitDirection>();
			// Turning is not a valid starting direction, so the draw repeats until it differs.
			while (def.Direction == Unit.UnitDirection.Turning)
			{
				def.Direction = EnumUtil.GetRandom<Scorched.Units.Unit.UnitDirection>();
			}
			//Equipment
			def.Armour = new Amount();
			// Armour and strength start full at the player's maxima, while fuel and parachute
			// values are drawn from 75 to 125 percent of the maximum, so a maximum of 100 gives 75
			// to 125.
			def.Armour.Maximum = punit.Armour.Maximum;
			def.Armour.Value = def.Armour.Maximum;
			def.ArmourGrade = punit.ArmourGrade;
			def.Strength = new Amount();
			def.Strength.Maximum = punit.Strength.Maximum;
			def.Strength.Value = def.Strength.Maximum;
			def.StrengthGrade = punit.StrengthGrade;
			def.Fuel = new Amount();
			def.Fuel.Maximum = punit.Fuel.Maximum;
			def.Fuel.Value = Rnd.Range(def.Fuel.Maximum * 0.75f, def.Fuel.Maximum * 1.25f);
			def.FuelGrade = punit.FuelGrade;
			def.Parachute = new Amount();
			def.Parachute.Maximum = punit.Parachute.Maximum;
			def.Parachute.Value = Rnd.Range(def.Parachute.Maximum * 0.75f, def.Parachute.Maximum * 1.25f);
			def.ParachuteGrade = punit.ParachuteGrade;

			//Armament
			def.Weapons = new List<Units.Weapon>();
			// Each weapon's grade is taken from the player's weapon of the same class.
			if (def.Type == UnitType.Tank)
			{
				UnitManager.AddWeapon(def, GetWeaponGrade(punit, 0), "Shell", 30, 50);
				UnitManager.AddWeapon(def, GetWeaponGrade(punit, 1), "Big Shell", 10, 40);
			}
			else if (def.Type == UnitType.Cannon)
			{
				UnitManager.AddWeapon(def, GetWeaponGrade(punit, 0), "Shell", 30, 50);
				UnitManager.AddWeapon(def, GetWeaponGrade(punit, 1), "Big Shell", 10, 40);
				UnitManager.AddWeapon(def, GetWeaponGrade(punit, 2), "Bomb", 10, 30);
				UnitManager.AddWeapon(def, GetWeaponGrade(punit, 3), "Nuke", 10, 20);
			}
			else if (def.Type == UnitType.Rocket)
			{
				UnitManager.AddWeapon(def, GetWeaponGrade(punit, 0), "Rocket", 30, 50);
				UnitManager.AddWeapon(def, GetWeaponGrade(punit, 1), "Big Rocket", 10, 40);
				UnitManager.AddWeapon(def, GetWeaponGrade(punit, 2), "Multihead", 10, 30);
				UnitManager.AddWeapon(def, GetWeaponGrade(punit, 3), "Nuke Rocket", 10, 20);
				UnitManager.AddWeapon(def, GetWeaponGrade(punit, 4), "Big Daddy", 10, 10);
			}

			return def;
		}

		//Helper. Gradeout a weapon depending on the player rights
		private static int GetWeaponGrade(UnitDef unit, int weaponClass)
		{
			// Classes are clamped to what the player's own unit type carries: a Tank player's
			// Weapons[1] serves an AI Rocket asking for class 4, and a Cannon player's Weapons[3]
			// does.
			if (unit.Type == UnitType.Tank && weaponClass > 1)
				weaponClass = 1;
			if (unit.Type == UnitType.Cannon && weaponClass > 3)
				weaponClass = 3;
			return unit.Weapons[weaponClass].Grade;
		}

		#endregion
	}
}
