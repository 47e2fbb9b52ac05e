// The host's part for the tests: the stand-in service, the settings, and the app started once for the whole run
// (the singletons cannot be rebuilt in one process). Test classes join it with [Collection("App")].
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IXNOTOR;
using UnityEngine;
using Xunit;

/// <summary>
/// Built once by xUnit for the App collection and disposed after its last test. It keeps the
/// service process and the address where the service listens.
/// </summary>
public class AppHost : IDisposable
{
	// Where the device starts: near the seed's place (stubs/WebService/seed.json), outside every zone.
	public const float StartLatitude = 48.8895f;
	public const float StartLongitude = 2.3800f;

	public readonly string BaseUrl;
	private readonly Process service;

	public AppHost() {
		int port = FreePort();
		BaseUrl = "http://127.0.0.1:" + port;
		// The service gets its port as its only argument. BaseUrl and the settings file give the
		// app the same port.
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "WebService.dll") + "\" " + port);
		start.RedirectStandardOutput = true;
		start.UseShellExecute = false;
		service = Process.Start(start);
		string line;
		// Blocks until the service prints its listening line. A null line means its output ended
		// before that, so the service did not start.
		while ((line = service.StandardOutput.ReadLine()) != null && !line.Contains("listening on")) {
		}
		if (line == null)
			throw new Exception("the stand-in service did not start");
		// Keeps reading the redirected output so the service never stalls on a full pipe. The
		// thread is a background thread so it does not keep the test process alive.
		new Thread(() => { while (service.StandardOutput.ReadLine() != null) { } }) { IsBackground = true }.Start();

		string settings = Path.Combine(AppContext.BaseDirectory, "IxnoTor.settings");
		// Only the WebService_BaseUrl line of the settings file beside the tests is replaced, and
		// the other lines stay as they are.
		File.WriteAllLines(settings, File.ReadAllLines(settings).Select(l => l.StartsWith("WebService_BaseUrl=") ? "WebService_BaseUrl=" + BaseUrl : l).ToArray());
		// Each run gets a new, empty folder, so files saved by an earlier run never reach the app.
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "ixnotor-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Application.persistentDataPath);

		EngineHost.SetDeviceLocation(StartLatitude, StartLongitude);
		new GameObject("UI Root").AddComponent<dfGUIManager>();
		GameObject uiCamera = new GameObject("UI Camera");
		uiCamera.tag = "UICamera";
		uiCamera.AddComponent<Camera>();
		new GameObject("IxnoTor").AddComponent<IxnoTor>();
		// Before any test runs, waits, with a limit of 30 for RunUntil, until an application is
		// loaded and its current channel is not PUBLIC.
		if (!EngineHost.RunUntil(() => CApplication.CurrentApplication != null && CChannel.Instance.CurrentChannel.doi != CChannel.PUBLIC, 30f))
			throw new Exception("the application and its channel did not load");
	}

	public void Dispose() {
		if (!service.HasExited)
			service.Kill();
		// An IOException is swallowed so that a folder still in use does not make the teardown
		// fail.
		try {
			Directory.Delete(Application.persistentDataPath, true);
		} catch (IOException) {
		}
	}

	/// <summary>
	/// Port 0 makes the system pick a free loopback port. The port is read back, and the listener
	/// is stopped so the service can bind to it.
	/// </summary>
	static int FreePort() {
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}
}

[CollectionDefinition("App")]
public class AppCollection : ICollectionFixture<AppHost>
{
}
