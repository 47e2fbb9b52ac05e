using System;
using System.Collections.Generic;

namespace EVENTS
{
	public class CEvents
	{
		public delegate void EventDelegate<T>(T e) where T : GameEvent;

		private static CEvents _instance;
		private Dictionary<Type, List<Delegate>> listeners = new Dictionary<Type, List<Delegate>>();

		public static CEvents instance {
			get {
				if (_instance == null)
					_instance = new CEvents();
				return _instance;
			}
		}

		public void AddListener<T>(EventDelegate<T> del) where T : GameEvent {
			List<Delegate> list;
			if (!listeners.TryGetValue(typeof(T), out list)) {
				list = new List<Delegate>();
				listeners[typeof(T)] = list;
			}
			// A handler already registered is not added twice.
			if (!list.Contains(del))
				list.Add(del);
		}

		public void Raise(GameEvent e) {
			// Copies first, so a handler may add or remove listeners while the event is delivered.
			List<Delegate> targets = new List<Delegate>();
			foreach (KeyValuePair<Type, List<Delegate>> pair in listeners) {
				if (pair.Key.IsInstanceOfType(e))
					targets.AddRange(pair.Value);
			}
			foreach (Delegate del in targets) {
				// A listener whose component was destroyed is dropped instead of called.
				if (del.Target is UnityEngine.Object && (UnityEngine.Object)del.Target == null) {
					foreach (List<Delegate> list in listeners.Values)
						list.Remove(del);
					continue;
				}
				EventDelegate<GameEvent> handler = del as EventDelegate<GameEvent>;
				if (handler != null)
					handler(e);
				else
					del.DynamicInvoke(e);
			}
		}
	}
}
