using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace IXNOTOR
{
	// Sound files kept under <persistentDataPath>/cache, one file per URL (named from its hash), up to
	// CInternalParameters' maxCacheSize bytes: when over, the oldest files go.
	public class CFileCacheManager
	{
		private static CFileCacheManager _instance;

		public static CFileCacheManager Instance {
			get {
				if (_instance == null)
					_instance = new CFileCacheManager();
				return _instance;
			}
		}

		private CFileCacheManager() { }

		private static string CacheFolder {
			get { return Path.Combine(Application.persistentDataPath, "cache"); }
		}

		private static string CachePath(string url) {
			string name = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url)));
			return Path.Combine(CacheFolder, name + Path.GetExtension(url.Split('?')[0]));
		}

		// Offline, every sound is taken from the cache: one that was never cached then fails to load.
		public bool IsFileCached(string url) {
			return WebController.Instance.OfflineMode || File.Exists(CachePath(url));
		}

		public string GetWWWFileCachePath(string url) {
			return new Uri(CachePath(url)).AbsoluteUri;
		}

		public void CreateCacheFile(string url, byte[] data) {
			if (!WebController.Instance.CreateCacheMode || data == null)
				return;
			string path = CachePath(url);
			Directory.CreateDirectory(CacheFolder);
			File.WriteAllBytes(path, data);
			Debug.Log("Cache: " + url + " -> " + path);

			long maxSize = CInternalParameters.Instance != null ? CInternalParameters.Instance.maxCacheSize : 500000000L;
			FileInfo[] files = new DirectoryInfo(CacheFolder).GetFiles();
			long size = files.Sum(f => f.Length);
			foreach (FileInfo file in files.OrderBy(f => f.LastWriteTimeUtc)) {
				if (size <= maxSize)
					break;
				if (file.FullName == Path.GetFullPath(path))
					continue;
				size -= file.Length;
				file.Delete();
			}
		}
	}
}
