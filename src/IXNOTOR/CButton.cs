/*
 * Turns a dfControl click into a GameEvent of the set type and target, raised through CEvents
 * unless ignoreEvents is set.
 */
using UnityEngine;
using EVENTS;

namespace IXNOTOR
{
	public class CButton : MonoBehaviour
	{
		public GameEventType gameEvent;
		public string target;
		public bool ignoreEvents;

		public void OnClick(dfControl control, dfMouseEventArgs e)
		{
			if (ignoreEvents)
				return;
			CEvents.instance.Raise(new GameEvent(gameEvent, target) { control = control });
		}
	}
}
