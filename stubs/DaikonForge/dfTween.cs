// Stand-in of the Daikon Forge GUI library: dfTweenComponentBase (a named tween that runs for Length seconds on the engine clock; nothing is animated).
using UnityEngine;

public delegate void TweenNotification(dfTweenComponentBase sender);

public class dfTweenComponentBase : MonoBehaviour {
	public event TweenNotification TweenCompleted;
	public string TweenName { get; set; }
	public float Length { get; set; } = 1f;
	public bool IsPlaying { get; private set; }
	float endTime;

	public void Play() {
		endTime = Time.time + Length;
		IsPlaying = true;
	}

	public void Stop() {
		IsPlaying = false;
	}

	void Update() {
		if (IsPlaying && Time.time >= endTime) {
			IsPlaying = false;
			if (TweenCompleted != null)
				TweenCompleted(this);
		}
	}
}
