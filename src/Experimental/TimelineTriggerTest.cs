/*
 * Drives a PlayableDirector from the keyboard and from trigger entry: P toggles play and pause, S
 * stops, and entering the trigger starts playback if it is not already playing.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace SYNEDOR.Dorvarel.Experimental
{
    public class TimelineTriggerTest : MonoBehaviour
    {
        public PlayableDirector pd;
        /// <summary>
        /// Tracked here rather than read from the director, so it stays true if the timeline
        /// finishes by itself.
        /// </summary>
        private bool isPlaying;

        // Start is called before the first frame update
        void Start()
        {
            isPlaying = false;
        }

        // Update is called once per frame
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.P))
            {
                if (isPlaying)
                    pd.Pause();
                else
                    pd.Play();
                isPlaying = !isPlaying;
            }
            if (Input.GetKeyDown(KeyCode.S))
            {
                pd.Stop();
                isPlaying = false;
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            Debug.Log("Trigger");
            if (!isPlaying)
            {
                pd.Play();
                isPlaying = true;
            }
        }
    }
}
