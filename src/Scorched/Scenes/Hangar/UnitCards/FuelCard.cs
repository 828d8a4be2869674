/*
 * Presents the fuel card. Its name and description come from localized texts, and its grade and
 * percent come from the unit's fuel values. An upgrade raises the fuel grade and recomputes the
 * maximum, and each fill adds 5% of that maximum.
 */
using Scorched.Core;
using Scorched.Core.Battle;
using UnityEngine;

namespace Scorched.Scenes.Hangar.UnitCards
{
	//===========================================================================
	public class FuelCard:UnitCard
	{
		//-----------------------------------------------------------------------
		public FuelCard(UnitDef unit, Sprite sprite):base(unit, sprite)
		{
		}
		
		//-----------------------------------------------------------------------
		public override string Name
		{
			get
			{
				return LangManager.GetText("Help.LabelFuel");
			}
		}
		
		//-----------------------------------------------------------------------
		public override string Description
		{
			get
			{
				return LangManager.GetText("Card.Fuel");
			}
		}
		
		//-----------------------------------------------------------------------
		public override int Grade
		{
			get
			{
				return Unit.FuelGrade;
			}
		}
		
		//-----------------------------------------------------------------------
		public override void UpGrade()
		{
			Unit.FuelGrade++;
			// The maximum is computed from the grade just raised. The current fuel value is not
			// changed.
			Unit.Fuel.Maximum = GameMechanics.GetMaximumAmount(Unit.FuelGrade);
		}
		
		//-----------------------------------------------------------------------
		public override float Percent
		{
			get
			{
				return Unit.Fuel.Percent;
			}
		}
		
		//-----------------------------------------------------------------------
		public override void Fill()
		{
			// One fill adds 5% of the maximum, so twenty fills take an empty tank to full.
			Unit.Fuel.Value += Unit.Fuel.Maximum / 100f * 5f;
		}
	}
}
