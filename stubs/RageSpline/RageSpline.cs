// Stand-in of RageSpline (RageTools vector shape): keeps the shape's colours and widths; no mesh is built or drawn.
using UnityEngine;

public class RageSpline : MonoBehaviour {
	public Color fillColor1;
	public Color outlineColor1;
	public float OutlineWidth;
	public float antiAliasingWidth;

	public void RefreshMesh() {
	}
}
