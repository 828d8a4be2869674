/*
 * Runs career mode as a lazily loaded singleton mission that opens in the hangar, sets up each
 * generated battle and settles its outcome. EvaluateBattle pays the booty into the player's stash
 * and records the win or loss. It then stores the level's result and stars, extends the level list
 * ahead of the player, reports events and saves.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Scorched.Core;
using Scorched.Core.Data;
using Scorched.Core.Player;
using Scorched.Core.Battle;
using Scorched.Core.Evaluate;
using Scorched.Communication;
using Scorched.Units;
using Scorched.Units.Definition;
using Scorched.Units.Armament;
using Scorched.Scenes;
using Scorched.Scenes.Battle;
using CyviLin.Util;
using UnityEngine;

namespace Scorched.Core {
	public class CareerMission : AutoLevelMission {

		[JsonIgnore] static CareerMission instance = null;
		
		[JsonIgnore]
		public static CareerMission Default { 
			get { 
				// On first access the saved career is loaded and prepared in order: achievements
				// are converted, levels initialised, saved weapons rebuilt, then score boards
				// filled for every level.
				if(instance == null) {
					instance = Persistent.Load<CareerMission>(LocalData.Instance.MissionNames[0], true);
					instance.ConvertAchievements();
					instance.InitLevels();
					instance.ResetUnitWeapons();
					ScoreBoard.Instance.UpdateAllLevelScores(0, instance.LevelData.Count, Defaults.Get<int>("Defaults.LevelScoresSize"));
				}
				return instance; 
			}
			 
		}
		
		/// <summary>
		/// Puts the default career into the session and clears the cache, so the next Default read
		/// loads it again.
		/// </summary>
		public static void ResetDefault() {
			Session.Instance.ActiveMission = Mission.ReadFromDefault("career");
			instance = null;
		}
		
		public static CareerMission Create(JObject data) {
			return data.ToObject<CareerMission>();
		}

		protected override void StartScene() {
			SceneController.Base.LoadScene(Scene.Hangar, null);
		}
		
		public override void InitiateBattle() {
			// The seed is set before GenerateBattle is called. Players at Private rank always get
			// trajectory prediction on the generated level.
			SetCareerLevelSeed(this.LevelSeed);
			Session.Instance.Restarted = false;
			this.ActiveLevel = this.GenerateBattle();
			
			if(Session.Instance.ActiveMission.Player.Rank == Rank.Private) {
				this.ActiveLevel.TrajectoryPrediction = true;
			}
		}
		
		public override void EvaluateBattle() {
			BattleSceneController battleController = SceneController.Instance<BattleSceneController>();
			float earning = 0;
			
			Booty prize = GameMechanics.CareerBattlePrizeCalculation(battleController.UnitManager.PlayerUnits);
			// prize.Stash keeps the stash from before this battle; each item then adds to the
			// stash, lifetime earnings and this battle's total.
			prize.Stash = this.Player.Stash;
			JObject bootyItems = new JObject();
			
			foreach(Booty.Item item in prize.Items) {
				this.Player.Stash += item.Value;
				this.Player.AllTimeEarnings += item.Value;
				earning += item.Value;
				bootyItems.Add(item.Label, item.Value);
			}
			
			prize.Earning = earning;
			
			if (Objective.Instance.Result == Result.Success) {
				Communication.Events.ReportEvent("BattleResult", "Victory");
				battleController.BattleStat.Report("Result", "Victory");
				this.Player.WonBattles += 1;
				this.Player.CheckWonLostBadge(true);
				
				Session.Instance.MapScoreUpdate = this.LevelIndex;
			}
			else {
				Communication.Events.ReportEvent("BattleResult", "Defeat");
				battleController.BattleStat.Report("Result", "Defeat");
				this.Player.LostBattles += 1;
				this.Player.CheckWonLostBadge(false);
				
				Session.Instance.MapTankStatus = Session.MapTankMove.STATIONARY;
			}
			
			// The earning becomes the level's Result, which is what makes a LevelData
			// accomplished.
			this.LevelData[this.LevelIndex].Result = earning;
			this.LevelData[this.LevelIndex].StarCount = Objective.Instance.Challenge.GetStarCount();
			
			// The list grows by at most one level per battle. With LevelIndex 5 and LevelPerRank
			// 10, a list shorter than 17 gets one more level.
			if (this.LevelData.Count < (this.LevelIndex + Scorched.Core.Battle.LevelData.LevelPerRank + 2)) {
				LevelData newLevel = new LevelData();
				this.LevelData.Add(newLevel);
				this.InitLevel(this.LevelData.Count - 1);
				ScoreBoard.Instance.UpdateAllLevelScores(this.LevelData.Count - 1, this.LevelData.Count, Defaults.Get<int>("Defaults.LevelScoresSize"));
			}
			
			Scorched.Communication.Events.ReportEvent("BattleStat", battleController.BattleStat.GetReport());
			Scorched.Communication.Events.ReportEvent("BattleEarning", earning);
			Scorched.Communication.Events.ReportEvent("BattleStars", Objective.Instance.Challenge.GetStarCount());
			Scorched.Communication.Events.ReportEvent("Booty", bootyItems);
			ScoreBoard.Register(earning, Objective.Instance.Challenge.GetStarCount(), this.LevelIndex);
		
			battleController.InitResultFoil(Objective.Instance.Result, prize);
			this.Save(null, true);
		}
		
		/// <summary>
		/// Replaces each saved weapon with a fresh one from WeaponFactory, keeping only the saved
		/// ammo and grade. Weapons that do not fit the unit's type are dropped.
		/// </summary>
		void ResetUnitWeapons() {
			foreach(UnitDef unitDef in this.Player.Units) {
				List<Weapon> weaponList = new List<Weapon>();
				foreach(Weapon savedWeapon in unitDef.Weapons) {
					Weapon weapon = WeaponFactory.Instance.GetWeapon(savedWeapon.Name);
					
					if(!weapon.UnitType.Contains(unitDef.Type))
						continue;
					
					weapon.Ammo.Maximum = savedWeapon.Ammo.Maximum;
					weapon.Ammo.Value = savedWeapon.Ammo.Value;
					weapon.Grade = savedWeapon.Grade;
					weaponList.Add(weapon);
				}
				unitDef.Weapons = weaponList;
			}
		}
	}
}
