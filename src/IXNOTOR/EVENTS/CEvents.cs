using System.Collections.Generic;

namespace EVENTS
{
	public class CEvents
	{
		public delegate void EventDelegate<T>(T e) where T : GameEvent;

		private static CEvents _instance;
		private List<EventDelegate<GameEvent>> listeners = new List<EventDelegate<GameEvent>>();

		public static CEvents instance {
			get {
				if (_instance == null)
					_instance = new CEvents();
				return _instance;
			}
		}

		// Every listener takes GameEvent itself (T is GameEvent).
		public void AddListener<T>(EventDelegate<T> del) where T : GameEvent {
			EventDelegate<GameEvent> handler = (EventDelegate<GameEvent>)(object)del;
			// A handler already registered is not added twice.
			if (!listeners.Contains(handler))
				listeners.Add(handler);
		}

		public void Raise(GameEvent e) {
			// Copies first, so a handler may add or remove listeners while the event is delivered.
			foreach (EventDelegate<GameEvent> handler in listeners.ToArray()) {
				// A listener whose component was destroyed is dropped instead of called.
				if (handler.Target is UnityEngine.Object && (UnityEngine.Object)handler.Target == null) {
					listeners.Remove(handler);
					continue;
				}
				handler(e);
			}
		}
	}
}
