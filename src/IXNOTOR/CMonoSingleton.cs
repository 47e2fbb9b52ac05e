/*
 * Generic singleton for MonoBehaviours. Instance reuses an object of type T found in the scene. If
 * none exists, it creates a GameObject named "[TypeName]", adds T to it and keeps it across scene
 * loads. If more than one T exists, it returns one of them without creating anything. After the
 * application begins quitting, Instance returns null so that teardown cannot create a new object.
 */
using UnityEngine;

namespace IXNOTOR
{
	public class CMonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static volatile T _instance;
		private static object _lock = new object();
		private static string _name;
		private static bool _applicationQuitting = false;
		
		public static string Name{
			get{
				return _name;
			}
		}
		
		public static T Instance
		{
			get
			{
				if(_applicationQuitting)
					return null;
				if (_instance == null)
				{
					lock (_lock)
					{
						_instance = (T)FindObjectOfType(typeof(T));
						
						// With several instances present, none is destroyed and _name stays unset.
						if ( FindObjectsOfType(typeof(T)).Length > 1 )
						{
							return _instance;
						}
						
						if (_instance == null)
						{
							GameObject singleton = new GameObject();
							_instance = singleton.AddComponent<T>();
							// _name is set only when the object is created here, not when an
							// existing one is found.
							singleton.name = _name="[" + typeof(T).ToString() + "]";
							
							DontDestroyOnLoad(singleton);
						}
						
					}
				}
				
				return _instance;
			}
		}

		public void OnDestroy() {
			// Only the held instance is forgotten; the next Instance finds or creates another.
			if (_instance == this)
				_instance = null;
		}
		/// <summary>
		/// Raises the quitting flag before destroying this object, so later Instance calls return
		/// null instead of recreating it.
		/// </summary>
		private void OnApplicationQuit() {
			_applicationQuitting = true;
			DestroyImmediate(this.gameObject);
		}
		
	}
}
