/*
 * Keeps the last-awoken instance and plays an AudioData's clip once on its single source.
 */
using UnityEngine;

namespace Assets.Scripts
{
    public class AudioManager : MonoBehaviour
    {
        public static AudioManager instance;
        public AudioSource source;

        void Awake()
        {
            instance = this;
        }

        public void PlayOneShoot(AudioData audio)
        {
            source.PlayOneShot(audio.clip);
        }
    }
}
