// Slips mended in the app: the sound load count, a tapped pin, and the markers that "show on the map" left paused;
// one test each, grouped by job (seed: stubs/WebService/seed.json, channel CH001).
using System.Linq;
using System.Reflection;
using IXNOTOR;
using UnityEngine;
using UnitySlippyMap;
using Xunit;
using static Ui;

[Collection("App")]
public class SlipTests
{
	public SlipTests(AppHost host) {
		AtTheStart();
	}

	static dfControl Control(string name) {
		return CGuiFlatGeoSound.Instance.goPanel.GetComponent<dfPanel>().Find(name);
	}


	// Job: loading the markers' sounds (CMarkerSoundLoader): each load counts against the cap of 55.
	[Fact]
	public void ASoundLoadCountsAgainstTheCap() {
		CMarkerSoundLoader loader = Map.Instance.GeoMarkers["GS001"].GetComponent<CMarkerSoundLoader>();
		FieldInfo loaded = typeof(CMarkerSoundLoader).GetField("nbSourcesLoaded", BindingFlags.NonPublic | BindingFlags.Static);
		// GS001 is beyond the loading distance from the start: idle.
		Assert.True(EngineHost.RunUntil(() => !loader.IsDownloading && !Map.Instance.GeoMarkers["GS001"].MarkerSoundReady, 10f));
		int before = (int)loaded.GetValue(null);
		loader.LoadSound();
		Assert.Equal(before + 1, (int)loaded.GetValue(null));
	}

	// Job: the pins of information and sound course markers (CDisplaySoundCourseMarker): a tap opens the geosound panel.
	[Fact]
	public void TappingAPinOpensItsGeoSoundPanel() {
		TapPin("GS006");
		Assert.True(CGuiFlatGeoSound.Instance.goPanel.activeSelf);
		Assert.Equal("Welcome", ((dfLabel)Control("HeaderTitle")).Text);
		Control("CloseWindow").DoClick();
	}

	// Job: the geosound panel's player (CGuiFlatGeoSound): "show on the map" gives the markers it paused their sound back.
	[Fact]
	public void ShowOnTheMapUnpausesTheMarkers() {
		AudioSource lawn = Map.Instance.GeoMarkers["GS003"].transform.FindChild("soundSource").GetComponent<AudioSource>();
		AudioSource player = CGuiFlatGeoSound.Instance.goPanel.GetComponent<AudioSource>();
		try {
			EngineHost.SetDeviceLocation(48.8873776f, 2.3855842f);
			Assert.True(EngineHost.RunUntil(() => lawn.isPlaying, 30f));
			TapPin("GS006");
			Assert.True(EngineHost.RunUntil(() => player.clip != null, 30f));
			Control("PlayPause").DoClick();
			Assert.True(player.isPlaying && !lawn.isPlaying);
			Control("MapButton").DoClick();
			Assert.True(lawn.isPlaying && !player.isPlaying);
		} finally {
			// "Show on the map" leaves the map in manual mode.
			IxnoTor.Instance.GetComponent<CLocation>().Manual = false;
		}
	}
}
