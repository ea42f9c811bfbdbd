/*
 * Tracks a campfire's fuel and drives its light and flame particles from that fuel. Awake sets
 * fuel from startFuel and subscribes to the day/night events, which only flip isNight. Update
 * burns fuel at nightBurnRate while isNight is set. In daytime it adds gathered wood on a timer
 * that depends on woodWorkers, which GameManager sets through SetWoodWorkers. The boost input
 * spends fuelCost and starts a short timer. Each frame UpdateVisuals combines that timer with a
 * looping flicker and an end-of-fuel fade into one intensity, which it applies to the light and to
 * all the particle systems.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class Campfire : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private DayNightCycle dayNightCycle;
    
    [Header("Fuel")]
    [SerializeField] public float maxFuel = 500f;
    /// <summary>
    /// GameManager reads this directly to fill the wood bar. Every write in this class keeps it at
    /// zero or above, and gathering never pushes it past maxFuel.
    /// </summary>
    public float currentFuel;
    [SerializeField] public float startFuel = 160f; // начальное топливо
    [SerializeField] private float fuelCost = 10f; // стоимость вспышки
    
    [Header("Wood Gathering")]
    [SerializeField] private float baseGatherRate = 0.5f; // базовая скорость сбора дров (0.5 = 1дров/2сек)
    [SerializeField] private float nightBurnRate = 1f;    // скорость сжигания ночью (1дров/сек)

    /// <summary>
    /// Changed here by SetWoodWorkers. Each worker shortens the daytime gather interval, so 4
    /// workers give one addition every 0.25 s.
    /// </summary>
    internal int woodWorkers;
    private float gatherTimer; // таймер для сбора дров
    
    [Header("Burn Rate")]
    [SerializeField] private float dayBurnRate = 0f; // днём не сгорает
    /// <summary>
    /// Sampled once in Awake, then updated by OnDayStart and OnNightStart. It gates fuel burn, the
    /// boost and the fade.
    /// </summary>
    internal bool isNight;
    
     [Header("Яркость")]
    [SerializeField] private float baseIntensity = 100f;         // базовая интенсивность
    [SerializeField] private float boostMultiplier = 5f;         // множитель вспышки
    
    [Header("Визуальная вспышка")]
    [SerializeField] private AnimationCurve boostVisualCurve;    // кривая вспышки огня
    [SerializeField] private float boostVisualDuration = 0.5f;   // длительность вспышки (сек)
    /// <summary>
    /// Counts down from boostVisualDuration after each boost; while it is positive the flash curve
    /// is still playing.
    /// </summary>
    private float boostVisualTimer;
    private float currentBoostCurveValue;
    
    [Header("Фликер")]
    [SerializeField] private AnimationCurve flickerCurve;        // кривая мерцания
    [SerializeField] private float flickerLoopDuration = 15f;    // длительность цикла мерцания (сек)
    /// <summary>
    /// Position within the flicker loop in seconds, wrapped back into 0..flickerLoopDuration.
    /// </summary>
    private float flickerTimer;
    private float currentFlickerValue = 1f;
    
    [Header("Угасание")]
    [SerializeField] private AnimationCurve fadeCurve;           // кривая угасания
    [SerializeField] private float fadeStartSeconds = 10f;       // за сколько секунд до конца костра начинать затихать (сек)
    /// <summary>
    /// Multiplies the light intensity: 1 is a full fire, 0 is an extinguished one.
    /// </summary>
    private float currentFadeFactor = 1f;
    
    [Header("Визуальные компоненты")]
    [SerializeField] private Light fireLight;
    [SerializeField] private ParticleSystem fireParticles;
    [SerializeField] private ParticleSystem fireParticlesSecond;
    [SerializeField] private ParticleSystem fireParticlesThird;
    [SerializeField] private ParticleSystem boostParticles;
    
    [Header("Input System")]
    [SerializeField] private InputActionReference boostAction;
    
    [Header("SoundManager")]
    [SerializeField] private SoundManager soundManager;
    
    /// <summary>
    /// Set by each accepted boost and cleared by UpdateVisuals once the flash timer has run out.
    /// </summary>
    private bool isBoostActive;
    
    public event System.Action OnBoostPerformedEvent;
    /// <summary>
    /// True only while a flash is running, fuel remains and it is night, so callers never see a
    /// boost on a dead or daytime fire.
    /// </summary>
    public bool IsBoostActive => isBoostActive && currentFuel > 0 && isNight;
    
    void Awake()
    {
        currentFuel = startFuel;
        // Runs before anything reads the curves, so UpdateVisuals can call Evaluate on each of
        // them without null checks.
        ValidateCurves();
        
        if (dayNightCycle == null)
        {
            // Falls back to a scene search when no reference is assigned. Without either, isNight
            // stays false and the fire never burns fuel.
            dayNightCycle = FindObjectOfType<DayNightCycle>();
        }
        
        if (dayNightCycle != null)
        {
            dayNightCycle.OnDayStart += OnDayStart;
            dayNightCycle.OnNightStart += OnNightStart;
            // The events only report changes, so the current state is read once here to start in
            // the right phase.
            isNight = dayNightCycle.IsNight;
        }
        
        if (fireLight != null)
        {
            fireLight.enabled = true;
        }
        
        if (fireParticles != null && !fireParticles.isPlaying)
        {
            fireParticles.Play();
        }
    }
    
    private void OnDayStart()
    {
        isNight = false;
        Debug.Log("🔥 День - костёр не тратит топливо");
    }
    
    private void OnNightStart()
    {
        isNight = true;
        Debug.Log("🔥 Ночь - костёр тратит топливо");
    }
    
    /// <summary>
    /// Replaces any unassigned or empty curve with a default. The boost curve falls from 1 to 0.
    /// The flicker curve starts and ends at 1, so its loop has no jump. The fade curve falls
    /// linearly from 1 to 0.
    /// </summary>
    private void ValidateCurves()
    {
        if (boostVisualCurve == null || boostVisualCurve.keys.Length == 0)
        {
            boostVisualCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);
        }
        
        if (flickerCurve == null || flickerCurve.keys.Length == 0)
        {
            flickerCurve = new AnimationCurve();
            flickerCurve.AddKey(0, 1);
            flickerCurve.AddKey(0.1f, 0.85f);
            flickerCurve.AddKey(0.25f, 1.1f);
            flickerCurve.AddKey(0.4f, 0.92f);
            flickerCurve.AddKey(0.55f, 1.05f);
            flickerCurve.AddKey(0.7f, 0.88f);
            flickerCurve.AddKey(0.85f, 1.08f);
            flickerCurve.AddKey(1, 1);
        }
        
        if (fadeCurve == null || fadeCurve.keys.Length == 0)
        {
            fadeCurve = AnimationCurve.Linear(0, 1, 1, 0);
        }
    }
    
    void OnEnable()
    {
        if (boostAction != null)
        {
            boostAction.action.performed += OnBoostPerformed;
            boostAction.action.Enable();
        }
    }
    
    void OnDisable()
    {
        if (boostAction != null)
        {
            boostAction.action.performed -= OnBoostPerformed;
            // Pairs with the subscription in OnEnable, so re-enabling the component does not add a
            // second handler.
            boostAction.action.Disable();
        }
    }
    
    private void OnBoostPerformed(InputAction.CallbackContext context)
    {
        if (!isNight)
        {
            Debug.Log("❌ Днём нельзя использовать вспышку!");
            return;
        }
        
        if (currentFuel <= 0)
        {
            Debug.Log("❌ Нет топлива для вспышки!");
            return;
        }
        
        // Fuel is floored at zero rather than the boost being refused. With 3 fuel and a cost of
        // 10 the boost still happens and leaves 0, and the next UpdateVisuals then treats the fire
        // as out.
        currentFuel = Mathf.Max(0, currentFuel - fuelCost);
        
        // Визуальная вспышка огня
        boostVisualTimer = boostVisualDuration;
        // Together with the timer set just above, a second boost during a flash restarts the curve
        // from its beginning.
        isBoostActive = true;
        
        // Запускаем вспышку частиц
        if (boostParticles != null)
        {
            boostParticles.Play();
        }
        
        // Играем звуки вспышки
        if (soundManager != null)
        {
            soundManager.PlayBoostSound();
            soundManager.PlayFireFlashSound();
        }
        
        // Fires after fuel is spent, so listeners see the reduced currentFuel.
        OnBoostPerformedEvent?.Invoke();
        
        Debug.Log($"✨ ВСПЫШКА! Буст огня активирован. Топлива: {currentFuel:F1}/{maxFuel}");
    }
    
    void Update()
    {
        // Обновляем визуал огня
        UpdateVisuals();
        
        // Если топлива нет — огонь гаснет
        if (currentFuel <= 0)
        {
            // With no fuel, neither night burning nor daytime gathering runs, so fuel stays at
            // zero until something else adds to it. UpdateVisuals has already run above, which
            // lets the light and particles switch off.
            return;
        }
        
        // НОЧЬ: костёр обязательно тратит топливо (независимо от сбора)
        if (isNight)
        {
            // Scaling by frame time makes the rate per second: at rate 1, a 60 fps frame removes
            // about 0.017 fuel.
            float burnAmount = nightBurnRate * Time.deltaTime;
            currentFuel = Mathf.Max(0, currentFuel - burnAmount);
        }
        else if (!isNight && woodWorkers > 0 && currentFuel < maxFuel)
        {
            gatherTimer += Time.deltaTime;
            
            // интервал между добавлениями = 1 / число лесорубов
            float interval = 1f / woodWorkers;
            
            // At most one addition happens per frame, and the timer resets to 0 instead of
            // subtracting the interval, so any overshoot is dropped. With 4 workers the interval
            // is 0.25 s, giving at most about 0.5 × 4 = 2 fuel per second.
            if (gatherTimer >= interval)
            {
                gatherTimer = 0f;
                float toAdd = baseGatherRate;
                
                currentFuel = Mathf.Min(maxFuel, currentFuel + toAdd);
                Debug.Log($"🌲 Собрано {toAdd} дров. Всего: {currentFuel:F1}/{maxFuel}");
            }
        }
    }
    
    /// <summary>
    /// Computes one intensity per frame from the boost, flicker and fade factors and applies it to
    /// the light and all three flame systems. It also sizes the particles by fuel fraction and
    /// clears the boost flag once the flash is over.
    /// </summary>
    private void UpdateVisuals()
    {
        bool isCampfireOut = currentFuel <= 0;
        
        // Таймер вспышки огня
        if (boostVisualTimer > 0 && !isCampfireOut)
        {
            boostVisualTimer -= Time.deltaTime;
            // Progress runs from 0 to 1 as the timer counts down: a duration of 0.5 with 0.4 left
            // gives 0.2. While the fire is out, the timer does not count down.
            float progress = 1f - (boostVisualTimer / boostVisualDuration);
            currentBoostCurveValue = boostVisualCurve.Evaluate(progress);
        }
        else
        {
            currentBoostCurveValue = 0;
        }
        
        // Фликер (мерцание)
        flickerTimer += Time.deltaTime;
        if (flickerTimer >= flickerLoopDuration)
        {
            // Subtracting keeps the remainder so the loop stays continuous: 15.02 s in a 15 s loop
            // becomes 0.02.
            flickerTimer -= flickerLoopDuration;
        }
        currentFlickerValue = flickerCurve.Evaluate(flickerTimer / flickerLoopDuration);
        
        // Угасание (только ночью, когда огонь может затухнуть)
        if (!isCampfireOut && isNight)
        {
            // Время до полного затухания
            float secondsUntilOut = currentFuel / nightBurnRate;
            
            // Seconds left at the current burn rate. For example, 5 fuel at rate 1 gives 5 s;
            // inside a 10 s window that yields fadeProgress 0.5, which the default linear curve
            // turns into a factor of 0.5.
            if (secondsUntilOut <= fadeStartSeconds)
            {
                // Начинаем угасание
                float fadeProgress = 1f - (secondsUntilOut / fadeStartSeconds);
                fadeProgress = Mathf.Clamp01(fadeProgress);
                currentFadeFactor = fadeCurve.Evaluate(fadeProgress);
            }
            else
            {
                currentFadeFactor = 1f;
            }
        }
        else if (!isCampfireOut && !isNight)
        {
            // Днём огонь всегда полный
            currentFadeFactor = 1f;
        }
        else
        {
            currentFadeFactor = 0f;
        }
        
        // Расчёт финальной интенсивности
        float finalIntensity = 0f;
        if (!isCampfireOut)
        {
            // The boost adds up to (boostMultiplier − 1) times the base. With base 100, multiplier
            // 5 and a curve value of 1 the result is 500, and a flicker value of 0.85 brings it to
            // 425.
            finalIntensity = (baseIntensity + (currentBoostCurveValue * (boostMultiplier - 1f) * baseIntensity))
                             * currentFadeFactor * currentFlickerValue;
        }
        
        // Применяем свет
        if (fireLight != null)
        {
            fireLight.intensity = finalIntensity;
            // Below the threshold the light is switched off instead of being left at a near-zero
            // intensity.
            fireLight.enabled = finalIntensity > 0.01f;
        }
        
        // Применяем размер частиц основного костра
        if (fireParticles != null)
        {
            // Play and Stop are called only when the state changes, so a running system isn't
            // restarted every frame.
            if (finalIntensity > 0.001f && !fireParticles.isPlaying)
            {
                fireParticles.Play();
            }
            else if (finalIntensity <= 0.001f && fireParticles.isPlaying)
            {
                fireParticles.Stop();
            }
            
            var main = fireParticles.main;
            float fuelPercent = currentFuel / maxFuel;
            // Size follows fuel, not intensity: 250 of 500 gives 0.5 and a start size of 3.85.
            // Mathf.Lerp clamps the fraction, so fuel above maxFuel still caps the size at 6.5.
            main.startSize = Mathf.Lerp(1.2f, 6.5f, fuelPercent);
        }

        // Применяем размер частиц второго костра
        if (fireParticlesSecond != null)
        {
            if (finalIntensity > 0.001f && !fireParticlesSecond.isPlaying)
            {
                fireParticlesSecond.Play();
            }
            else if (finalIntensity <= 0.001f && fireParticlesSecond.isPlaying)
            {
                fireParticlesSecond.Stop();
            }
            
            var main = fireParticlesSecond.main;
            float fuelPercent = currentFuel / maxFuel;
            // Same as the first system, but with a larger minimum size of 1.5.
            main.startSize = Mathf.Lerp(1.5f, 6.5f, fuelPercent);
        }

        // Применяем размер частиц третьего костра
        if (fireParticlesThird != null)
        {
            if (finalIntensity > 0.001f && !fireParticlesThird.isPlaying)
            {
                fireParticlesThird.Play();
            }
            else if (finalIntensity <= 0.001f && fireParticlesThird.isPlaying)
            {
                fireParticlesThird.Stop();
            }
            
            var main = fireParticlesThird.main;
            float fuelPercent = currentFuel / maxFuel;
            main.startSize = Mathf.Lerp(1.5f, 6.5f, fuelPercent);
        }
        
        // Сбрасываем флаг буста после окончания эффекта
        if (isBoostActive && boostVisualTimer <= 0)
        {
            // If the fire goes out mid-flash, the timer stops counting and this flag stays set;
            // the fuel check in IsBoostActive hides it.
            isBoostActive = false;
        }
    }
    
    /// <summary>
    /// Stores the count and restarts the gather timer, so every change waits one full new interval
    /// before the next addition. The log shows the per-second rate, for example 0.5 × 4 = 2.0.
    /// </summary>
    public void SetWoodWorkers(int count)
    {
        woodWorkers = count;
        gatherTimer = 0f;
        Debug.Log($"🌲 Лесорубов: {woodWorkers}, скорость сбора: {baseGatherRate * woodWorkers:F1}/сек");
    }
}
