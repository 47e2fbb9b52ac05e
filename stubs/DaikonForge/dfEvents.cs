// Stand-in of the Daikon Forge GUI library: event arguments, drag states, markup tags, and the event delivery (bindings, then On<Event> signals bubbling up).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class dfControlEventArgs {
	public bool Used { get; private set; }
	public dfControlEventArgs(dfControl source) { }
	public void Use() { Used = true; }
}

public class dfMouseEventArgs : dfControlEventArgs {
	public dfMouseEventArgs(dfControl source) : base(source) { }
}

public enum dfDragDropState { None, Dragging, Completed, Canceled }

public class dfDragEventArgs : dfControlEventArgs {
	public object Data;
	public Vector2 Position;
	public dfDragDropState State;
	public dfDragEventArgs(dfControl source) : base(source) { }
}

public class dfMarkupTag { }

public class dfMarkupTagAnchor : dfMarkupTag {
	public string HRef;
	public dfMarkupTagAnchor(string href) { HRef = href; }
}


static class dfSignal {
	// bindings on the control naming the event, then On<Event> on every component of the control and of each parent control until the args are used
	internal static void Deliver(dfControl control, string eventName, dfControlEventArgs args, object value) {
		object[] candidates = { control, args, value };
		foreach (dfEventBinding binding in control.GetComponents<dfEventBinding>())
			if (binding.Handles(control, eventName))
				binding.Deliver(candidates);
		for (dfControl c = control; c != null && !args.Used; c = c.Parent)
			foreach (Component component in c.GetComponents<Component>())
				if (component != null)
					Call(component, "On" + eventName, candidates, true);
	}

	// calls target's method `name` with the arguments matched by parameter type; unless needAll, unmatched parameters get defaults
	internal static bool Call(object target, string name, object[] candidates, bool needAll) {
		List<MethodInfo> methods = new List<MethodInfo>();
		for (Type t = target.GetType(); t != null; t = t.BaseType)
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (m.Name == name && !m.IsGenericMethodDefinition)
					methods.Add(m);
		for (int pass = 0; pass < (needAll ? 1 : 2); pass++)
			foreach (MethodInfo m in methods) {
				object[] arguments = Match(m.GetParameters(), candidates, pass == 0);
				if (arguments != null) {
					m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, arguments, null);
					return true;
				}
			}
		return false;
	}

	static object[] Match(ParameterInfo[] parameters, object[] candidates, bool needAll) {
		object[] result = new object[parameters.Length];
		bool[] used = new bool[candidates.Length];
		for (int i = 0; i < parameters.Length; i++) {
			Type type = parameters[i].ParameterType;
			int k = 0;
			while (k < candidates.Length && (used[k] || candidates[k] == null || !type.IsInstanceOfType(candidates[k])))
				k++;
			if (k < candidates.Length) {
				used[k] = true;
				result[i] = candidates[k];
			}
			else if (needAll)
				return null;
			else
				result[i] = type.IsValueType ? Activator.CreateInstance(type) : null;
		}
		return result;
	}
}
