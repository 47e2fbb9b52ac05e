// Stand-in of the app's web service: `WebService <port> [seed.json]` listens on http://127.0.0.1:<port>/ until killed.
using System;
using System.Globalization;
using System.Threading;

namespace WebService {
	public static class Program {
		public static void Main(string[] args) {
			int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 5123;
			Server server = new Server(port, args.Length > 1 ? args[1] : null);
			server.Start();
			Console.WriteLine("listening on " + server.BaseUrl);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
