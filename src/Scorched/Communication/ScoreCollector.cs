/*
 * Holds one score entry with a player's uid and name, and orders entries by score from highest to
 * lowest through a non-generic comparer used by sorts.
 */
using System;
using System.Collections;

namespace Scorched.Communication
{
	//######################################################################################################
	// CLASS 
	//######################################################################################################
	public class ScoreCollector
	{
		public float  score;
		public string uid  = String.Empty;
		public string name = String.Empty;
	}
	
	//######################################################################################################
	// CLASS 
	//######################################################################################################
	class ScoreComparator : IComparer
	{
		int IComparer.Compare(System.Object a, System.Object b)
		{
			ScoreCollector c1 = (ScoreCollector)a;
			ScoreCollector c2 = (ScoreCollector)b;
			// Scores 10 and 5 give -1, placing 10 first; equal scores give 0.
			if (c1.score > c2.score) return -1;
			if (c1.score < c2.score) return +1;
			return 0;
		}
	}
}
