// Stand-in of the Daikon Forge GUI library: dfTweenComponentBase (a named tween that runs for Length seconds on the engine clock; nothing is animated).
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

	void Update() {
		if (IsPlaying && Time.time >= endTime)
			IsPlaying = false;
	}
}
