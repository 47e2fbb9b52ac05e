// The map, its markers and their sound: where a marker lies, and a live stream's handle.
// Places and geosounds are those of the stand-in's seed (stubs/WebService/seed.json), channel CH001.
using System.Reflection;
using IXNOTOR;
using UnityEngine;
using UnitySlippyMap;
using Xunit;
using static Ui;

[Collection("App")]
public class MapTests
{
	public MapTests(AppHost host) {
		AtTheStart();
	}

	// Job: placing the markers (Marker): a marker lies at its shorter east-west offset from the map centre, across the
	// antimeridian too.
	[Fact]
	public void AMarkerAcrossTheAntimeridianLiesAtItsNearerOffset() {
		Marker lawn = Map.Instance.GeoMarkers["GS003"];
		try {
			// Just east of the antimeridian the lawn (longitude 2.39) is 178 degrees west, not 182 degrees east.
			EngineHost.SetDeviceLocation(48.8873776f, -179.5f);
			Assert.True(Until(() => Map.Instance.CenterWGS84[0] == -179.5));
			Assert.InRange(lawn.transform.position.x / Map.Instance.ScaleMultiplier, -GeoHelpers.HalfEarthCircumference, 0);
		} finally {
			AtTheStart();
		}
	}

	// Job: playing a live stream (CAudio): a stopped stream's handle is freed, as the next play makes a new one.
	[Fact]
	public void AStoppedLiveStreamIsFreed() {
		Marker blackbird = Map.Instance.GeoMarkers["GS001"];
		CAudioManager stream = new CAudioManager(blackbird.gameObject, blackbird, "http://127.0.0.1/live");
		Assert.True(stream.Play());
		int handle = (int)typeof(CAudio).GetField("streamId", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(stream);
		Assert.True(CAudio.BASS_ChannelSetAttribute(handle, CAudio.ChannelAttributes.BASS_ATTRIB_VOL, 1f));
		stream.Stop();
		Assert.False(CAudio.BASS_ChannelSetAttribute(handle, CAudio.ChannelAttributes.BASS_ATTRIB_VOL, 1f));
	}
}
