using System.Collections;
using UnityEngine;

namespace IXNOTOR
{
	// Horizontal swipe and drag of a panel, read from the engine's mouse (touch) state each frame.
	public class CTouchGesture
	{
		public class GestureSettings
		{
			public float SwipeTimeMax {
				get { return SettingsManager.GetValueFloat(Settings.INPUT_SWIPE_TIME_MAX); }
			}
			// A fraction of the screen width.
			public float SwipeDistMin {
				get { return SettingsManager.GetValueFloat(Settings.INPUT_SWIPE_DIST_MIN); }
			}
		}

		private GestureSettings settings;

		public CTouchGesture(GestureSettings settings)
		{
			this.settings = settings;
		}

		// While pressed: drag(offsetX). On release: a quick and long enough move calls left() or right(),
		// anything else release(offsetX). offsetX is in pixels, negative to the left. Runs until stopped.
		public IEnumerator CheckHorizontalSwipes(SwipeDelegate left, SwipeDelegate right, DragDelegate drag, DragDelegate release)
		{
			bool pressed = false;
			float startTime = 0f;
			float startX = 0f;
			while (true) {
				if (Input.GetMouseButton(0)) {
					if (!pressed) {
						pressed = true;
						startTime = Time.time;
						startX = Input.mousePosition.x;
					}
					drag(Input.mousePosition.x - startX);
				} else if (pressed) {
					pressed = false;
					float offsetX = Input.mousePosition.x - startX;
					if (Time.time - startTime < settings.SwipeTimeMax && Mathf.Abs(offsetX) > settings.SwipeDistMin * Screen.width) {
						if (offsetX < 0)
							left();
						else
							right();
					} else {
						release(offsetX);
					}
				}
				yield return null;
			}
		}
	}
}
