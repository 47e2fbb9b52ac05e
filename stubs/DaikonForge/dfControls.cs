// Stand-in of the Daikon Forge GUI library: the concrete controls (panel, labels, button, checkbox, textbox, slider, dropdown, progress bar, sprites, web sprite, drag handle).
using System.Collections;
using UnityEngine;

public class dfPanel : dfControl { }

public class dfDragHandle : dfControl { }

public class dfInteractiveBase : dfControl { }

public class dfLabel : dfControl {
	public string Text { get; set; } = "";
	public string BackgroundSprite { get; set; }
}

public class dfRichTextLabel : dfControl {
	public string Text { get; set; } = "";

	public void DoLinkClicked(string href) {
		dfSignal.Deliver(this, "LinkClicked", new dfControlEventArgs(this), new dfMarkupTagAnchor(href));
	}
}

public class dfButton : dfInteractiveBase {
	public string Text { get; set; } = "";
}

public class dfCheckbox : dfControl {
	bool isChecked;
	public bool IsChecked {
		get { return isChecked; }
		set {
			if (value == isChecked)
				return;
			isChecked = value;
			RaiseChanged("CheckChanged", value);
		}
	}
	internal override string DefaultEvent { get { return "CheckChanged"; } }

	public override void DoClick() {
		if (!Pressable)
			return;
		base.DoClick();
		IsChecked = !IsChecked;
	}
}

public class dfTextbox : dfInteractiveBase {
	string text = "";
	public string Text {
		get { return text; }
		set {
			if (value == text)
				return;
			text = value;
			RaiseChanged("TextChanged", value);
		}
	}
}

public class dfSlider : dfControl {
	public float MinValue { get; set; }
	public float MaxValue { get; set; } = 100f;
	float rawValue;
	public float Value {
		get { return rawValue; }
		set {
			// This only clamps; Daikon Forge's slider also rounds the value to its StepSize, which
			// this stub does not have.
			value = System.Math.Max(MinValue, System.Math.Min(MaxValue, value));
			if (value == rawValue)
				return;
			rawValue = value;
			RaiseChanged("ValueChanged", value);
		}
	}
	internal override string DefaultEvent { get { return "ValueChanged"; } }
}

public class dfDropdown : dfInteractiveBase {
	public string[] Items { get; set; } = new string[0];
	int selectedIndex = -1;
	public int SelectedIndex {
		get { return selectedIndex; }
		set {
			if (value == selectedIndex)
				return;
			selectedIndex = value;
			RaiseChanged("SelectedIndexChanged", value);
		}
	}
}

public class dfProgressBar : dfControl {
	/// <summary>
	/// Stored as given, whereas Daikon Forge clamps a progress bar's Value between its MinValue and
	/// MaxValue.
	/// </summary>
	public float Value { get; set; }
}

public class dfSprite : dfControl {
	public string SpriteName { get; set; }
}

public class dfSlicedSprite : dfSprite { }

public class dfTextureSprite : dfControl {
	public Texture Texture { get; set; }
}

// setting URL loads it through the engine's WWW (once the sprite is active) and shows the texture when it arrives
public class dfWebSprite : dfTextureSprite {
	public Texture2D LoadingImage { get; set; }
	string url;
	string requested;

	public string URL {
		get { return url; }
		set {
			if (value == url)
				return;
			url = value;
			if (gameObject.activeInHierarchy)
				Load();
		}
	}

	void OnEnable() {
		if (url != requested)
			Load();
	}

	void Load() {
		requested = url;
		if (!string.IsNullOrEmpty(url))
			StartCoroutine(Download(url));
	}

	IEnumerator Download(string address) {
		if (LoadingImage != null)
			Texture = LoadingImage;
		WWW www = new WWW(address);
		yield return www;
		if (address == url && string.IsNullOrEmpty(www.error) && www.texture != null)
			Texture = www.texture;
	}
}
