/*
 * Base class for the hangar feature cards. Each card holds the unit it describes and a sprite,
 * both set once through the protected constructor. Subclasses supply the name, description, grade,
 * percent, upgrade and fill. The upgrade price comes from GameMechanics, based on the current
 * grade and the FeatureFillingPrice default. The filling price is that default unless a subclass
 * overrides it.
 */
using Scorched.Core;
using Scorched.Core.Battle;
using Scorched.Core.Data;
using UnityEngine;

namespace Scorched.Scenes.Hangar.UnitCards
{
	//===========================================================================
	public abstract class UnitCard
	{
		//-----------------------------------------------------------------------
		public abstract string Name
		{
			get;
		}
		
		//-----------------------------------------------------------------------
		public abstract string Description
		{
			get;
		}
		
		//-----------------------------------------------------------------------
		public abstract int Grade
		{
			get;
		}
		
		//-----------------------------------------------------------------------
		public abstract void UpGrade();
			
		//-----------------------------------------------------------------------
		public Sprite Sprite
		{
			get;
			private set;
		}
		
		//-----------------------------------------------------------------------
		public UnitDef Unit
		{
			get;
			private set;
		}
		
		//-----------------------------------------------------------------------
		public float GetPriceOfNextGrade
		{
			get
			{
				// The price depends on the current grade, so it changes after every UpGrade.
				return GameMechanics.GetPriceOfNextGrade(Grade, Defaults.Get<float>("Defaults.FeatureFillingPrice"));
			}
		}
		
		//-----------------------------------------------------------------------
		public virtual float GetPriceOfFilling
		{
			get
			{
				// The engine and strength cards override this value to return -1.
				return Defaults.Get<float>("Defaults.FeatureFillingPrice");
			}
		}

		//-----------------------------------------------------------------------
		public abstract float Percent
		{
			get;
		}
		
		//-----------------------------------------------------------------------
		public abstract void Fill();

		//-----------------------------------------------------------------------
		protected UnitCard(UnitDef unit, Sprite sprite)
		{
			// The unit and sprite are set only here and cannot be changed afterwards.
			Unit = unit;
			Sprite = sprite;
		}
	}
}
