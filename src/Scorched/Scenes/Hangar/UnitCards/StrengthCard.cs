/*
 * Presents the strength card. An upgrade raises the strength grade, recomputes the maximum and
 * sets strength to that new maximum. Nothing can be filled, so Percent and GetPriceOfFilling
 * return -1 and Fill does nothing.
 */
using Scorched.Core;
using Scorched.Core.Battle;
using UnityEngine;

namespace Scorched.Scenes.Hangar.UnitCards
{
	//===========================================================================
	public class StrengthCard: UnitCard
	{
		//-----------------------------------------------------------------------
		public StrengthCard(UnitDef unit, Sprite sprite):base(unit, sprite)
		{
		}
		
		//-----------------------------------------------------------------------
		public override string Name
		{
			get
			{
				return LangManager.GetText("Help.LabelStrength");
			}
		}
		
		//-----------------------------------------------------------------------
		public override string Description
		{
			get
			{
				return LangManager.GetText("Card.Strength");
			}
		}
		
		//-----------------------------------------------------------------------
		public override int Grade
		{
			get
			{
				return Unit.StrengthGrade;
			}
		}
		
		//-----------------------------------------------------------------------
		public override void UpGrade()
		{
			Unit.StrengthGrade++;
			Unit.Strength.Maximum = GameMechanics.GetMaximumAmount(Unit.StrengthGrade);
			// Unlike the armour, fuel and parachute cards, the upgrade also fills strength to the
			// new maximum, so the card never needs a fill.
			Unit.Strength.Value = Unit.Strength.Maximum;
		}
		
		//-----------------------------------------------------------------------
		public override float Percent
		{
			get
			{
				// Returns -1 where the fillable cards return a percentage.
				return -1;
			}
		}
		
		//-----------------------------------------------------------------------
		public override void Fill()
		{
		}
		
		//-----------------------------------------------------------------------
		public override float GetPriceOfFilling
		{
			get
			{
				return -1;
			}
		}
	}
}
