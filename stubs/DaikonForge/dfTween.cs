// Stand-in of the Daikon Forge GUI library: dfTweenComponentBase (a named tween that runs for Length seconds on the engine clock; nothing is animated,
// a "Show" tween puts its panel back at its place when it ends).
using UnityEngine;

public class dfTweenComponentBase : MonoBehaviour {
	public string TweenName { get; set; }
	public float Length { get; set; } = 1f;
	public bool IsPlaying { get; private set; }
	float endTime;

	public void Play() {
		endTime = Time.time + Length;
		IsPlaying = true;
	}

	// a panel's "Show" tween ends with the panel at its place
	void Update() {
		if (IsPlaying && Time.time >= endTime) {
			IsPlaying = false;
			dfControl control = GetComponent<dfControl>();
			if (TweenName == "Show" && control != null)
				control.RelativePosition = new Vector3(0, control.RelativePosition.y, control.RelativePosition.z);
		}
	}
}
