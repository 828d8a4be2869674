/*
 * Draws a unit's grade as a star row; setting either grade repaints every star, so the setters
 * work in any order.
 */
using UnityEngine;
using UnityEngine.UI;
using Scorched.Core.Battle;

namespace Scorched.Scenes.Hangar
{
	public class Grade : MonoBehaviour
	{
		private int actualGrade = 0, availableGrade = 0;						// Grade of unit
		public GradeStar[] Stars;												// Stars
		public Sprite ActiveStatus, AvailableStatus;							// Star statuses

		public int ActualGrade
		{
			get{ return actualGrade; }
			set
			{
				actualGrade = value;
				UpdateGrade();
			}
		}

		public int AvailableGrade
		{
			get{ return availableGrade; }
			set
			{
				availableGrade = value;
				UpdateGrade();
			}
		}

		private void UpdateGrade()
		{
			for (int iStar = 0; iStar < Stars.Length; iStar++)
			{
				// With actual 2 and available 3 on five stars, stars 0-1 are active, star 2
				// available, 3-4 faded; the active test comes first, so it wins when grades
				// overlap.
				if (iStar <= actualGrade - 1)
					Stars[iStar].Set(ActiveStatus, Color.white);
				else if (iStar == availableGrade - 1)
					Stars[iStar].Set(AvailableStatus, Color.white);
				else
				{
					Color32 alphaColor = Color.white;
					alphaColor.a = 64;
					Stars[iStar].Set(AvailableStatus, alphaColor);
				}
			}
		}
	}
}
