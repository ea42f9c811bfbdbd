/*
 * Runs an endless night/day loop on a directional light. A timer counted in Update ends each
 * phase, and StartDay or StartNight then fades the light through the TransitionLight coroutine
 * before flipping isNight and raising the events. The timer stays frozen during a fade, and the
 * callback passed to TransitionLight resets it and clears isTransitioning. Phase lengths come from
 * UpdateDurations, which maps darknessLevel through darknessCurve, and are recomputed at Start and
 * on every SetDarknessLevel call.
 */
using UnityEngine;
using System.Collections;

public class DayNightCycle : MonoBehaviour
{
    [Header("Time Settings")]
    [SerializeField] private float baseDayDuration = 60f;
    [SerializeField] private float baseNightDuration = 60f;

    [Header("Darkness Influence Curve")]
    [Tooltip("X = уровень тьмы (0..1), Y = множитель смещения (0..1)")]
    [SerializeField] private AnimationCurve darknessCurve;

    [Header("Light Settings")]
    [SerializeField] private Light directionalLight;
    [SerializeField] private float transitionDuration = 5f;
    [SerializeField] private float dayIntensity = 1f;
    [SerializeField] private float nightIntensity = 0.005f;

    [Header("Current State")]
    [SerializeField] private bool isNight = true;
    private bool isTransitioning = false;
    private float timeInCurrentState = 0f;

    // Текущие значения (рассчитанные)
    private float currentDayDuration;
    private float currentNightDuration;
    private float darknessLevel = 0f;

    // --- Публичные свойства и события ---
    public bool IsNight => isNight;
    public bool IsDay => !isNight;
    public float DarknessLevel => darknessLevel;

    public event System.Action OnDayStart;
    public event System.Action OnNightStart;
    public event System.Action OnTransitionStart;
    public event System.Action OnTransitionEnd;

    private void Start()
    {
        // Получаем компонент с того же объекта
        if (directionalLight == null)
        {
            directionalLight = GetComponent<Light>();
        }

        if (directionalLight == null)
        {
            Debug.LogError("DayNightCycle: No Light assigned!");
            return;
        }

        ValidateCurve();
        UpdateDurations();

        // This value is overwritten straight away: StartNight either sets the night intensity
        // directly or starts a fade whose first step already writes a lerped value.
        directionalLight.intensity = dayIntensity;
        StartNight();
    }

    /// <summary>
    /// Проверяет кривую, если она пуста, создаёт плавную кривую по умолчанию
    /// </summary>
    private void ValidateCurve()
    {
        // A missing or keyless curve becomes an identity line, so Evaluate returns the darkness
        // level unchanged.
        if (darknessCurve == null || darknessCurve.keys.Length == 0)
        {
            // Кривая по умолчанию: плавно нарастает от 0 до 1
            darknessCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        }
    }

    /// <summary>
    /// Использует кривую для расчёта длительности дня и ночи
    /// </summary>
    private void UpdateDurations()
    {
        // Получаем значение кривой для текущего уровня тьмы
        float curveValue = darknessCurve.Evaluate(darknessLevel);
        
        // Example with 60 s bases: curve value 0.5 gives 60×0.5 = 30 s of day and 60×1.5 = 90 s of
        // night. At 1.0 day drops to 0 and is raised to the 0.01 floor below, while night doubles
        // to 120 s.
        currentDayDuration = baseDayDuration * (1f - curveValue);
        currentNightDuration = baseNightDuration * (1f + curveValue);

        // Защита от нуля или отрицательных значений
        currentDayDuration = Mathf.Max(0.01f, currentDayDuration);
        currentNightDuration = Mathf.Max(0.01f, currentNightDuration);

        Debug.Log($"🌑 Тьма: {darknessLevel:P0} | Кривая: {curveValue:F2} | День: {currentDayDuration:F1}s | Ночь: {currentNightDuration:F1}s");
    }

    private void Update()
    {
        if (directionalLight == null) return;
        // The phase timer is paused for the whole fade and restarts from zero in the completion
        // callback, so fade time belongs to neither phase.
        if (isTransitioning) return;

        timeInCurrentState += Time.deltaTime;

        float currentDuration = isNight ? currentNightDuration : currentDayDuration;

        // If SetDarknessLevel shortened the current phase below the time already spent, this
        // switch fires on the next frame.
        if (timeInCurrentState >= currentDuration)
        {
            if (isNight)
                StartDay();
            else
                StartNight();
        }
    }

