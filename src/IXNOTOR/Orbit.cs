/*
 * Spins the "CenterHP" sprite around the "Center" sprite, both placed at the horizontal middle of
 * "Head", and moves audio listening onto the head. InitOrbit must run first; before that, Update
 * does nothing and PlaySound and StopSound have no head sprite. PlaySound swaps the main audio
 * listener for one on the head and plays this object's sound; StopSound reverses those steps.
 */
using UnityEngine;


namespace IXNOTOR
{
    public class Orbit : MonoBehaviour
    {
        public GameObject mainObject;
        public GameObject centerObject;

        /// <summary>
        /// Degrees per second, since RotateAround takes an angle in degrees. Example: 150 gives one
        /// turn in 2.4 s.
        /// </summary>
        public float speed = 150f;

        private dfSprite centerSprite;
        private dfSprite rotatingSprite;
        private dfSprite center;

		private Vector3 centerPosition;

        public bool InitDone = false;

        public Orbit InitOrbit()
        {
			// Runs once; later calls only return this, so it can be chained as
			// InitOrbit().PlaySound().
			if (!InitDone)
            {
                dfPanel panel = mainObject.GetComponent<dfPanel>();
                centerSprite = panel.Find<dfSprite>("Head");
                rotatingSprite = panel.Find<dfSprite>("CenterHP");
                // Both sprites are placed at the head's left edge plus half its width; Center
                // keeps its own vertical position.
                rotatingSprite.RelativePosition = new Vector3(centerSprite.RelativePosition.x + centerSprite.Width / 2,0,0);
                center = panel.Find<dfSprite>("Center");
                center.RelativePosition = new Vector3(centerSprite.RelativePosition.x + centerSprite.Width / 2, center.RelativePosition.y, 0);          

                InitDone = true;    
            }

            return this;
        }

        public void PlaySound()
        {
            CAudio.disableMainAudioListener();
            CAudio.enableAudioListener(centerSprite.gameObject);
			CAudio.Play(this.gameObject);
        }

        public void StopSound()
        {
			CAudio.Stop(this.gameObject);
            CAudio.disableAudioListener(centerSprite.gameObject);
            CAudio.enableMainAudioListener();
        }

        void Update()
        {
            if (InitDone)
            {
                // to create the continuous revolution
                rotatingSprite.transform.RotateAround(center.transform.position, new Vector3(0.0f, 0.0f, -1.0f), speed * Time.deltaTime);
            }
        }
    }
}
