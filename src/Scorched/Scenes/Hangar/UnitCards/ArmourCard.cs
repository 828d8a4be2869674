/*
 * Presents the armour card in the hangar. Its name and description come from localized texts. Its
 * grade and percent come from the unit's armour values. An upgrade raises the armour grade and its
 * maximum, and each fill adds 5% of the maximum.
 */
using Scorched.Core;
using Scorched.Core.Battle;
using UnityEngine;

namespace Scorched.Scenes.Hangar.UnitCards
{
	//===========================================================================
	public class ArmourCard:UnitCard
	{
		//-----------------------------------------------------------------------
		public ArmourCard(UnitDef unit, Sprite sprite):base(unit, sprite)
		{
		}
		
		//-----------------------------------------------------------------------
		public override string Name
		{
			get
			{
				return LangManager.GetText("Help.LabelArmour");
			}
		}
		
		//-----------------------------------------------------------------------
		public override string Description
		{
			get
			{
				return LangManager.GetText("Card.Armour");
			}
		}
		
		//-----------------------------------------------------------------------
		public override int Grade
		{
			get
			{
				return Unit.ArmourGrade;
			}
		}
		
		//-----------------------------------------------------------------------
		public override void UpGrade()
		{
			// The grade is raised before the maximum is computed, so the maximum follows the new
			// grade. The current value is not changed.
			Unit.ArmourGrade++;
			Unit.Armour.Maximum = GameMechanics.GetMaximumAmount(Unit.ArmourGrade);
		}
		
		//-----------------------------------------------------------------------
		public override float Percent
		{
			get
			{
				return Unit.Armour.Percent;
			}
		}
		
		//-----------------------------------------------------------------------
		public override void Fill()
		{
			// One fill adds 5% of the maximum; with a maximum of 200, that is 10.
			Unit.Armour.Value += Unit.Armour.Maximum / 100f * 5f;
		}
	}
}
