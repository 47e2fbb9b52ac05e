// Stand-in of the Daikon Forge GUI library: dfEventBinding and dfComponentMemberInfo (a control event calling a method of a target component by reflection).
using System;
using UnityEngine;

[Serializable]
public class dfComponentMemberInfo {
	public Component Component;
	public string MemberName;
}

public class dfEventBinding : MonoBehaviour {
	public dfComponentMemberInfo DataSource = new dfComponentMemberInfo();
	public dfComponentMemberInfo DataTarget = new dfComponentMemberInfo();
	bool unbound;

	public void Bind() { unbound = false; }
	public void Unbind() { unbound = true; }

	// bound while active and enabled (as DF binds in OnEnable); DataSource.Component defaults to the control, an empty DataSource.MemberName to the control's default event
	internal bool Handles(dfControl control, string eventName) {
		if (unbound || !isActiveAndEnabled || (DataSource.Component != null && DataSource.Component.gameObject != control.gameObject))
			return false;
		return (string.IsNullOrEmpty(DataSource.MemberName) ? control.DefaultEvent : DataSource.MemberName) == eventName;
	}

	// the target component, else another component on its GameObject (a resource reference names a GameObject) with that method
	internal void Deliver(object[] candidates) {
		Component target = DataTarget.Component;
		if (target != null) {
			if (dfSignal.Call(target, DataTarget.MemberName, candidates, false))
				return;
			foreach (Component other in target.GetComponents<Component>())
				if (other != target && dfSignal.Call(other, DataTarget.MemberName, candidates, false))
					return;
		}
		Debug.Log("dfEventBinding on " + name + ": no target method " + DataTarget.MemberName);
	}
}
