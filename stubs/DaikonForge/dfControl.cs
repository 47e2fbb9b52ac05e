// Stand-in of the Daikon Forge GUI library: dfControl, the base of every control (tree, lookup, visibility, geometry, host entry points for mouse and drag,
// which a hidden or disabled control ignores).
using System.Collections.Generic;
using UnityEngine;

public class dfControl : MonoBehaviour {
	public bool IsVisible { get; set; } = true;
	public bool IsInteractive { get; set; } = true;
	public bool CanFocus { get; set; }
	public float Opacity { get; set; } = 1f;
	public Color32 Color { get; set; } = new Color32(255, 255, 255, 255);
	public int ZOrder { get; set; }
	public Vector3 RelativePosition { get; set; }
	public Vector2 Size { get; set; }

	public Vector3 Position {
		get { return new Vector3(RelativePosition.x, -RelativePosition.y, RelativePosition.z); }
		set { RelativePosition = new Vector3(value.x, -value.y, value.z); }
	}
	public float Width {
		get { return Size.x; }
		set { Size = new Vector2(value, Size.y); }
	}
	public float Height {
		get { return Size.y; }
		set { Size = new Vector2(Size.x, value); }
	}

	public dfControl Parent {
		get { return transform.parent != null ? transform.parent.GetComponent<dfControl>() : null; }
	}

	public IList<dfControl> Controls {
		get {
			List<dfControl> list = new List<dfControl>();
			for (int i = 0; i < transform.childCount; i++) {
				dfControl child = transform.GetChild(i).GetComponent<dfControl>();
				if (child != null)
					list.Add(child);
			}
			return list;
		}
	}

	public void AddControl(dfControl child) {
		child.transform.parent = transform;
	}

	public void RemoveControl(dfControl child) {
		if (child.transform.parent == transform)
			child.transform.parent = null;
	}

	public dfControl Find(string name) {
		return Find<dfControl>(name);
	}

	public T Find<T>(string name) where T : dfControl {
		return Find<T>(transform, name);
	}

	static T Find<T>(Transform node, string name) where T : dfControl {
		if (node.name == name) {
			T found = node.GetComponent<T>();
			if (found != null)
				return found;
		}
		for (int i = 0; i < node.childCount; i++) {
			T found = Find<T>(node.GetChild(i), name);
			if (found != null)
				return found;
		}
		return null;
	}

	public dfControl GetRootContainer() {
		dfControl root = this;
		while (root.Parent != null)
			root = root.Parent;
		return root;
	}

	public Rect GetScreenRect() {
		Vector3 p = RelativePosition;
		for (dfControl c = Parent; c != null; c = c.Parent)
			p += c.RelativePosition;
		return new Rect(p.x, p.y, Size.x, Size.y);
	}

	public void Show() { IsVisible = true; }
	public void Hide() { IsVisible = false; }
	/// <summary>
	/// Empty in this stub, unlike Daikon Forge, where Unfocus takes the input focus away from the
	/// control.
	/// </summary>
	public void Unfocus() { }
	/// <summary>
	/// The layout calls do nothing here; in Daikon Forge they pause, resume and run the anchoring
	/// and layout of child controls. In this stub, positions and sizes stay exactly as set.
	/// </summary>
	public void SuspendLayout() { }
	public void ResumeLayout() { }
	public void PerformLayout() { }

	public void BringToFront() {
		Transform p = transform.parent;
		if (p == null)
			return;
		for (int i = 0; i < p.childCount; i++) {
			dfControl sibling = p.GetChild(i).GetComponent<dfControl>();
			if (sibling != null && sibling != this && sibling.ZOrder >= ZOrder)
				ZOrder = sibling.ZOrder + 1;
		}
	}

	// event bound by a dfEventBinding whose DataSource.MemberName is empty
	internal virtual string DefaultEvent { get { return "Click"; } }

	// a tap reaches only a control that is shown and enabled, and whose parents are
	protected bool Pressable {
		get {
			for (dfControl c = this; c != null; c = c.Parent)
				if (!c.enabled || !c.IsVisible)
					return false;
			return gameObject.activeInHierarchy;
		}
	}

	public virtual void DoClick() {
		if (Pressable)
			dfSignal.Deliver(this, "Click", new dfMouseEventArgs(this), null);
	}

	public void DoMouseUp() {
		if (Pressable)
			dfSignal.Deliver(this, "MouseUp", new dfMouseEventArgs(this), null);
	}

	// Dragging delivers DragStart, any other state DragEnd
	public dfDragEventArgs DoDrag(dfDragDropState state, Vector2 position) {
		dfDragEventArgs args = new dfDragEventArgs(this) { State = state, Position = position };
		if (Pressable)
			dfSignal.Deliver(this, state == dfDragDropState.Dragging ? "DragStart" : "DragEnd", args, null);
		return args;
	}

	// a value change: bindings, then signals
	protected void RaiseChanged(string eventName, object value) {
		dfSignal.Deliver(this, eventName, new dfControlEventArgs(this), value);
	}
}
