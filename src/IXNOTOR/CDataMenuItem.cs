/*
 * Holds one menu entry's label, target, event action (default Open), connection filters and panel.
 */
using UnityEngine;

namespace IXNOTOR
{
	public class CDataMenuItem
	{
		public LabelID 				label;
		public string 				target = string.Empty;
		public EVENTS.GameEventType	action = EVENTS.GameEventType.Open;
		public bool					onlyconnected;
		public bool					onlynotconnected;
		public dfPanel 				menuItemPanel;
	}
}
