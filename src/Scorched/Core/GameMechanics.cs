/*
 * Static game formulas: level time allowance, end-of-battle prize list, weapon power, upgrade and
 * refill prices, grade-based speed and amount caps, scoreboard rewards, and difficulty scaling.
 * Every tuning value is read from a Defaults key on each call, so results follow whatever those
 * settings hold. CareerBattlePrizeCalculation reads the outcome and star count from
 * Objective.Instance and reports totals to the battle scene, so both must exist when it runs.
 */
using Scorched.Core.Data;
using Scorched.Core.Evaluate;
using Scorched.Core.Player;
using Scorched.Units;
using Scorched.Units.Armament;

using System.Collections.Generic;

using UnityEngine;
using Scorched.Core.Battle;
using Scorched.Scenes.Battle;
using Exception = System.Exception;

namespace Scorched.Core {

    public static class GameMechanics {

        /// <summary>
        /// The allowance covers non-player units only. With 5 units of which 2 are the player's and
        /// TimePerUnit 30, the result is 30 × 3 = 90.
        /// </summary>
        public static float CalculateLevelTime(Level level) {
            int playerUnits = 0;
            foreach (var unitDef in level.Units) {
                if (unitDef.Owner == Owner.Player) {
                    playerUnits++;
                }
            }
            return Defaults.Get<float>("Calculation.TimePerUnit") * (level.Units.Count - playerUnits);
        }

        public static Booty CareerBattlePrizeCalculation(List<Unit> playerUnits) {
            Booty booty = new Booty();
            // The win and star bonuses need Success. The per-unit hit, kill and booty entries
            // below are added whatever the result.
            if (Objective.Instance.Result == Result.Success) {
                booty.Add(LangManager.GetText("Result.LabelWinningBonus"), Defaults.Get<float>("Prizes.WinningPrize"));
                if (Objective.Instance.Challenge.GetStarCount() > 0) {
                    booty.Add(LangManager.GetText("Result.LabelStarBonus"), (Objective.Instance.Challenge.GetStarCount() * Defaults.Get<float>("Prizes.StarPrize")));
                }
            }
            var control = SceneController.Instance<BattleSceneController>();
            foreach (Unit player in playerUnits) {
                // Each stat adds one labeled amount per unit and is also reported to BattleStat
                // under a fixed key; zero stats add nothing.
                if (player.StatHits > 0) {
                    booty.Add(LangManager.GetText("Result.LabelHitEnemy"), player.StatHits * Defaults.Get<float>("Prizes.HitPrize"));
                    control.BattleStat.ReportAggregated("Hits", player.StatHits);
                }
                if (player.StatKills > 0) {
                    booty.Add(LangManager.GetText("Result.LabelDestroyedEnemy"), player.StatKills * Defaults.Get<float>("Prizes.DestroyPrize"));
                    control.BattleStat.ReportAggregated("Kills", player.StatKills);
                }
                if (player.StatBooty > 0) {
                    // Booty boxes are counted on the Booty as a number, not added as a labeled
                    // amount.
                    booty.BootyBoxes += player.StatBooty;
                    control.BattleStat.ReportAggregated("Booty", player.StatBooty);
                }
            }
            return booty;
        }

        public static float CalcWeaponPower(int grade, float power) {
            // Grade 1 yields the base power, and each grade above it adds one
            // WeaponPowerIncrement. Grade 3 with increment 5 and power 20 gives 30.
            float gradePower = (grade - 1) * Defaults.Get<float>("Calculation.WeaponPowerIncrement");
            return gradePower + power;
        }

        public static float GetPriceOfNextGrade(Weapon weapon) {
            return GetPriceOfNextGrade(weapon.Grade, weapon.Price);
        }

        /// <summary>
        /// The price grows geometrically with grade. With price 100, DevelopmentMultiplier 2,
        /// PriceIncrementMultiplier 1.5 and grade 2, the result is 100 × 2 × 2.25 = 450. The grade
        /// 0 branch gives the same value the general formula would, since any power to 0 is 1.
        /// </summary>
        public static float GetPriceOfNextGrade(int grade, float price) {
            if (grade == 0) {
                return price * Defaults.Get<float>("Calculation.DevelopmentMultiplier");
            }
            return price * Defaults.Get<float>("Calculation.DevelopmentMultiplier") * Mathf.Pow(Defaults.Get<float>("Calculation.PriceIncrementMultiplier"), grade);
        }

        public static float GetPriceOfFilling(Weapon weapon) {
            return weapon.Price * Defaults.Get<float>("Calculation.WeaponFillingMultiplier");
        }

        /// <summary>
        /// Same shape as weapon power: grade 1 yields the default, and each further grade adds one
        /// increment.
        /// </summary>
        public static float GetSpeed(int grade) {
            return Defaults.Get<float>("Defaults.DefaultSpeed") + (grade - 1) * Defaults.Get<float>("Defaults.SpeedIncrement");
        }

        public static float GetMaximumAmount(int grade) {
            return Defaults.Get<float>("Defaults.DefaultAmountMax") + (grade - 1) * Defaults.Get<float>("Defaults.AmountIncrement");
        }

        /// <summary>
        /// Tiers by place: 1 gives 1000, 2–10 give 500, 11–25 give 250, and 26 up to
        /// ScoreBoardPoolSize give 100. Any other place, including 0, negative places or places
        /// past the pool, gives 0.
        /// </summary>
        public static float GetScoreBoardWinnerReward(int place) {
            if (place == 1) {
                return 1000.0f;
            } else if (2 <= place && place <= 10) {
                return 500.0f;
            } else if (11 <= place && place <= 25) {
                return 250.0f;
            } else if (26 <= place && place <= Defaults.Get<int>("Defaults.ScoreBoardPoolSize")) {
                return 100.0f;
            }
            return 0.0f;
        }

        /// <summary>
        /// Scales the value by a change spread evenly over DifficultyRange and centered on zero,
        /// using the rank's numeric value as its position. With RankUtil.Count 5 and range 0.4,
        /// rank 4 gives ratio 1 and change +0.2, so the value rises 20%. Rank 0 gives −0.2 and rank
        /// 2 gives 0. Setting up to false mirrors the ranks.
        /// </summary>
        public static float GetDifficultyModifiedValue(float value, Rank rank, bool up = true) {
            var progress = (float)rank;
            float fullRange = Defaults.Get<float>("Calculation.DifficultyRange");

            var ratio = (up ? progress : RankUtil.Count - 1 - progress) / (RankUtil.Count - 1);
            var change = ratio * fullRange - fullRange / 2.0f;
            return value + value * change;
        }
    }
}
