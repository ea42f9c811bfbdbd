/*
 * Drives the camera's post-processing and field of view from the darkness system's state. Start
 * fills missing references by searching the scene and pulls the Vignette, ChromaticAberration and
 * DepthOfField overrides from the volume profile. It also subscribes to attack and boost events
 * and starts a coroutine that sharpens depth of field from a blurred start. Until that coroutine
 * clears isBlurring, Update does nothing. After that, each frame polls darkness and attack
 * progress, eases the vignette, sets chromatic aberration and eases the FOV. A fire boost runs a
 * short separate coroutine that pushes the FOV out and back.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using System.Collections;

public class CameraController : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Camera mainCamera;
    [SerializeField] private Volume postProcessVolume;
    [SerializeField] private DarknessSystem darknessSystem;
    [SerializeField] private Campfire campfire;

    [Header("Vignette Settings (синхронизируется с атакой)")]
    [SerializeField] private float maxVignetteIntensity = 1.0f;
    [SerializeField] private float baseVignetteIntensity = 0.2f;
    [SerializeField] private float vignetteSmoothness = 1.0f;
    [SerializeField] private Color vignetteColor = Color.black;
    /// <summary>
    /// Multiplied by Time.deltaTime to give the per-frame lerp factor; at 60 fps the default 15
    /// closes about a quarter of the remaining gap each frame.
    /// </summary>
    [SerializeField] private float vignetteFadeSpeed = 15f;

    /// <summary>
    /// Scales the chromaticCurve output, which is evaluated at the darkness level.
    /// </summary>
    [SerializeField] private float maxChromaticIntensity = 0.5f;
    [Header("Darkness Data")]
    private float currentDarkness;
    private float currentAttackProgress;
    private bool isAttackActive;
    private float currentAttackCurveValue; // Значение кривой для текущей атаки

    // Текущие значения
    private float currentVignetteIntensity;
    private float targetVignetteIntensity;

    [Header("FOV Settings")]
    [SerializeField] private float normalFOV = 60f;
    [SerializeField] private float attackFOV = 58f;
    [SerializeField] private float boostFOV = 62f;
    /// <summary>
    /// Per-frame lerp factor multiplier, like vignetteFadeSpeed, so the FOV approaches its target
    /// exponentially rather than at a fixed rate.
    /// </summary>
    [SerializeField] private float fovTransitionSpeed = 2f;

    [Header("Chromatic Aberration Settings")]
    [SerializeField] private AnimationCurve chromaticCurve;

    [Header("Blur (Start) Settings")]
    [SerializeField] private float blurFadeInDuration = 8f; // Время плавного убирания размытия
    [SerializeField] private float startFocalLength = 150f;  // Начальное значение фокусного расстояния (сильное размытие)
    [SerializeField] private float endFocalLength = 1f;      // Конечное значение фокусного расстояния (чётко)
    private bool isBlurring = true; // Идёт ли фаза размытия

    // Post-processing
    private Vignette vignette;
    private ChromaticAberration chromaticAberration;
    private DepthOfField depthOfField;
 
    // FOV
    private float targetFOV;
    private float currentFOV;
    /// <summary>
    /// Handle of the running boost pulse, kept so a new boost can stop the previous one.
    /// </summary>
    private Coroutine boostFOVCoroutine;

    private void Start()
    {
        // References left empty in the inspector are looked up in the scene. The volume overrides
        // and DarknessSystem are null-checked later, and the steps that need them are skipped.
        if (mainCamera == null)
            mainCamera = Camera.main;

        if (postProcessVolume == null)
            postProcessVolume = FindObjectOfType<Volume>();

        if (darknessSystem == null)
            darknessSystem = FindObjectOfType<DarknessSystem>();

        if (campfire == null)
            campfire = FindObjectOfType<Campfire>();

        if (postProcessVolume != null && postProcessVolume.profile != null)
        {
            // TryGet leaves an override null when the profile lacks it; the checks below and each
            // Update step rely on that.
            postProcessVolume.profile.TryGet(out vignette);
            postProcessVolume.profile.TryGet(out chromaticAberration);
            postProcessVolume.profile.TryGet(out depthOfField);

            if (vignette != null)
            {
                // Intensity starts at 0 so the vignette eases in from nothing once Update begins.
                vignette.intensity.value = 0f;
                vignette.smoothness.value = vignetteSmoothness;
                vignette.color.value = vignetteColor;
                Debug.Log("✅ Vignette найден");
            }

            if (chromaticAberration != null)
            {
                chromaticAberration.intensity.value = 0f;
                Debug.Log("✅ Chromatic Aberration найден");
            }

            if (depthOfField != null)
            {
                // Depth of field starts at startFocalLength, the blurred state that FadeOutBlur
                // then lerps down to endFocalLength.
                depthOfField.active = true;
                depthOfField.focusDistance.value = 10f;
                depthOfField.aperture.value = 5.6f;
                depthOfField.focalLength.value = startFocalLength;
                Debug.Log("✅ Depth of Field найден");
            }
        }

        if (darknessSystem != null)
        {
            // These handlers set attack state as soon as an event fires; UpdateDarknessData also
            // polls the same data every frame once blurring ends.
            darknessSystem.OnAttackStart += OnAttackStart;
            darknessSystem.OnAttackUpdate += OnAttackUpdate;
            darknessSystem.OnAttackRepelled += OnAttackRepelled;
            darknessSystem.OnAttackComplete += OnAttackComplete;
        }

        if (campfire != null)
            campfire.OnBoostPerformedEvent += OnBoostPerformed;

        // Запускаем плавное убирание размытия
        StartCoroutine(FadeOutBlur());
        
        // FOV and vignette start at rest, so the first frames after the blur ease from these
        // values.
        targetFOV = normalFOV;
        currentFOV = normalFOV;
        currentVignetteIntensity = 0f;
        // UpdateVignette recomputes the target each frame before it eases toward it.
        targetVignetteIntensity = baseVignetteIntensity;
    }

    /// <summary>
    /// Update is gated on isBlurring, so if depthOfField is missing this clears isBlurring at once
    /// and the per-frame effects run without the blur phase.
    /// </summary>
    private IEnumerator FadeOutBlur()
    {
        if (depthOfField == null)
        {
            isBlurring = false;
            yield break;
        }

        isBlurring = true; // Начинаем с размытия
        
        float elapsed = 0f;
        float startLength = startFocalLength;
        float endLength = endFocalLength;
        
        // If blurFadeInDuration is 0 or less, the loop is skipped and the end value below is set
        // at once.
        while (elapsed < blurFadeInDuration)
        {
            elapsed += Time.deltaTime;
            // Example with the defaults: after 4 of 8 seconds t is 0.5, SmoothStep keeps 0.5, and
            // the focal length is Lerp(150, 1, 0.5) = 75.5. SmoothStep clamps t, so an
            // overshooting last frame lands at 1.
            float t = elapsed / blurFadeInDuration;
            
            // Плавная интерполяция (ease out)
            t = Mathf.SmoothStep(0f, 1f, t);
            float currentLength = Mathf.Lerp(startLength, endLength, t);
            
            depthOfField.focalLength.value = currentLength;
            
            yield return null;
        }
        
        // Гарантируем финальное значение
        depthOfField.focalLength.value = endFocalLength;
        // Clearing this flag is what lets Update start driving the other effects.
        isBlurring = false; // Размытие окончательно исчезло
        
        Debug.Log($"✨ Размытие убрано за {blurFadeInDuration} сек");
    }

    private void Update()
    {
        // Во время фазы размытия ничего не обновляем
        if (isBlurring)
            return;
            
        // Darkness data is refreshed first because the three effect steps below read it in the
        // same frame.
        UpdateDarknessData();
        UpdateVignette();
        UpdateChromaticAberration();
        UpdateFOV();
    }

    private void UpdateDarknessData()
    {
        if (darknessSystem != null)
        {
            // These reads overwrite whatever the attack event handlers set since the last frame.
            currentDarkness = darknessSystem.GetDarknessLevel();
            currentAttackProgress = darknessSystem.GetCurrentAttackProgress();
            isAttackActive = darknessSystem.isAttacking;
            
            // Получаем значение кривой из DarknessSystem
            currentAttackCurveValue = darknessSystem.GetAttackCurveValue(currentAttackProgress);
        }
    }

    private void UpdateVignette()
    {
        if (vignette == null)
            return;

        // Синхронизируем с кривой атаки
        if (isAttackActive)
        {
            // В начале атаки - кривая ближе к 1 (прозрачные края)
            // В конце атаки - кривая ближе к 0 (полная виньетка)
            float vignetteProgress = 1f - currentAttackCurveValue;
            // Example: a curve value of 0.25 gives progress 0.75 and a target of Lerp(0.2, 1.0,
            // 0.75) = 0.8 with the defaults.
            targetVignetteIntensity = Mathf.Lerp(baseVignetteIntensity, maxVignetteIntensity, vignetteProgress);
        }
        else
        {
            targetVignetteIntensity = baseVignetteIntensity;
        }

        // Exponential easing: each frame closes Time.deltaTime * vignetteFadeSpeed of the gap.
        // Lerp clamps that factor, so it closes the full gap once the product reaches 1.
        currentVignetteIntensity = Mathf.Lerp(currentVignetteIntensity, targetVignetteIntensity, Time.deltaTime * vignetteFadeSpeed);
        vignette.intensity.value = currentVignetteIntensity;
    }

    private void UpdateChromaticAberration()
    {
        if (chromaticAberration == null) return;
        // Without DarknessSystem, currentDarkness is never refreshed, so the effect is left as set
        // in Start.
        if (darknessSystem == null) return;

        // Example: darkness 0.6 with a curve output of 0.8 gives an intensity of 0.8 * 0.5 = 0.4.
        float curveValue = chromaticCurve.Evaluate(currentDarkness) * maxChromaticIntensity;
        chromaticAberration.intensity.value = curveValue;
    }

    private void UpdateFOV()
    {
        // The field keeps the latest target, so BoostFOVEffect can return to it.
        targetFOV = normalFOV;
        
        // A curve value of 1 gives attackFOV and 0 gives normalFOV; for example, 0.5 gives 59 with
        // the defaults. With DarknessSystem's fallback 1-to-0 curve, the FOV starts near 58 and
        // drifts back toward 60 as the attack runs.
        if (isAttackActive)
        {
            // В начале атаки - FOV находится в середине (от 60 до 58)
            // В конце атаки - FOV до 58 (фиксированное значение)
            targetFOV = Mathf.Lerp(normalFOV, attackFOV, currentAttackCurveValue);
        }
        
        // Like the vignette, the FOV eases by Time.deltaTime * fovTransitionSpeed per frame.
        currentFOV = Mathf.Lerp(currentFOV, targetFOV, Time.deltaTime * fovTransitionSpeed);
        mainCamera.fieldOfView = currentFOV;
    }

    public void OnBoostPerformed()
    {
        // Stopping the previous pulse first keeps two boost coroutines from writing the camera at
        // the same time.
        if (boostFOVCoroutine != null)
            StopCoroutine(boostFOVCoroutine);
        
        boostFOVCoroutine = StartCoroutine(BoostFOVEffect());
    }

    private IEnumerator BoostFOVEffect()
    {
        // The first half widens from the current FOV to boostFOV over 0.3 s. The second half
        // narrows to targetFOV, which UpdateFOV keeps refreshing, so the pulse returns to the live
        // target. Lerp clamps t, so an overshooting frame lands exactly on the end value.
        float startFOV = currentFOV;
        float elapsed = 0f;
        float boostDuration = 0.3f;
        
        while (elapsed < boostDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / boostDuration;
            currentFOV = Mathf.Lerp(startFOV, boostFOV, t);
            mainCamera.fieldOfView = currentFOV;
            yield return null;
        }
        
        elapsed = 0f;
        while (elapsed < boostDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / boostDuration;
            currentFOV = Mathf.Lerp(boostFOV, targetFOV, t);
            mainCamera.fieldOfView = currentFOV;
            yield return null;
        }
    }

    /// <summary>
    /// The duration argument is not used; progress is read from DarknessSystem instead.
    /// </summary>
    private void OnAttackStart(float duration)
    {
        isAttackActive = true;
        currentAttackProgress = 0f;
        Debug.Log("🎥 Атака началась");
    }

    private void OnAttackUpdate(float progress)
    {
        currentAttackProgress = progress;
    }

    private void OnAttackRepelled()
    {
        isAttackActive = false;
        currentAttackProgress = 0f;
        // Resetting the target lets the vignette start easing back right away; UpdateVignette sets
        // the same target on its next frame because the attack is no longer active.
        targetVignetteIntensity = baseVignetteIntensity;
        Debug.Log("🎥 Атака отражена, виньетка исчезает");
    }

    private void OnAttackComplete()
    {
        isAttackActive = false;
        currentAttackProgress = 0f;
        targetVignetteIntensity = baseVignetteIntensity;
        Debug.Log("🎥 Атака завершена");
    }
}
