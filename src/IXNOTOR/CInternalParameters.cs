using System;
using UnityEngine;
using System.IO;

namespace IXNOTOR
{
	/// <summary>
	/// This class represent internal parameters of IxnoTor for configure : 
    /// - Layout size parameters
    /// - Debug and development application behaviour
    /// Application settings, size of buttons, behaviour of app
    /// Remember a singleton pattern
	/// </summary>
    public class CInternalParameters : ScriptableObject
    {
        /// <summary>
        /// This returns whichever instance was constructed last, and it is null until an asset of
        /// this type has been created.
        /// </summary>
        public static CInternalParameters Instance
        {
            get
            {
                return _instance;
            }
        }

        public CInternalParameters()
            : base()
        {
            // Unity runs this constructor when it creates or loads the asset, and that call
            // registers the singleton.
            _instance = this;
        }

        /// <summary>
        /// Application Directory default values
        /// </summary>
        public bool ApplicationIcons = true;

        /// <summary>
        /// Numbre of current DB records for Application data Version
        /// We use this to soft update the database on application download
        /// </summary>
        public Int32 ApplicationDataVersion = 3;

        /// <summary>
        /// Versionning string for generate CGU
        /// The CGU must be update on each Major application UI updated
        /// </summary>
        public string cguVersion = "1.0";

        /// <summary>
        /// This is the global persistent parameter of the application
        /// </summary>
        public Language currentLanguage;

        /// <summary>
        /// The value is in bytes: 500000000 is about 500 MB.
        /// </summary>
        public long maxCacheSize = 500000000L; // 500 Mo
        public bool layoutHeaderExtraInfo = true;

        public bool sendGPSData;
        public bool readGPSData;

        // current parameter
        private static CInternalParameters _instance;

    }
}
