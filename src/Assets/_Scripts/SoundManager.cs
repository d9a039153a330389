/*
 * Plays a clip once at a world position, clamping volume to 0–1; soundType is ignored.
 */
using UnityEngine;

public static class SoundManager
{
    public enum SoundType
    {
        GameSound
    }

    public static void PlaySoundAtPosition(AudioClip clip, Vector3 position, SoundType soundType, float volume)
    {
        AudioSource.PlayClipAtPoint(clip, position, Mathf.Clamp01(volume));
    }
}
