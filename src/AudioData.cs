/*
 * Wraps one audio clip so that AudioManager can play it.
 */
using System;
using UnityEngine;

namespace Assets.Scripts
{
    [Serializable]
    public class AudioData
    {
        public AudioClip clip;
    }
}
