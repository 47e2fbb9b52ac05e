using System.Collections.Generic;
using UnityEngine;

namespace IXNOTOR
{
	// The current touch, read from the engine's mouse state (a touch is the mouse's first button on a device).
	public static class CInputs
	{
		public enum TouchState
		{
			BEGAN,
			HOLD,
			ENDED
		}

		public class TouchEvent
		{
			public TouchState state;
			public Vector2 position;

			public TouchEvent(TouchState state, Vector2 position)
			{
				this.state = state;
				this.position = position;
			}
		}

		public static List<TouchEvent> GetTouchEvents()
		{
			List<TouchEvent> events = new List<TouchEvent>();
			Vector2 position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			if (Input.GetMouseButtonDown(0))
				events.Add(new TouchEvent(TouchState.BEGAN, position));
			else if (Input.GetMouseButtonUp(0))
				events.Add(new TouchEvent(TouchState.ENDED, position));
			else if (Input.GetMouseButton(0))
				events.Add(new TouchEvent(TouchState.HOLD, position));
			return events;
		}
	}
}
