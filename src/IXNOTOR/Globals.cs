/*
 * Shortcut to the single waiting panel instance.
 */
namespace IXNOTOR
{
	public static class Globals
	{
		public static CWaitingPanel waiting {
			get { return CWaitingPanel.Instance; }
		}
	}
}
