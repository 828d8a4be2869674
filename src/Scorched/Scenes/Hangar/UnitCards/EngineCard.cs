/*
 * Presents the engine card. Unlike the armour, fuel and parachute cards, it has no amount to fill.
 * An upgrade only raises the engine grade, and both Percent and GetPriceOfFilling return -1.
 */
using Scorched.Core;
using Scorched.Core.Battle;
using UnityEngine;

namespace Scorched.Scenes.Hangar.UnitCards
{
	//===========================================================================
	public class EngineCard: UnitCard
	{
		//-----------------------------------------------------------------------
		public EngineCard(UnitDef unit, Sprite sprite):base(unit, sprite)
		{
		}
		
		//-----------------------------------------------------------------------
		public override string Name
		{
			get
			{
				return LangManager.GetText("Help.LabelEngine");
			}
		}
		
		//-----------------------------------------------------------------------
		public override string Description
		{
			get
			{
				return LangManager.GetText("Card.Engine");
			}
		}
		
		//-----------------------------------------------------------------------
		public override int Grade
		{
			get
			{
				return Unit.EngineGrade;
			}
		}
		
		//-----------------------------------------------------------------------
		public override void UpGrade()
		{
			Unit.EngineGrade++;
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
				// Returns -1 instead of the filling price from Defaults that the base class
				// returns.
				return -1;
			}
		}
	}
}
