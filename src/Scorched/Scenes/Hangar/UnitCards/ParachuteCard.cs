/*
 * Presents the parachute card. Its name and description come from localized texts, and its grade
 * and percent come from the unit's parachute values. An upgrade raises the parachute grade and
 * recomputes the maximum, and each fill adds 5% of that maximum.
 */
using Scorched.Core;
using Scorched.Core.Battle;
using UnityEngine;

namespace Scorched.Scenes.Hangar.UnitCards
{
	//===========================================================================
	public class ParachuteCard: UnitCard
	{
		//-----------------------------------------------------------------------
		public ParachuteCard(UnitDef unit, Sprite sprite):base(unit, sprite)
		{
		}
		
		//-----------------------------------------------------------------------
		public override string Name
		{
			get
			{
				return LangManager.GetText("Help.LabelParachute");
			}
		}
		
		//-----------------------------------------------------------------------
		public override string Description
		{
			get
			{
				return LangManager.GetText("Card.Parachute");
			}
		}
		
		//-----------------------------------------------------------------------
		public override int Grade
		{
			get
			{
				return Unit.ParachuteGrade;
			}
		}
		
		//-----------------------------------------------------------------------
		public override void UpGrade()
		{
			Unit.ParachuteGrade++;
			// The maximum follows the new grade through GameMechanics.GetMaximumAmount. The
			// current value keeps its old amount.
			Unit.Parachute.Maximum = GameMechanics.GetMaximumAmount(Unit.ParachuteGrade);
		}
		
		//-----------------------------------------------------------------------
		public override float Percent
		{
			get
			{
				return Unit.Parachute.Percent;
			}
		}
		
		//-----------------------------------------------------------------------
		public override void Fill()
		{
			// One fill adds 5% of the maximum; with a maximum of 40, that is 2.
			Unit.Parachute.Value += Unit.Parachute.Maximum / 100f * 5f;
		}
	}
}
