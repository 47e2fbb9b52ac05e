/*
 * Downloads and releases the audio clip of one map marker, under limits shared by all markers.
 * LoadSound checks that the marker has a sound, is not hidden, is not already loaded or loading,
 * and that fewer than 55 sounds are held. It then starts WaitForSound on the IxnoTor instance,
 * reading from the file cache when it can. WaitForSound fetches the file, puts the clip on the
 * AudioSource, settles a pending synchronised start, marks the marker ready and writes the file to
 * the cache. UnLoadSound stops a running download and frees the clip; Init must run before any of
 * these.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnitySlippyMap;

namespace IXNOTOR
{
    public class CMarkerSoundLoader : MonoBehaviour
    {
        private AudioSource audioSource;
        private CDataMonoGeoSound geo;
        private bool stopSoundLoading;
        private string soundFile;
        private UnitySlippyMap.Marker marker;
        /// <summary>
        /// Retries left: LoadSound sets 2, each failed download spends one, and 0 ends
        /// ProcessWaitForSound.
        /// </summary>
        private int maxAttempts;
        private bool isDownloading;
        private bool isError;
        private bool isCached;

        /// <summary>
        /// Caps on sounds held and on downloads running at once, counted in the static fields that
        /// every loader shares.
        /// </summary>
        private const int maxNbSourcesLoaded = 55;
        private const int maxNbSourceLoading = 3;
        /// <summary>
        /// Raised in LoadSound and lowered on unload, on a failed download or on a cancelled one.
        /// </summary>
        private static int nbSourcesLoaded;
        private static int nbSourceLoading;

        /// <summary>
        /// When set, UnLoadSound does nothing unless it is forced.
        /// </summary>
        private bool soundLocked;

        /////////////////////////////////////////////////////////////////////
        // Propriétés
        /////////////////////////////////////////////////////////////////////

        public bool IsDownloading
        {
            get { return isDownloading; }
        }

        /// <summary>
        /// Gives back the clip and its count when the object is destroyed, unless the sound is
        /// locked.
        /// </summary>
        public void OnDestroy()
        {
            UnLoadSound();
        }

        /////////////////////////////////////////////////////////////////////
        // Chargement du son
        /////////////////////////////////////////////////////////////////////

        IEnumerator WaitForSound(string _soundFile, string title)
        {
            isDownloading = true;
            isError = false;
            marker.MarkerSoundReady = false;

            // When 3 downloads are already running, this waits half a second once and then starts
            // anyway.
            if (nbSourceLoading == maxNbSourceLoading) yield return new WaitForSeconds(0.5f);
            nbSourceLoading++;
            WWW www = new WWW(_soundFile);
            yield return www;
            // UnLoadSound sets stopSoundLoading while the download is running; in that case the
            // data is thrown away, both counters are given back and no retry is left.
            if (stopSoundLoading)
            {
                nbSourcesLoaded--;
                www.Dispose();
                isDownloading = false;
                maxAttempts = 0;
                nbSourceLoading--;
                yield break;
            }

            if (www.error == null)
            {
                soundFile = _soundFile;
                if (audioSource != null)
                {
                    // Makes a 3D clip that streams from the downloaded data.
                    audioSource.clip = www.GetAudioClip(true, true);
                }

                // Waits frame by frame until the clip can play; only then is the download slot
                // given back.
                while (!audioSource.clip.isReadyToPlay)
                {
                    yield return null;
                }

                nbSourceLoading--;

                // During a synchronised start, each synchronised marker that finishes lowers the
                // count in CGuiGeoSound. The last one ends the wait, pauses all audio for two
                // seconds and then closes the waiting panel.
                if (Marker.WaitSynchro)
                {
                    CGuiGeoSound guigeosound = IxnoTor.Instance.GetComponent<CGuiGeoSound>();
                    if (marker.isSynchro) guigeosound.nbSynchroGeoSound--;
                    if (guigeosound.nbSynchroGeoSound == 0)
                    {
                        Marker.WaitSynchro = false;
                        AudioListener.pause = true;
                        foreach (var m in Map.Instance.GeoMarkers.Values)
                        {
                            if (m.isSynchro)
                            {
                            }
                        }
                        yield return new WaitForSeconds(2);
                        AudioListener.pause = false;
                        Globals.waiting.ClosePanel();
                    }
                }

                if (audioSource != null && audioSource.clip != null)
                {
                    audioSource.clip.name = title;

                    audioSource.minDistance = 0.01f;
                    audioSource.rolloffMode = AudioRolloffMode.Custom;
                    marker.DownloadProgress = 1;
                    marker.MarkerSoundReady = true;
                    // A file that is not yet cached is written to the cache once the download is
                    // done, so the next LoadSound reads it from the cache path.
                    if (!isCached)
                    {
                        while (www != null && (!www.isDone && www.progress < 1f))
                        {
                            yield return null;
                        }
                        isDownloading = false;
                        if (www != null)
                        {
                            CFileCacheManager.Instance.CreateCacheFile(_soundFile, www.bytes);
                            isCached = true;
                        }
                    }
                    else
                    {
                        isDownloading = false;
                    }
                }
                else
                {

                    Debug.Log("Audio source clip NULL !!!!");
                    nbSourceLoading--;
                }
            }
            else
            {
                // On error both counters are given back and, after a one-second pause, one retry
                // is spent; clearing isDownloading lets ProcessWaitForSound start the next
                // attempt.
                nbSourceLoading--;
                nbSourcesLoaded--;
                marker.DownloadProgress = 0f;
                isError = true;
                yield return new WaitForSeconds(1f);
                if (maxAttempts > 0)
                {
                    maxAttempts--;
                    isDownloading = false;
                }
                else { yield break; }
            }
        }

        /// <summary>
        /// Checks every five seconds while a download runs and starts a new WaitForSound when none
        /// is running, until the sound is ready or no retries are left. Example: with maxAttempts
        /// at 2, two failed downloads bring it to 0 and the loop ends.
        /// </summary>
        public IEnumerator ProcessWaitForSound(string _soundFile, string title)
        {
            // There is nothing to do when the sound is already ready or the retries are used up.
            if (marker.MarkerSoundReady || maxAttempts == 0) yield break;
            do
            {
                if (isDownloading)
                {
                    yield return new WaitForSeconds(5f);
                }
                else
                {
                    Debug.Log("Chargement : " + maxAttempts);

                    if (maxAttempts > 0)
                    {
                        StartCoroutine(WaitForSound(_soundFile, title));
                    }
                    else
                    {
                        yield break;
                    }
                }
            } while (maxAttempts > 0 && !marker.MarkerSoundReady);
        }

        /////////////////////////////////////////////////////////////////////
        // Chargement du son
        /////////////////////////////////////////////////////////////////////

        public bool SoundLocked
        {
            set { soundLocked = value; }
        }

        public void LoadSound()
        {
            // DownloadProgress must also be 0; UnLoadSound and a failed download set it back to 0.
            if (!isDownloading && !marker.MarkerSoundReady
                && marker.DownloadProgress == 0 && nbSourcesLoaded < maxNbSourcesLoaded
                && geo.hasSound
                && !marker.CheckMarkerStatus(MarkerStatusFlag.Hidden)
                )
            {

                // Live streams are marked ready at once, with no download and no count taken.
                if (geo.streamlive)
                {
                    marker.DownloadProgress = 1;
                    marker.MarkerSoundReady = true;
                    return;
                }

                stopSoundLoading = false;
                isDownloading = true;
                isError = false;
                maxAttempts = 2;
                CFileCacheManager fileCache = CFileCacheManager.Instance;
                // The file is read from the cache path when it is cached, and from geo.soundFile
                // otherwise.
                isCached = fileCache.IsFileCached(geo.soundFile);
                string soundFile = isCached ? fileCache.GetWWWFileCachePath(geo.soundFile) : geo.soundFile;
                nbSourcesLoaded++;
                // Runs on the IxnoTor instance: a marker hidden by its group is deactivated, which
                // would stop the download halfway and leave isDownloading set for good.
                IxnoTor.Instance.StartCoroutine(WaitForSound(soundFile, geo.soundFileName));
            }
        }

        /////////////////////////////////////////////////////////////////////
        // Déchargement du son
        /////////////////////////////////////////////////////////////////////

        public void UnLoadSound(bool forceUnload = false)
        {
            // A locked sound is kept unless forceUnload is passed.
            if (soundLocked && !forceUnload) return;
            // Set even when there is no clip yet, so a running WaitForSound drops its result.
            stopSoundLoading = true;

            if (audioSource != null && audioSource.clip != null)
            {
                // Synchronised markers keep their clip unless the unload is forced.
                if (!marker.isSynchro || forceUnload)
                {
                    marker.DownloadProgress = 0f;
                    marker.MarkerSoundReady = false;
                    marker.Play(false, false);
                    isDownloading = false;
                    if (audioSource != null && audioSource.clip != null)
                    {
                        audioSource.clip = null;
                    }
                    GC.Collect();
                    nbSourcesLoaded--;
                    // Keeps the count from going below 0.
                    if (nbSourcesLoaded < 0) nbSourcesLoaded = 0;
                }
            }
        }

        /////////////////////////////////////////////////////////////////////
        // Initialisation
        /////////////////////////////////////////////////////////////////////

        public void Init()
        {
            // Both components must be on this GameObject; every other method uses marker.
            geo = gameObject.GetComponent<CDataMonoGeoSound>();
            marker = gameObject.GetComponent<UnitySlippyMap.Marker>();
            marker.DownloadProgress = 0f;
            marker.MarkerSoundReady = false;
            marker.Play(false, false);
            stopSoundLoading = false;
        }

        public void Init(AudioSource _audio)
        {
            // The source that WaitForSound puts the clip on; the plain Init leaves it unset.
            audioSource = _audio;
            Init();
        }
    }
}
