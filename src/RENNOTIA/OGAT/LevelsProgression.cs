/*
 * Maps experience to levels 1 to 50 through a table of minimum XP, where index i holds the
 * threshold for level i+1.
 */
using UnityEngine;

namespace RENNOTIA.OGAT {
	public class LevelsProgression {
		static int[] minXP = new int[50]{ 0,400,1200,2400,4000,6000,8400,11200,14400,18000,
										  22000,26400,31200,36400,42000,48000,54400,61200,68400,76000,
									      84000,92400,101200,110400,120000,130000,140400,151200,162400,174000,
									      186000,198400,211200,224400,238000,252000,266400,281200,296400,312000,
									      328000,344400,361200,378400,396000,414000,432400,451200,470400,490000};
	
		public static int getMinXPForLevel(int level) {
			return minXP[level-1];
		}
		
		/// <summary>
		/// currentLevel indexes the next level's threshold, e.g. level 3 with 1300 XP leaves
		/// 2400-1300=1100.
		/// </summary>
		public static int getXPLeftForNextLevel(int currentLevel, int currentXP) {
			return minXP[currentLevel] - currentXP;
		}
		
		/// <summary>
		/// Returns the level of the last threshold not above xp, e.g. 1300 passes 1200, stops at
		/// 2400 and gives 3; negative xp gives 1.
		/// </summary>
		public static int getLevelByXP(int xp) {
			int curLvl = 0;
			for(int i=0; i<minXP.Length; i++) {
				if(xp < minXP[i]) break;
				curLvl = i;
			}
			return curLvl+1;
		}

	}
}
