/*
 * Opens the Android system chooser so the user can pick an image or an audio file, and returns the
 * chosen item's data string to a callback. Both open methods store the callback in one shared
 * field and start the chooser for a result with their own request code. onActivityResult then
 * shows the request code in an information panel and passes the intent's data string to that
 * callback. The component is a scene singleton that is found or created on first access.
 */
using UnityEngine;

namespace IXNOTOR
{
    public class CImageSelector:UnityEngine.MonoBehaviour
    {
        #region Singleton
        private static volatile CImageSelector _instance;
        private static object _lock = new object();
        /// <summary>
        /// An existing component in the scene is used first; only when none is found is a new
        /// GameObject named [ImageSelector] created, and only that path runs Init.
        /// </summary>
        public static CImageSelector Instance
        {
            get
            {
                if(_instance == null)
                {
                    lock(_lock)
                    {

                        _instance = FindObjectOfType(typeof (CImageSelector)) as CImageSelector;

                        if(_instance == null)
                        {
                            GameObject go = new GameObject("[ImageSelector]");
                            _instance = go.AddComponent<CImageSelector>();

                            _instance.Init();
                        }
                    }
                }

                return _instance;
            }
        }

        private CImageSelector()
        { }
        #endregion

        private SelectImageDelegate selectImageDelegate;

        /// <summary>
        /// Clearing the static field lets the next Instance access find or create a fresh component
        /// once this one is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            _instance = null;
        }

        void OnApplicationQuit()
        {
            DestroyImmediate(gameObject);
        }

        private void Init()
        {
            // nothing to do
        }
            
        /// <summary>
        /// Only the latest callback is kept, so opening the sound chooser after the image chooser,
        /// before a result arrives, sends the image result to the sound callback.
        /// </summary>
        public void OpenImageSelector(SelectImageDelegate selectImage = null)
        {
            selectImageDelegate = selectImage;
            using(AndroidJavaClass intentCls = new AndroidJavaClass("android.content.Intent"))
            using (AndroidJavaObject intentObj = new AndroidJavaObject("android.content.Intent"))
            {

                intentObj.Call<AndroidJavaObject>("setType", "image/*");
                intentObj.Call<AndroidJavaObject>("setAction", intentCls.GetStatic<string>("ACTION_GET_CONTENT"));

                
                using (var playerCls = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (var playerActivity = playerCls.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    AndroidJavaObject chooser =
                        intentCls.CallStatic<AndroidJavaObject>("createChooser", intentObj,
                                                                "Choisir une source image");
                    // Request code 128 marks an image pick and comes back to onActivityResult
                    // unchanged.
                    playerActivity.Call("startActivityForResult", chooser, 128);
                }
            }
        }

        public void OpenSoundSelector(SelectImageDelegate selectImage = null)
        {
            selectImageDelegate = selectImage;
            using (AndroidJavaClass intentCls = new AndroidJavaClass("android.content.Intent"))
            using (AndroidJavaObject intentObj = new AndroidJavaObject("android.content.Intent"))
            {
                intentObj.Call<AndroidJavaObject>("setType", "audio/*");
                intentObj.Call<AndroidJavaObject>("setAction", intentCls.GetStatic<string>("ACTION_GET_CONTENT"));

                using (var playerCls = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (var playerActivity = playerCls.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    AndroidJavaObject chooser =
                        intentCls.CallStatic<AndroidJavaObject>("createChooser", intentObj,
                                                                "Choisir une source son");
                    // Request code 130 marks a sound pick.
                    playerActivity.Call("startActivityForResult", chooser, 130);
                }
            }
        }

        /// <summary>
        /// Both picks end here; the requestCode shows which one it was, and the chosen file goes to the caller.
        /// </summary>
        public void onActivityResult(int requestCode, int resultCode, AndroidJavaObject data)
        {
            IxnoTor.Instance.GetComponent<CGuiInformationMessage>().OpenInformationMessagePanel("Request code : " + requestCode);
            // When data is null, as when nothing was returned, the callback is skipped; otherwise
            // it receives the intent's data URI as a string.
            if (selectImageDelegate != null && data != null)
                selectImageDelegate(data.Call<string>("getDataString"));
        }
    }
}
