// The host's part: the root objects the app finds by name, IxnoTor on "IxnoTor", the device's location, and the frames.
// Usage: dotnet run --project example -- <latitude> <longitude> <seconds> [<latitude> <longitude> <seconds> ...]
// (the device stays at each place for its seconds, in order, reporting it each second). Each run is a fresh install: its
// data folder starts empty.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args) {
		if (args.Length == 0 || args.Length % 3 != 0) {
			Console.WriteLine("usage: Example <latitude> <longitude> <seconds> [<latitude> <longitude> <seconds> ...]");
			return 1;
		}
		string data = Path.Combine(Path.GetTempPath(), "ixnotor-example");
		if (Directory.Exists(data))
			Directory.Delete(data, true);
		Application.persistentDataPath = data;
		EngineHost.SetDeviceLocation(Arg(args, 0), Arg(args, 1));
		new GameObject("UI Root").AddComponent<dfGUIManager>();
		GameObject uiCamera = new GameObject("UI Camera");
		uiCamera.tag = "UICamera";
		uiCamera.AddComponent<Camera>();
		new GameObject("IxnoTor").AddComponent<IXNOTOR.IxnoTor>();
		for (int i = 0; i < args.Length; i += 3) {
			Console.WriteLine("[host] device at " + args[i] + ", " + args[i + 1] + " for " + args[i + 2] + " s");
			// The device reports its position once a second.
			for (float t = 0; t < Arg(args, i + 2); t += 1f) {
				EngineHost.SetDeviceLocation(Arg(args, i), Arg(args, i + 1));
				EngineHost.Run(Math.Min(1f, Arg(args, i + 2) - t));
			}
		}
		return 0;
	}

	static float Arg(string[] args, int i) {
		return float.Parse(args[i], CultureInfo.InvariantCulture);
	}
}
