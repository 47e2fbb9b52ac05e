/*
 * Keeps the player's location marker and an optional orientation transform parented to it, scaling
 * that child from the shared sphere center size and the map's half scale. TriggerAtLaunch starts a
 * timed sequence that moves the sphere collider far off and then back, two seconds apart.
 */
using UnityEngine;

namespace UnitySlippyMap
{
    //
    // Player location marker with optional orientation part.
    //
    public class LocationMarker : Marker
    {
        //
        // Make the orientation marker a child object of the player marker (this).
        //
        private Transform orientationMarker = null;
        /// <summary>
        /// Setting a new value first detaches the previous child, then parents the new one at the
        /// local origin; the negative z scale mirrors it along z. Assigning null only detaches the
        /// old one.
        /// </summary>
        public Transform OrientationMarker {
            get { return orientationMarker; }
            set {
                // remove a previously set orientation marker for parenting reasons
                if (orientationMarker != null) {
                    orientationMarker.parent = null;
                }
                orientationMarker = value;
                if (orientationMarker != null) {
                    orientationMarker.parent = transform;
                    orientationMarker.localPosition = Vector3.zero;
                    // match active state of parent gameObject
                    orientationMarker.gameObject.SetActive(gameObject.activeSelf);
                }
                float sphereCenterScale = 0.004f * IXNOTOR.IxnoTor.Instance.sphereCenterSize;
                if (orientationMarker != null) {
                    orientationMarker.localScale = new Vector3(sphereCenterScale, sphereCenterScale, -sphereCenterScale);
                }
            }
        }

        public static float centerScale;

        public float mapHalfScale;

        public void TriggerAtLaunch()
        {
            // Invoke finds methods by their name string, so renaming ThrowCollider or
            // BringCollider silently breaks the sequence.
            Invoke("ThrowCollider",2);
        }

        private void ThrowCollider()
        {
            // Moving the collider center 1000 local units away and then back lets overlapping
            // triggers register the marker leaving and entering again.
            gameObject.GetComponent<SphereCollider>().center = new Vector3(1000,0,0);
            Invoke("BringCollider",2);
        }

        private void BringCollider()
        {
            gameObject.GetComponent<SphereCollider>().center = Vector3.zero;
        }

        private void Update()
        {
            if(gameObject.transform.localScale.x != Map.HalfMapScale)
            {
                // centerScale is static, so every LocationMarker shares the last value computed
                // here.
                centerScale = (float)0.01 * Map.HalfMapScale * IXNOTOR.IxnoTor.Instance.sphereCenterSize;
                if (orientationMarker) {                    
                    orientationMarker.localScale = new Vector3(centerScale, centerScale, -centerScale);
                }
            }
        }
    }
}
