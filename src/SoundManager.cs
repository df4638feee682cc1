/*
 * Plays and stops clips on two audio sources, one for background music and one for sound effects,
 * either at once or with a volume fade run as a coroutine. A boolean picks the source everywhere.
 * The fades dictionary keeps the last fade started on each source so that a new request can cancel
 * it first. The music source starts at volume 0.7, the level each fade returns to. Each frame,
 * once settings have been loaded, both sources are muted or unmuted to follow the audio setting.
 */
using System.Collections;
using System.Collections.Generic;
using Assets._CrimeStories._Scripts.Model;
using Assets._CrimeStories._Scripts.Managers;
using Assets._CrimeStories._Scripts.Observers.Events;
using Assets._CrimeStories._Scripts.Observers.Methods;
using Assets._CrimeStories._Scripts.Observers.Methods.Parameters;
using Assets._CrimeStories._Scripts.Socials;
using UnityEngine;

public class SoundManager : ManagerBase, SettingsManager.ILoadSettings
{
    public AudioSource backgroundMusicSource;
    public AudioSource soundEffectsSource;
    private Settings Setts;
    // The fade running on each source (keyed by isSoundEffect); a later play or stop on that source
    // stops it, so it cannot lower or stop what came after it.
    private readonly Dictionary<bool, Coroutine> fades = new Dictionary<bool, Coroutine>();

    public override IEnumerator Init()
    {
        InitializationState.Value = EManagerInitState.Initialized;
        yield return null;
    }

    protected override void Awake()
    {
        backgroundMusicSource.volume = 0.7f;
        Instance = this;
        base.Awake();
    }

    /// <summary>
    /// Set in Awake; the latest SoundManager to wake replaces any earlier one.
    /// </summary>
    public static SoundManager Instance { get; private set; }

    // Play a sound effect or background music clip
    public void PlayEfxClip(bool isSoundEffect, AudioClip clip, bool loop, bool fade)
    {
        // A null clip returns before any running fade is stopped, so that fade carries on.
        if (clip == null) return;
        AudioSource audioSource;

        if (isSoundEffect) audioSource = soundEffectsSource;
        else audioSource = backgroundMusicSource;

        StopFade(isSoundEffect, audioSource);
        if (fade) fades[isSoundEffect] = StartCoroutine(FadeAudio(audioSource, clip, loop));
        else
        {
            if (audioSource != null)
            {
                audioSource.loop = loop;                // Set the audio source's clip to the clip played as a parameter
                audioSource.clip = clip;
                audioSource.Play();
            }
        }
    }

    public void StopMusic(bool isSoundEffect, bool fade)
    {
        // Stop music from a specified track
        AudioSource audioSource;

        if (isSoundEffect) audioSource = soundEffectsSource;
        else audioSource = backgroundMusicSource;

        StopFade(isSoundEffect, audioSource);
        if (fade) fades[isSoundEffect] = StartCoroutine(FadeAudioToSilent(audioSource));
        else
        {
            if (audioSource != null) audioSource.Stop();
        }
    }

    void StopFade(bool isSoundEffect, AudioSource audioSource)
    {
        if (!fades.TryGetValue(isSoundEffect, out var running)) return;
        StopCoroutine(running);
        // The volume goes back to the base level that a finished fade leaves.
        audioSource.volume = 0.7f;
    }

    /// <summary>
    /// At rate 2 the volume falls from 0.7 toward zero over about half a second. At 60 frames per
    /// second ti grows by about 0.033 per frame, so this takes roughly 30 frames.
    /// </summary>
    IEnumerator FadeAudioToSilent(AudioSource audioSource)
    {
        float rateInit = 2f;
        float ti = 0f;                  // Время сколько выполняется процесс
        while (ti < 1f)                 // Если меньше 1-го, то процесс продолжаеться
        {
            ti += Time.deltaTime * rateInit;
            audioSource.volume = (1f - ti) * 0.7f;
            yield return null;
        }
        audioSource.Stop();
        audioSource.volume = 0.7f;
    }

    /// <summary>
    /// Crossfade on one source: about half a second down to silence, then the new clip starts, then
    /// about half a second back up to 0.7, around one second in total.
    /// </summary>
    IEnumerator FadeAudio(AudioSource audioSource, AudioClip clip, bool loop)
    {
        float rateInit = 2f;
        float ti = 0f;
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            audioSource.volume = (1f - ti) * 0.7f;
            yield return null;
        }

        if (audioSource != null)
        {
            audioSource.loop = loop;
            audioSource.clip = clip;
            audioSource.Play();
        }

        rateInit = 2f;
        ti = 0f;

        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            audioSource.volume = (ti) * 0.7f;
            yield return null;
        }
    }

    public void OnLoadSettings(Settings settings)
    {
        Setts = settings;
    }

    /// <summary>
    /// Only the music source's mute state is compared, and the effects source is set to match it.
    /// Until OnLoadSettings runs, Setts is null and mute is left as it is.
    /// </summary>
    private void Update()
    {
        if (Setts != null)
        {
            if (!Setts.AudioEnable && !backgroundMusicSource.mute)
            {
                if (backgroundMusicSource != null)
                {
                    backgroundMusicSource.mute = true;
                    soundEffectsSource.mute = true;
                }
            }
            if (Setts.AudioEnable && backgroundMusicSource.mute)
            {
                if (backgroundMusicSource != null)
                {
                    backgroundMusicSource.mute = false;
                    soundEffectsSource.mute = false;
                }
            }
        }
    }
}
