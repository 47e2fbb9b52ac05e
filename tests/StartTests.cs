// The start, the markers of the channel, and a sound playing while the listener is inside its zone.
// Places and geosounds are those of the stand-in's seed (stubs/WebService/seed.json), channel CH001.
using System;
using System.Linq;
using IXNOTOR;
using UnityEngine;
using UnitySlippyMap;
using Xunit;

[Collection("App")]
public class StartTests
{
	static readonly string[] channelGeoSounds = { "GS001", "GS002", "GS003", "GS006" };
	const float metre = 1f / 111320f;

	public StartTests(AppHost host) {
		EngineHost.SetDeviceLocation(AppHost.StartLatitude, AppHost.StartLongitude);
		Assert.True(EngineHost.RunUntil(() => Map.Instance.GeoMarkers.Count == channelGeoSounds.Length, 30f));
	}

	static AudioSource SourceOf(string doi) {
		return Map.Instance.GeoMarkers[doi].transform.FindChild("soundSource").GetComponent<AudioSource>();
	}

	[Fact]
	public void TheStartLoadsApplicationChannelAndOneMarkerPerGeoSound() {
		Assert.Equal("APP001", CApplication.CurrentApplication.doi);
		Assert.Equal("CH001", CChannel.Instance.CurrentChannel.doi);
		Assert.Equal(channelGeoSounds, Map.Instance.GeoMarkers.Keys.OrderBy(doi => doi).ToArray());
		// Outside every zone nothing plays (a sound left from another test ends first).
		EngineHost.RunUntil(() => !channelGeoSounds.Any(doi => SourceOf(doi).isPlaying), 10f);
		EngineHost.Run(3f);
		Assert.DoesNotContain(channelGeoSounds, doi => SourceOf(doi).isPlaying);
	}

	[Fact]
	public void InsideAZoneItsSoundPlaysWithTheCurveVolumeAndStopsOutside() {
		// The blackbird (GS001) triggers group GRP001, which shows the fountain (GS002, stereo, radius 40 m).
		Marker fountain = Map.Instance.GeoMarkers["GS002"];
		Assert.True(EngineHost.RunUntil(() => Map.Instance.GeoMarkers["GS001"].CheckMarkerStatus(MarkerStatusFlag.Trigger), 30f));
		EngineHost.SetDeviceLocation(48.8880f, 2.3850f);
		Assert.True(EngineHost.RunUntil(() => !fountain.CheckMarkerStatus(MarkerStatusFlag.Hidden), 30f));
		EngineHost.SetDeviceLocation(48.8868f + 10 * metre, 2.3862f);
		AudioSource source = SourceOf("GS002");
		Assert.True(EngineHost.RunUntil(() => source.isPlaying && source.volume > 0.5f, 30f));
		EngineHost.Run(0.5f);
		float expected = fountain.attenuationCurve.Evaluate(1f - 10f / 40f) * (float)fountain.DataMonoGeoSound.volume;
		Assert.InRange(source.volume, expected - 0.03f, expected + 0.03f);
		// 60 m south of the centre: outside.
		EngineHost.SetDeviceLocation(48.8868f - 60 * metre, 2.3862f);
		Assert.True(EngineHost.RunUntil(() => !source.isPlaying, 10f));
	}

	[Fact]
	public void AnAmbientSoundFadesInInsideItsZoneAndFadesOutOutside() {
		// The lawn (GS003, ambient, 120 m x 80 m) around the seed's place.
		AudioSource source = SourceOf("GS003");
		EngineHost.SetDeviceLocation(48.8873776f, 2.3855842f);
		Assert.True(EngineHost.RunUntil(() => source.isPlaying, 30f));
		EngineHost.Run(1f);
		Assert.InRange(source.volume, 0.05f, 0.95f);
		Assert.True(EngineHost.RunUntil(() => source.volume >= 0.99f, 10f));
		// 100 m north of the centre: outside the lawn, its sound still loaded.
		EngineHost.SetDeviceLocation(48.8873776f + 100 * metre, 2.3855842f);
		Assert.True(EngineHost.RunUntil(() => source.volume < 0.9f, 5f));
		Assert.True(source.isPlaying);
		Assert.True(EngineHost.RunUntil(() => !source.isPlaying, 10f));
	}

	// Job: a second camera helper, placed as a scene would and cleaned up while the app runs: the helper in place goes on serving.
	[Fact]
	public void ADuplicateSingletonDestroyedLeavesTheInstanceInPlace() {
		CGuiCameraHelper helper = CGuiCameraHelper.Instance;
		GameObject duplicate = new GameObject("Duplicate");
		duplicate.AddComponent<CGuiCameraHelper>();
		UnityEngine.Object.Destroy(duplicate);
		EngineHost.Step();
		Assert.Same(helper, CGuiCameraHelper.Instance);
	}

	[Fact]
	public void AGeoSoundCreatedByCreateGeoSoundAppearsAsAMarker() {
		CGuiGeoSound guiGeoSound = IxnoTor.Instance.GetComponent<CGuiGeoSound>();
		bool done = false;
		CUser.Instance.login("pro@ixnotor.test", "pro", j => done = true);
		Assert.True(EngineHost.RunUntil(() => done, 10f) && CUser.Instance.IsConnected);
		try {
			// The signed-in user's own sounds: the channel "Private".
			IxnoTor.Instance.GetComponent<CGuiChannelSelector>().SetCurrentChanel(CChannel.PRIVATE);
			guiGeoSound.MarkerDirty = true;
			// GS005 is the user's, not in CH001.
			Assert.True(EngineHost.RunUntil(() => Map.Instance.GeoMarkers.ContainsKey("GS005"), 30f));
			string[] before = Map.Instance.GeoMarkers.Keys.ToArray();
			guiGeoSound.CreateGeoSound();
			Assert.True(EngineHost.RunUntil(() => Map.Instance.GeoMarkers.Keys.Except(before).Any(), 30f));
			Marker created = Map.Instance.GeoMarkers[Map.Instance.GeoMarkers.Keys.Except(before).Single()];
			Assert.Equal("USR001", created.DataMonoGeoSound.userdoi);
			Assert.InRange(GeoHelpers.ComputeDistance(created.DataMonoGeoSound.latitude, created.DataMonoGeoSound.longitude, AppHost.StartLatitude, AppHost.StartLongitude), 0, 1);
		} finally {
			done = false;
			CUser.Instance.logout(j => done = true);
			EngineHost.RunUntil(() => done, 10f);
			IxnoTor.Instance.GetComponent<CGuiChannelSelector>().SetCurrentChanel("CH001");
			guiGeoSound.MarkerDirty = true;
		}
	}
}
