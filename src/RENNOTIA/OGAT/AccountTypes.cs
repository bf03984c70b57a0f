/*
 * Decides whether an account type meets a required type: an empty requirement or a dev account
 * passes, and otherwise a higher-ranked type satisfies any lower requirement.
 */
using UnityEngine;

namespace RENNOTIA.OGAT
{
	public class AccountTypes
	{
		/// <summary>
		/// Ranking from low to high: civilian, supporter, funders_army, vip, collector, then
		/// mrbacker and zombielover side by side, then patronsaint. mrbacker and zombielover do not
		/// satisfy each other; each is met only by itself or patronsaint. Example: current OGAT_vip
		/// against required OGAT_funders_army returns true, OGAT_mrbacker against OGAT_zombielover
		/// returns false. Matching is exact and case-sensitive, so an unknown or null required type
		/// passes only for dev.
		/// </summary>
		public static bool isCompatible(string currentType, string requiredType)
		{
			if(requiredType == string.Empty)
				return true;

			if(currentType == "dev")
				return true;

			if(requiredType == "OGAT_civilian")
			{
				if(currentType == "OGAT_civilian")
					return true;

				if(currentType == "OGAT_supporter")
					return true;
				
				if(currentType == "OGAT_funders_army")
					return true;

				if(currentType == "OGAT_vip")
					return true;
				
				if(currentType == "OGAT_collector")
					return true;
				
				if(currentType == "OGAT_mrbacker")
					return true;
				
				if(currentType == "OGAT_zombielover")
					return true;
				
				if(currentType == "OGAT_patronsaint")
					return true;
			}

			if(requiredType == "OGAT_supporter")
			{
				if(currentType == "OGAT_supporter")
					return true;
				
				if(currentType == "OGAT_funders_army")
					return true;
				
				if(currentType == "OGAT_vip")
					return true;
				
				if(currentType == "OGAT_collector")
					return true;
				
				if(currentType == "OGAT_mrbacker")
					return true;
				
				if(currentType == "OGAT_zombielover")
					return true;
				
				if(currentType == "OGAT_patronsaint")
					return true;
			}
			
			if(requiredType == "OGAT_funders_army")
			{
				if(currentType == "OGAT_funders_army")
					return true;
				
				if(currentType == "OGAT_vip")
					return true;
				
				if(currentType == "OGAT_collector")
					return true;
				
				if(currentType == "OGAT_mrbacker")
					return true;
				
				if(currentType == "OGAT_zombielover")
					return true;
				
				if(currentType == "OGAT_patronsaint")
					return true;
			}

			if(requiredType == "OGAT_vip")
			{
				if(currentType == "OGAT_vip")
					return true;
				
				if(currentType == "OGAT_collector")
					return true;
				
				if(currentType == "OGAT_mrbacker")
					return true;
				
				if(currentType == "OGAT_zombielover")
					return true;
				
				if(currentType == "OGAT_patronsaint")
					return true;
			}

			if(requiredType == "OGAT_collector")
			{
				if(currentType == "OGAT_collector")
					return true;
				
				if(currentType == "OGAT_mrbacker")
					return true;
				
				if(currentType == "OGAT_zombielover")
					return true;
				
				if(currentType == "OGAT_patronsaint")
					return true;
			}

			if(requiredType == "OGAT_mrbacker")
			{
				if(currentType == "OGAT_mrbacker")
					return true;
				
				if(currentType == "OGAT_patronsaint")
					return true;
			}

			if(requiredType == "OGAT_zombielover")
			{
				if(currentType == "OGAT_zombielover")
					return true;
				
				if(currentType == "OGAT_patronsaint")
					return true;
			}

			if(requiredType == "OGAT_patronsaint" && currentType == "OGAT_patronsaint")
				return true;

			// Reached for an unknown current type or one ranked below the requirement.
			return false; // failed to match
		}
	}
}
