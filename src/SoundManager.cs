/*
 * Runs the game's audio from one component. Looping ambient, fire, day music and three night-music
 * layers have their volumes eased each frame toward targets built from inspector levels times the
 * ambient, music or sfx level and the master volume; every one-shot effect plays through the
 * shared sfx source. Start finds any missing references, subscribes to day/night and darkness
 * events, sets up the sources and then fades the master volume in from zero. During a day/night
 * transition, coroutines fade the loops instead of Update, and an attack drives its own looping
 * source that follows attack progress.
 */
using UnityEngine;
using UnityEngine.Audio;

public class SoundManager : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private GameManager gameManager;
    [SerializeField] private DayNightCycle dayNightCycle;
    [SerializeField] private DarknessSystem darknessSystem;
    [SerializeField] private Campfire campfire;

    [Header("Audio Sources")]
    [SerializeField] private AudioSource ambientSource;
    [SerializeField] private AudioSource fireSource;
    [SerializeField] private AudioSource sfxSource;
    private AudioSource dayMusicSource;
    private AudioSource attackLoopSource;

    [Header("Night Music Sources (отдельные источники)")]
    [SerializeField] private AudioSource songsSource;
    [SerializeField] private AudioSource drumsSource;
    [SerializeField] private AudioSource whisperSource;

    [Header("Ambient Sounds")]
    [SerializeField] private AudioClip dayAmbient;
    [SerializeField] private AudioClip nightAmbient;
    /// <summary>
    /// Cached ambient target, set only when a day or night ambient starts or a transition ends, so
    /// later changes to masterVolume or ambientVolume reach the ambient source only at those
    /// points.
    /// </summary>
    private float targetAmbientVolume;

    [Header("Day Music")]
    [SerializeField] private AudioClip dayMusicTrack;

    [Header("Night Music (зависит от уровня тьмы)")]
    [SerializeField] private AudioClip songsClip;
    [SerializeField] private AudioClip drumsClip;
    [SerializeField] private AudioClip whisperClip;
    [SerializeField] private AnimationCurve songsVolumeCurve;
    [SerializeField] private AnimationCurve drumsVolumeCurve;
    [SerializeField] private AnimationCurve whisperVolumeCurve;

    [Header("Fire Sound (один клип)")]
    [SerializeField] private AudioClip fireClip;
    [SerializeField] private AnimationCurve fireVolumeCurve;

    [Header("Day/Night Transition Sound")]
    [SerializeField] private AudioClip dayTransitionSound;
    [SerializeField] private AudioClip nightTransitionSound;

    [Header("UI Sounds")]
    [SerializeField] private AudioClip panelSwitchSound;
    [SerializeField] private AudioClip incrementSound;
    [SerializeField] private AudioClip decrementSound;

    [Header("Attack Start Sound")]
    [SerializeField] private AudioClip attackStartSound;

    [Header("Attack Loop Sound")]
    [SerializeField] private AudioClip attackLoopSound;
    [SerializeField] private AnimationCurve attackVolumeCurve;
    private Coroutine attackFadeCoroutine;
    private float currentAttackProgress;
    private bool isAttackActive;

    [Header("Boost Sounds")]
    [SerializeField] private AudioClip boostSound;
    [SerializeField] private AudioClip fireFlashSound;

    [Header("Villager Sounds")]
    [SerializeField] private AudioClip villagerRecruitSound;
    [SerializeField] private AudioClip villagerSacrificeSound;

    [Header("Fade In on Start")]
    [SerializeField] private float fadeInDuration = 4f;
    /// <summary>
    /// Holds the configured master level while masterVolume itself is ramped from 0 during the
    /// start fade.
    /// </summary>
    private float targetMasterVolume = 1f;
    private bool isFadingIn = true;

    [Range(0f, 1f)][SerializeField] private float dayAmbientVolume = 0.5f;
    [Range(0f, 1f)][SerializeField] private float nightAmbientVolume = 0.5f;
    [Range(0f, 1f)][SerializeField] private float dayMusicMaxVolume = 0.4f;
    [Range(0f, 1f)][SerializeField] private float songsBaseVolume = 0.5f;
    [Range(0f, 1f)][SerializeField] private float drumsBaseVolume = 0.5f;
    [Range(0f, 1f)][SerializeField] private float whisperBaseVolume = 0.5f;
    [Range(0f, 1f)][SerializeField] private float nightMusicMasterVolume = 0.7f;
    [Range(0f, 1f)][SerializeField] private float fireSoundVolume = 0.6f;
    [Range(0f, 1f)][SerializeField] private float transitionSoundVolume = 0.5f;
    [Range(0f, 1f)][SerializeField] private float panelSwitchVolume = 0.4f;
    [Range(0f, 1f)][SerializeField] private float incrementVolume = 0.3f;
    [Range(0f, 1f)][SerializeField] private float decrementVolume = 0.3f;
    [Range(0f, 1f)][SerializeField] private float attackStartVolume = 0.6f;
    [Range(0f, 1f)][SerializeField] private float attackMaxVolume = 0.8f;
    [SerializeField] private float attackFadeOutDuration = 0.3f;
    [Range(0f, 1f)][SerializeField] private float boostVolume = 0.8f;
    [Range(0f, 1f)][SerializeField] private float fireFlashVolume = 0.9f;

    [Header("Volume Controls (Master)")]
    [Range(0f, 1f)][SerializeField] private float masterVolume = 1f;
    [Range(0f, 1f)][SerializeField] private float ambientVolume = 1f;
    [Range(0f, 1f)][SerializeField] private float musicVolume = 1f;
    [Range(0f, 1f)][SerializeField] private float sfxVolume = 1f;
    [Range(0f, 1f)][SerializeField] private float villagerRecruitVolume = 0.5f;
    [Range(0f, 1f)][SerializeField] private float villagerSacrificeVolume = 0.6f;

    private bool isNight;
    private bool isTransitioning;

    #region Плавное появление при старте
    /// <summary>
    /// Saves the inspector master level and zeroes masterVolume before the ramp starts. Fire, music
    /// and one-shot volumes multiply by masterVolume each time they are computed, so they rise with
    /// the ramp.
    /// </summary>
    private void StartFadeIn()
    {
        targetMasterVolume = masterVolume;
        masterVolume = 0f;
        StartCoroutine(FadeInCoroutine());
    }

    private System.Collections.IEnumerator FadeInCoroutine()
    {
        isFadingIn = true;
        float elapsed = 0f;
        while (elapsed < fadeInDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / fadeInDuration;
            // SmoothStep clamps t to 0..1 and eases the ends; with fadeInDuration 4, after 1 s t =
            // 0.25 and the master is 3·0.0625 − 2·0.015625 = 0.156 of its target.
            masterVolume = Mathf.SmoothStep(0f, targetMasterVolume, t);
            yield return null;
        }
        // Snaps to the exact target; if fadeInDuration is 0 or negative the loop is skipped and
        // the full level is set at once.
        masterVolume = targetMasterVolume;
        isFadingIn = false;
        Debug.Log($"🎧 Плавный вход завершён за {fadeInDuration} секунд. Master Volume = {masterVolume}");
    }
    #endregion

    private void Start()
    {
        // Scene lookups act as fallbacks only when the inspector left a reference empty.
        if (gameManager == null) gameManager = FindObjectOfType<GameManager>();
        if (dayNightCycle == null) dayNightCycle = FindObjectOfType<DayNightCycle>();
        if (darknessSystem == null) darknessSystem = FindObjectOfType<DarknessSystem>();
        if (campfire == null) campfire = FindObjectOfType<Campfire>();

        if (dayNightCycle != null)
        {
            dayNightCycle.OnDayStart += OnDayStart;
            dayNightCycle.OnNightStart += OnNightStart;
            dayNightCycle.OnTransitionStart += OnTransitionStart;
            dayNightCycle.OnTransitionEnd += OnTransitionEnd;
            // Seeds isNight from the cycle so the first ambient clip matches the current phase;
            // with no cycle it stays false and the day ambient is used.
            isNight = dayNightCycle.IsNight;
        }

        if (darknessSystem != null)
        {
            darknessSystem.OnAttackStart += OnAttackStart;
            darknessSystem.OnAttackUpdate += OnAttackUpdate;
            darknessSystem.OnAttackRepelled += OnAttackRepelled;
            darknessSystem.OnAttackComplete += OnAttackComplete;
        }

        // SetupAudioSources must run first because it creates dayMusicSource, which StartDayMusic
        // needs, and it zeroes the loops before any target is set.
        SetupAudioSources();
        if (isNight)
            StartNightAmbient();
        else
            StartDayAmbient();
        // Day music and the night layers both keep playing for the whole game; Update decides
        // which one is heard by easing its volume, holding day music at 0 at night.
        StartDayMusic();
        StartNightMusicSources();

        StartFadeIn();
    }

    /// <summary>
    /// Leaves every looping source at volume 0, so nothing is heard until Update or a fade raises
    /// it. Fire and the night layers start playing here; the ambient clip is chosen later by
    /// StartDayAmbient or StartNightAmbient.
    /// </summary>
    private void SetupAudioSources()
    {
        if (ambientSource != null)
        {
            ambientSource.loop = true;
            ambientSource.volume = 0f;
        }

        if (fireSource != null && fireClip != null)
        {
            fireSource.loop = true;
            fireSource.clip = fireClip;
            fireSource.Play();
            fireSource.volume = 0f;
        }

        // The day-music and attack-loop sources are added to this GameObject at runtime instead of
        // being assigned in the inspector.
        dayMusicSource = gameObject.AddComponent<AudioSource>();
        dayMusicSource.loop = true;
        dayMusicSource.playOnAwake = false;
        dayMusicSource.volume = 0f;

        if (songsSource != null && songsClip != null)
        {
            songsSource.loop = true;
            songsSource.clip = songsClip;
            songsSource.volume = 0f;
            songsSource.Play();
        }
        if (drumsSource != null && drumsClip != null)
        {
            drumsSource.loop = true;
            drumsSource.clip = drumsClip;
            drumsSource.volume = 0f;
            drumsSource.Play();
        }
        if (whisperSource != null && whisperClip != null)
        {
            whisperSource.loop = true;
            whisperSource.clip = whisperClip;
            whisperSource.volume = 0f;
            whisperSource.Play();
        }

        attackLoopSource = gameObject.AddComponent<AudioSource>();
        attackLoopSource.loop = true;
        attackLoopSource.playOnAwake = false;
        attackLoopSource.volume = 0f;
    }

    private void StartDayMusic()
    {
        if (dayMusicSource != null && dayMusicTrack != null)
        {
            dayMusicSource.clip = dayMusicTrack;
            dayMusicSource.Play();
        }
    }

    /// <summary>
    /// Restarts only layers that are not playing, so calling it again at nightfall does not jump
    /// layers that are still looping back to their start.
    /// </summary>
    private void StartNightMusicSources()
    {
        if (songsSource != null && !songsSource.isPlaying && songsClip != null)
            songsSource.Play();
        if (drumsSource != null && !drumsSource.isPlaying && drumsClip != null)
            drumsSource.Play();
        if (whisperSource != null && !whisperSource.isPlaying && whisperClip != null)
            whisperSource.Play();
    }

    #region Attack Sounds
    /// <summary>
    /// Stops a running fade-out first; otherwise its final Stop would cut off the loop that starts
    /// here. The loop starts silent and OnAttackUpdate raises it.
    /// </summary>
    private void OnAttackStart(float duration)
    {
        if (attackLoopSource == null || attackLoopSound == null) return;
        if (attackFadeCoroutine != null) StopCoroutine(attackFadeCoroutine);
        isAttackActive = true;
        currentAttackProgress = 0f;
        attackLoopSource.clip = attackLoopSound;
        attackLoopSource.volume = 0f;
        attackLoopSource.Play();
        PlayAttackStartSound();
    }

    private void OnAttackUpdate(float progress)
    {
        // Updates that arrive after a repel or completion are ignored so they cannot undo the
        // fade-out.
        if (!isAttackActive) return;
        if (attackLoopSource == null) return;
        currentAttackProgress = Mathf.Clamp01(progress);
        // Example: curve 0.5, attackMaxVolume 0.8, sfx and master 1 give a target of 0.4; at 60
        // fps one call moves the volume from 0 by 10/60 of the gap, to about 0.067.
        float targetVol = attackVolumeCurve.Evaluate(currentAttackProgress) * attackMaxVolume * sfxVolume * masterVolume;
        attackLoopSource.volume = Mathf.Lerp(attackLoopSource.volume, targetVol, Time.deltaTime * 10f);
    }

    /// <summary>
    /// Ends the attack loop with a short fade over attackFadeOutDuration; a later OnAttackStart can
    /// stop that fade.
    /// </summary>
    private void OnAttackRepelled()
    {
        if (attackLoopSource == null) return;
        isAttackActive = false;
        if (attackFadeCoroutine != null) StopCoroutine(attackFadeCoroutine);
        attackFadeCoroutine = StartCoroutine(FadeOutAttackSound());
    }

    /// <summary>
    /// Ends the attack loop at once, with no fade, and stops any fade-out still running.
    /// </summary>
    private void OnAttackComplete()
    {
        if (attackLoopSource == null) return;
        isAttackActive = false;
        if (attackFadeCoroutine != null) StopCoroutine(attackFadeCoroutine);
        attackLoopSource.Stop();
        attackLoopSource.volume = 0f;
    }

    private System.Collections.IEnumerator FadeOutAttackSound()
    {
        if (attackLoopSource == null) yield break;
        float startVol = attackLoopSource.volume;
        float elapsed = 0f;
        // If attackFadeOutDuration is 0 or negative the loop is skipped and the source stops at
        // once.
        while (elapsed < attackFadeOutDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / attackFadeOutDuration;
            attackLoopSource.volume = Mathf.Lerp(startVol, 0f, t);
            yield return null;
        }
        attackLoopSource.Stop();
        attackLoopSource.volume = 0f;
    }
    #endregion

    private void StartDayAmbient()
    {
        // With no day clip, the previous clip and target stay unchanged.
        if (ambientSource != null && dayAmbient != null)
        {
            ambientSource.clip = dayAmbient;
            // This only sets a target. Update eases the ambient volume toward it, starting from
            // the 0 set in SetupAudioSources at Start, or from where a transition left it.
            targetAmbientVolume = dayAmbientVolume * ambientVolume * masterVolume;
            // Play restarts the clip from its beginning, even if the source was already playing.
            ambientSource.Play();
        }
    }

    private void StartNightAmbient()
    {
        if (ambientSource != null && nightAmbient != null)
        {
            ambientSource.clip = nightAmbient;
            targetAmbientVolume = nightAmbientVolume * ambientVolume * masterVolume;
            ambientSource.Play();
        }
    }

    /// <summary>
    /// Samples each layer's curve at the current darkness level. Example: songsBaseVolume 0.5,
    /// curve value 1, nightMusicMasterVolume 0.7, music and master 1 give a songs target of 0.35,
    /// and the volume moves deltaTime·4 of the way toward it each frame.
    /// </summary>
    private void UpdateNightMusicVolumes()
    {
        if (darknessSystem == null) return;
        float darknessLevel = darknessSystem.GetDarknessLevel();

        if (songsSource != null)
        {
            float targetVol = songsBaseVolume * songsVolumeCurve.Evaluate(darknessLevel) * nightMusicMasterVolume * musicVolume * masterVolume;
            songsSource.volume = Mathf.Lerp(songsSource.volume, targetVol, Time.deltaTime * 4f);
        }
        if (drumsSource != null)
        {
            float targetVol = drumsBaseVolume * drumsVolumeCurve.Evaluate(darknessLevel) * nightMusicMasterVolume * musicVolume * masterVolume;
            drumsSource.volume = Mathf.Lerp(drumsSource.volume, targetVol, Time.deltaTime * 4f);
        }
        if (whisperSource != null)
        {
            float targetVol = whisperBaseVolume * whisperVolumeCurve.Evaluate(darknessLevel) * nightMusicMasterVolume * musicVolume * masterVolume;
            whisperSource.volume = Mathf.Lerp(whisperSource.volume, targetVol, Time.deltaTime * 4f);
        }
    }

    /// <summary>
    /// Eases the night layers toward 0 but leaves them playing, so they can come back smoothly
    /// without restarting.
    /// </summary>
    private void StopNightMusicVolumes()
    {
        if (songsSource != null) songsSource.volume = Mathf.Lerp(songsSource.volume, 0f, Time.deltaTime * 4f);
        if (drumsSource != null) drumsSource.volume = Mathf.Lerp(drumsSource.volume, 0f, Time.deltaTime * 4f);
        if (whisperSource != null) whisperSource.volume = Mathf.Lerp(whisperSource.volume, 0f, Time.deltaTime * 4f);
    }

    private void Update()
    {
        // While a transition runs, the fade coroutines own the loop volumes; without this return,
        // Update's per-frame lerps would pull against them.
        if (isTransitioning) return;

        if (ambientSource != null)
            ambientSource.volume = Mathf.Lerp(ambientSource.volume, targetAmbientVolume, Time.deltaTime * 4f);

        float fireTargetVol = GetFireVolume();
        if (fireSource != null)
            fireSource.volume = Mathf.Lerp(fireSource.volume, fireTargetVol, Time.deltaTime * 4f);

        if (dayMusicSource != null)
        {
            float targetDayMusicVol = isNight ? 0f : dayMusicMaxVolume * musicVolume * masterVolume;
            dayMusicSource.volume = Mathf.Lerp(dayMusicSource.volume, targetDayMusicVol, Time.deltaTime * 4f);
        }

        if (isNight && !isTransitioning)
            UpdateNightMusicVolumes();
        else
            StopNightMusicVolumes();
    }

    private float GetFireVolume()
    {
        if (campfire == null) return 0f;
        // The fire curve is sampled at the ratio of current to maximum fuel, and its result is
        // scaled by the fire, sfx and master levels.
        float fuelPercent = campfire.currentFuel / campfire.maxFuel;
        return fireVolumeCurve.Evaluate(fuelPercent) * fireSoundVolume * sfxVolume * masterVolume;
    }

    #region Transition
    /// <summary>
    /// Plays the transition one-shot with the isNight value from before the switch, so at night the
    /// day clip is chosen. It then fades all six loops to 0 over 4 s. An active attack goes through
    /// the repel path so its loop fades as well.
    /// </summary>
    private void OnTransitionStart()
    {
        isTransitioning = true;
        PlayTransitionSound();
        StartCoroutine(FadeAudioSource(ambientSource, 0f, 4f));
        StartCoroutine(FadeAudioSource(fireSource, 0f, 4f));
        StartCoroutine(FadeAudioSource(dayMusicSource, 0f, 4f));
        StartCoroutine(FadeAudioSource(songsSource, 0f, 4f));
        StartCoroutine(FadeAudioSource(drumsSource, 0f, 4f));
        StartCoroutine(FadeAudioSource(whisperSource, 0f, 4f));

        if (isAttackActive)
            OnAttackRepelled();
    }

    /// <summary>
    /// Restores ambient, fire and day music over 1.5 s. The night layers are not faded here; once
    /// isTransitioning is false, Update's UpdateNightMusicVolumes brings them back up.
    /// </summary>
    private void OnTransitionEnd()
    {
        isTransitioning = false;
        if (isNight)
            targetAmbientVolume = nightAmbientVolume * ambientVolume * masterVolume;
        else
            targetAmbientVolume = dayAmbientVolume * ambientVolume * masterVolume;
        StartCoroutine(FadeAudioSource(ambientSource, targetAmbientVolume, 1.5f));
        // The fire level is sampled once here; after that, Update follows fuel changes each frame.
        StartCoroutine(FadeAudioSource(fireSource, GetFireVolume(), 1.5f));
        StartCoroutine(FadeAudioSource(dayMusicSource, isNight ? 0f : dayMusicMaxVolume * musicVolume * masterVolume, 1.5f));
    }

    private void PlayTransitionSound()
    {
        if (sfxSource == null) return;
        AudioClip clip = isNight ? dayTransitionSound : nightTransitionSound;
        if (clip != null)
            sfxSource.PlayOneShot(clip, transitionSoundVolume * sfxVolume * masterVolume);
    }
    #endregion

    private void OnDayStart()
    {
        isNight = false;
        StartDayAmbient();
    }

    private void OnNightStart()
    {
        isNight = true;
        StartNightAmbient();
        StartNightMusicSources();
    }

    /// <summary>
    /// Fades from whatever volume the source has now, so several fades can chain. SmoothStep eases
    /// t: with duration 4, at 2 s the volume is halfway and at 1 s it is about 16% of the way. A
    /// duration of 0 or less sets the target at once.
    /// </summary>
    private System.Collections.IEnumerator FadeAudioSource(AudioSource source, float targetVolume, float duration)
    {
        if (source == null) yield break;
        float startVolume = source.volume;
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;
            t = Mathf.SmoothStep(0f, 1f, t);
            source.volume = Mathf.Lerp(startVolume, targetVolume, t);
            yield return null;
        }
        source.volume = targetVolume;
    }

    #region UI Sounds
    /// <summary>
    /// Each one-shot plays at its clip level times sfxVolume and masterVolume, so during the start
    /// fade it is quieter.
    /// </summary>
    public void PlayPanelSwitchSound()
    {
        if (sfxSource != null && panelSwitchSound != null)
            sfxSource.PlayOneShot(panelSwitchSound, panelSwitchVolume * sfxVolume * masterVolume);
    }

    public void PlayIncrementSound()
    {
        if (sfxSource != null && incrementSound != null)
            sfxSource.PlayOneShot(incrementSound, incrementVolume * sfxVolume * masterVolume);
    }

    public void PlayDecrementSound()
    {
        if (sfxSource != null && decrementSound != null)
            sfxSource.PlayOneShot(decrementSound, decrementVolume * sfxVolume * masterVolume);
    }

    public void PlayAttackStartSound()
    {
        if (sfxSource != null && attackStartSound != null)
            sfxSource.PlayOneShot(attackStartSound, attackStartVolume * sfxVolume * masterVolume);
    }
    #endregion

    #region Boost and Flash
    /// <summary>
    /// Scales the boost by the attack loop's current volume and stays silent at 0.05 or below, so
    /// it is heard only while an attack loop is audible. Example: loop at 0.4 and boostVolume 0.8
    /// give 0.32 times sfx and master.
    /// </summary>
    public void PlayBoostSound()
    {
        if (sfxSource == null || boostSound == null) return;
        float currentIntensity = attackLoopSource != null ? attackLoopSource.volume : 0f;
        float boostVol = boostVolume * currentIntensity * sfxVolume * masterVolume;
        if (currentIntensity > 0.05f)
            sfxSource.PlayOneShot(boostSound, boostVol);
    }

    public void PlayFireFlashSound()
    {
        if (sfxSource != null && fireFlashSound != null)
            sfxSource.PlayOneShot(fireFlashSound, fireFlashVolume * sfxVolume * masterVolume);
    }
    #endregion

    #region Villager Sounds
    /// <summary>
    /// Recruit and sacrifice clips have their own levels but still follow the sfx and master
    /// multipliers.
    /// </summary>
    public void PlayVillagerRecruitSound()
    {
        if (sfxSource != null && villagerRecruitSound != null)
            sfxSource.PlayOneShot(villagerRecruitSound, villagerRecruitVolume * sfxVolume * masterVolume);
    }

    public void PlayVillagerSacrificeSound()
    {
        if (sfxSource != null && villagerSacrificeSound != null)
            sfxSource.PlayOneShot(villagerSacrificeSound, villagerSacrificeVolume * sfxVolume * masterVolume);
    }
    #endregion
}