    private void StartDay()
    {
        if (isTransitioning) return;
        
        // isNight flips only in the completion callback, so IsNight still reports night for the
        // whole fade into day.
        if (isNight)
        {
            OnTransitionStart?.Invoke();
            // StartCoroutine runs TransitionLight up to its first yield right away, which sets
            // isTransitioning before this method returns, so the guard above and Update block a
            // second start.
            StartCoroutine(TransitionLight(nightIntensity, dayIntensity, () =>
            {
                isNight = false;
                isTransitioning = false;
                timeInCurrentState = 0f;

                OnDayStart?.Invoke();
                OnTransitionEnd?.Invoke();
                
                Debug.Log("☀️ Наступил день");
            }));
        }
        else
        {
            // Уже день, просто сбрасываем состояние
            isNight = false;
            isTransitioning = false;
            timeInCurrentState = 0f;
            
            if (directionalLight != null)
            {
                directionalLight.intensity = dayIntensity;
            }
            
            // This branch changes intensity instantly and raises OnDayStart without
            // OnTransitionStart or OnTransitionEnd.
            OnDayStart?.Invoke();
        }
    }

    private void StartNight()
    {
        if (isTransitioning) return;
        
        if (!isNight)
        {
            OnTransitionStart?.Invoke();
            StartCoroutine(TransitionLight(dayIntensity, nightIntensity, () =>
            {
                isNight = true;
                isTransitioning = false;
                timeInCurrentState = 0f;

                OnNightStart?.Invoke();
                OnTransitionEnd?.Invoke();
                
                Debug.Log("🌙 Наступила ночь");
            }));
        }
        else
        {
            // Уже ночь, просто сбрасываем состояние
            isNight = true;
            isTransitioning = false;
            timeInCurrentState = 0f;
            
            if (directionalLight != null)
            {
                directionalLight.intensity = nightIntensity;
            }
            
            // Start reaches this branch when isNight is already true, so the first night raises
            // only OnNightStart.
            OnNightStart?.Invoke();
        }
    }

    private IEnumerator TransitionLight(float fromIntensity, float toIntensity, System.Action onComplete)
    {
        isTransitioning = true;
        float elapsed = 0f;

        // If transitionDuration is 0 or below, the loop is skipped, the target intensity is set
        // and onComplete runs before StartCoroutine returns.
        while (elapsed < transitionDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / transitionDuration;

            // Плавная интерполяция с SmoothStep
            t = Mathf.SmoothStep(0f, 1f, t);

            if (directionalLight != null)
            {
                // SmoothStep clamps t, so the last frame's overshoot past transitionDuration still
                // lands exactly on toIntensity. Scaled deltaTime means the fade stalls while
                // timeScale is 0.
                directionalLight.intensity = Mathf.Lerp(fromIntensity, toIntensity, t);
            }

            yield return null;
        }

        if (directionalLight != null)
        {
            directionalLight.intensity = toIntensity;
        }

        // The callback owns the state change: it flips isNight, clears isTransitioning, resets the
        // timer and then raises the events.
        onComplete?.Invoke();
    }

    // --- Публичные методы ---

    /// <summary>
    /// Установить уровень тьмы из 0 до 1
    /// </summary>
    public void SetDarknessLevel(float level)
    {
        // Out-of-range input is clamped, for example 1.4 becomes 1. The new durations apply to the
        // running phase at once, because Update reads them every frame.
        darknessLevel = Mathf.Clamp01(level);
        UpdateDurations();
    }

    /// <summary>
    /// Принудительно перейти к дню
    /// </summary>
    public void ForceDay()
    {
        // This acts only from a settled night; during a fade or by day the call does nothing. It
        // skips the remaining timer and begins the normal fade into day. StopAllCoroutines halts
        // every coroutine this component started.
        if (isNight && !isTransitioning)
        {
            StopAllCoroutines();
            StartDay();
        }
    }

    /// <summary>
    /// Принудительно перейти к ночи
    /// </summary>
    public void ForceNight()
    {
        if (!isNight && !isTransitioning)
        {
            StopAllCoroutines();
            StartNight();
        }
    }

    /// <summary>
    /// Получить оставшееся время текущего состояния
    /// </summary>
    public float GetRemainingTime()
    {
        // While a fade runs the timer is frozen, so this value stays put until the new phase
        // resets it.
        float currentDuration = isNight ? currentNightDuration : currentDayDuration;
        return Mathf.Max(0f, currentDuration - timeInCurrentState);
    }
}
