// Stand-in of the Daikon Forge GUI library: dfScrollPanel (scroll position, padding and layout settings; nothing is laid out).
using UnityEngine;

public class dfScrollPanel : dfControl {
	public enum LayoutDirection { Horizontal, Vertical }

	public RectOffset ScrollPadding { get; set; } = new RectOffset();
	public LayoutDirection FlowDirection { get; set; }
	public bool WrapLayout { get; set; }
	Vector2 scrollPosition;

	public Vector2 ScrollPosition {
		get { return scrollPosition; }
		set {
			if (value == scrollPosition)
				return;
			scrollPosition = value;
			RaiseChanged("ScrollPositionChanged", value);
		}
	}

	public void Reset() {
		ScrollPosition = new Vector2(0, 0);
	}

	public void ScrollToTop() {
		ScrollPosition = new Vector2(scrollPosition.x, 0);
	}

	public void ScrollIntoView(dfControl control) {
		ScrollPosition = new Vector2(control.RelativePosition.x, control.RelativePosition.y);
	}
}
