/*
 * Static helpers that play clips on a Unity AudioSource: layered with PlayOneShot, after a delay,
 * or replacing what the source is already playing, plus a stop and a volume fade. Delayed playback
 * and fading run as coroutines, so the caller passes a GameObject whose first MonoBehaviour hosts
 * them. Each playing method logs and returns early when the source or clip is null. The
 * pitch-varying methods pick a new random pitch on every call.
 */
using System.Collections;
using UnityEngine;

namespace LEGO.ModelSDK
{
    public class AudioUtils
    {
        /// <summary>
        /// Random pitch band used when hasPitch is true. Float Random.Range includes both ends, so
        /// a sound plays between 75% and 115% of normal pitch.
        /// </summary>
        private const float minPitch = 0.75f;
        private const float maxPitch = 1.15f;

        public static void PlayASound(AudioSource source, AudioClip clip, bool hasPitch = true)
        {
            if (source == null)
            {
                Debug.Log("No Audio Source Given");
                return;
            }

            if (clip == null)
            {
                Debug.Log("No Audio Clip Given");
                return;
            }

            // Pitch is a property of the whole source. Without variation it is reset to 1 so that
            // a random pitch from an earlier call does not carry over.
            source.pitch = hasPitch ? Random.Range(minPitch, maxPitch) : 1.0f;

            source.PlayOneShot(clip);
        }

        public static void PlayASoundDelayed(GameObject audioManager, AudioSource source, AudioClip clip, float delay)
        {
            if (source == null)
            {
                Debug.Log("No Audio Source Given");
                return;
            }

            if (clip == null)
            {
                Debug.Log("No Audio Clip Given");
                return;
            }

            // Delayed sounds play at normal pitch. The pitch is set now rather than when the delay
            // ends, so another call that changes it in between also affects this sound.
            source.pitch = 1.0f;

            // GetComponent<MonoBehaviour> picks the first MonoBehaviour on audioManager to host
            // the coroutine, so the object must have at least one.
            audioManager.GetComponent<MonoBehaviour>().StartCoroutine(PlayOneShotDelayed(source, clip, delay));
        }

        static IEnumerator PlayOneShotDelayed(AudioSource source, AudioClip clip, float delay)
        {
            // WaitForSeconds counts scaled time, so the delay stretches when Time.timeScale is
            // lowered.
            yield return new WaitForSeconds(delay);
            source.PlayOneShot(clip);
        }

        public static void PlayASound(AudioSource source, AudioClip[] clips, bool hasPitch = true)
        {
            if (source == null)
            {
                Debug.Log("No Audio Source Given");
                return;
            }

            if (clips == null)
            {
                Debug.Log("No Audio Clip Given");
                return;
            }

            source.pitch = hasPitch ? Random.Range(minPitch, maxPitch) : 1.0f;

            // Integer Random.Range excludes the upper bound. For example, three clips give an
            // index of 0, 1 or 2.
            int index = Random.Range(0, clips.Length);
            source.PlayOneShot(clips[index]);
        }

        /// <summary>
        /// This function is used to play a sound with replacing ,the previous sound, bypassing additive sounds
        /// </summary>
        /// <param name="source"></param>
        /// <param name="clip"></param>
        /// <param name="hasPitch"></param>
        public static void PlaySound(AudioSource source, AudioClip clip, bool hasPitch = true)
        {
            if (source == null)
            {
                Debug.Log("No Audio Source Given");
                return;
            }

            if (clip == null)
            {
                Debug.Log("No Audio Clip Given");
                return;
            }

            // Stopping and reassigning the clip cuts off whatever the source was playing, unlike
            // PlayOneShot, which layers. The source keeps whatever pitch it last had.
            source.Stop();
            source.clip = clip;
            source.Play();
        }

        public static void StopSound(AudioSource source)
        {
            if (source == null)
            {
                return;
            }

            source.Stop();
        }

        public static void FadeOut(GameObject audioManager, AudioSource a, float duration)
        {
            audioManager.GetComponent<MonoBehaviour>().StartCoroutine(FadeOutCore(a, duration));
        }

        static IEnumerator FadeOutCore(AudioSource a, float duration)
        {
            float startVolume = a.volume;

            // Each frame removes startVolume times the frame time divided by duration. For
            // example, starting at 0.8 with duration 2 and 0.02 s frames removes 0.008 per frame,
            // so the fade takes about 100 frames. AudioSource clamps volume at 0, which ends the
            // loop.
            while (a.volume > 0)
            {
                a.volume -= startVolume * Time.deltaTime / duration;

                yield return new WaitForEndOfFrame();
            }

            a.Stop();
            // Volume is restored after stopping so the next play on this source starts at its
            // original level.
            a.volume = startVolume;
        }
    }
}
