/*
 * Reports a firewall rule as always present; the add and remove methods change nothing.
 */
namespace RENNOTIA.OGAT
{
	public class Firewall
	{
		private int _rulePresent = -1;

		public bool isFirewallRulePresent()
		{
			return true;
		}

		public void removeFirewallRule()
		{
		}

		public void addFirewallRule()
		{
		}
	}
}
