/*
 * Models a darkness level that rises over time and, at night, drives repeated attacks paced by
 * that level. Each frame, Update grows darkness and pushes it to DayNightCycle. Then, only at
 * night and outside a day/night transition, it either counts down the cooldown or advances the
 * running attack. An attack ends when a Campfire boost repels it, or when it reaches full
 * progress, which removes every villager and sets darkness to the maximum. Nightfall also settles
 * sacrifices queued through SetSacrificeCount, lowering darkness for each villager removed. Events
 * report attack start, progress, repel and completion to listeners such as the camera.
 */
using UnityEngine;
using System.Collections;

public class DarknessSystem : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private GameManager gameManager;
    [SerializeField] private DayNightCycle dayNightCycle;
    [SerializeField] private Campfire campfire;

    [SerializeField] private Transform attackVisual;

    // Параметры уровня тьмы
    [Header("Darkness Level")]
    [SerializeField] private float startingDarkness = 0.15f;
    /// <summary>
    /// Darkness added per second. At the default rate, going from the starting 0.15 to the maximum
    /// takes (1 - 0.15) / 0.004 = 212.5 s.
    /// </summary>
    [SerializeField] private float darknessGrowthRate = 0.004f;
    /// <summary>
    /// Added to darknessGrowthRate on each AddDarknessGrowthRate call; for example, 0.004 becomes
    /// 0.0045.
    /// </summary>
    [SerializeField] private float darknessPowerGrowthRate = 0.0005f;

    private float baseDarknessGrowthRate;
    private float currentDarkness;
    /// <summary>
    /// Upper bound of darkness. Reaching it sends Update into its game-over branch and blocks new
    /// attacks.
    /// </summary>
    private float maxDarkness = 1f;

    [Header("Sacrifice")]
    [SerializeField] private float darknessReductionPerSacrifice = 0.05f;
    /// <summary>
    /// Set by SetSacrificeCount and consumed at the next nightfall by PerformSacrifice.
    /// </summary>
    private int pendingSacrificeCount = 0;
    private bool sacrificePerformed = false;
    
    public event System.Action OnSacrificeReset;

    [Header("Attack Settings")]
    [SerializeField] private float maxAttackCooldown = 5f;
    [SerializeField] private float minAttackCooldown = 0.5f;
    [SerializeField] private float maxAttackDuration = 8f;
    [SerializeField] private float minAttackDuration = 3f;
    
    [Header("Attack Curve")]
    [SerializeField] private AnimationCurve attackCurve;

    [Header("Boost from Fire")]
    [SerializeField] private float boostRepelStrength = 1f;

    [Header("SoundManager")]
    [SerializeField] private SoundManager soundManager;

    private float currentAttackCooldown;
    private float currentAttackDuration;
    private float attackTimer = 0f;
    private float cooldownTimer = 0f;
    /// <summary>
    /// X scale of attackVisual, read in Start. Every reset restores a uniform scale of this value.
    /// </summary>
    private float originalVisualScale = 1f;
    
    /// <summary>
    /// Internal so CameraController can read it directly.
    /// </summary>
    internal bool isAttacking = false;
    private bool isNight = false;
    private bool isTransitioning = false;

    public event System.Action<float> OnAttackStart;
    public event System.Action<float> OnAttackUpdate;
    public event System.Action OnAttackRepelled;
    public event System.Action OnAttackComplete;

    // Корутина для плавного сброса атаки
    private Coroutine resetAttackCoroutine;

    public float GetCurrentAttackProgress()
    {
        if (!isAttacking)
            return 0f;
        // Clamped to 0..1, so callers get 1 on a final frame that overshoots; UpdateAttack itself
        // works with the unclamped ratio.
        return Mathf.Clamp01(attackTimer / currentAttackDuration);
    }
    
    public float GetAttackCurveValue(float t)
    {
        // Without a curve, the input is returned as is and unclamped; with one, t is clamped
        // before evaluation.
        if (attackCurve == null)
            return t;
        return attackCurve.Evaluate(Mathf.Clamp01(t));
    }

    private void Start()
    {
        if (gameManager == null)
            gameManager = FindObjectOfType<GameManager>();

        if (dayNightCycle == null)
            dayNightCycle = FindObjectOfType<DayNightCycle>();

        if (campfire == null)
            campfire = FindObjectOfType<Campfire>();

        if (dayNightCycle != null)
        {
            dayNightCycle.OnNightStart += OnNightStart;
            dayNightCycle.OnDayStart += OnDayStart;
            dayNightCycle.OnTransitionStart += OnTransitionStart;
            dayNightCycle.OnTransitionEnd += OnTransitionEnd;
            
            // Reading the cycle's current phase here lets a scene that begins at night attack
            // without waiting for OnNightStart.
            isNight = dayNightCycle.IsNight;
        }

        baseDarknessGrowthRate = darknessGrowthRate;
        // Clamped so an out-of-range inspector value still starts within 0..1; later growth clamps
        // only at the top.
        currentDarkness = Mathf.Clamp01(startingDarkness);
        
        // Синхронизируем начальное значение с DayNightCycle
        if (dayNightCycle != null)
        {
            dayNightCycle.SetDarknessLevel(currentDarkness);
        }
        
        if (attackVisual != null)
        {
            originalVisualScale = attackVisual.localScale.x;
        }

        ValidateCurve();
        // ValidateCurve runs before any attack can sample the curve, and UpdateAttackParams
        // derives the first cooldown and duration.
        UpdateAttackParams();
    }

    private void ValidateCurve()
    {
        if (attackCurve == null || attackCurve.keys.Length == 0)
        {
            attackCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
        }
    }

    private void UpdateAttackParams()
    {
        float t = currentDarkness;
        // Example: darkness 0.5 gives a cooldown of Lerp(5, 0.5, 0.5) = 2.75 s and a duration of
        // Lerp(8, 3, 0.5) = 5.5 s. Lerp clamps t, so darkness outside 0..1 uses the end values.
        currentAttackCooldown = Mathf.Lerp(maxAttackCooldown, minAttackCooldown, t);
        currentAttackDuration = Mathf.Lerp(maxAttackDuration, minAttackDuration, t);
    }

    private void OnTransitionStart()
    {
        // While this flag is set, Update skips attacks and the cooldown; only darkness growth
        // continues.
        isTransitioning = true;
        
        // Если атака активна, запускаем корутину для плавного сброса
        if (isAttacking)
        {
            // A reset already running is replaced, so only one coroutine animates the visual.
            if (resetAttackCoroutine != null)
                StopCoroutine(resetAttackCoroutine);
            resetAttackCoroutine = StartCoroutine(SmoothResetAttack());
        }
        Debug.Log("🌓 Смена времени суток - атаки тьмы приостановлены");
    }

    private void OnTransitionEnd()
    {
        isTransitioning = false;
        Debug.Log("🌓 Смена времени суток завершена");
    }

    private IEnumerator SmoothResetAttack()
    {
        if (attackVisual == null)
            yield break;
            
        // Eases the visual back to its original scale over 0.5 s and clears the attack state only
        // at the end. Update's transition check keeps UpdateAttack from touching the visual
        // meanwhile, and no attack event is raised.
        float startScale = attackVisual.localScale.x;
        float targetScale = originalVisualScale;
        float elapsed = 0f;
        float resetDuration = 0.5f; // Время плавного сброса визуала
        
        while (elapsed < resetDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / resetDuration;
            // Добавляем ease in-out для более плавного перехода
            t = Mathf.SmoothStep(0f, 1f, t);
            float newScale = Mathf.Lerp(startScale, targetScale, t);
            
            // Checked every frame because the Transform can be destroyed while the coroutine
            // waits.
            if (attackVisual != null)
                attackVisual.localScale = Vector3.one * newScale;
            
            yield return null;
        }
        
        // Гарантируем финальное значение
        if (attackVisual != null)
            attackVisual.localScale = Vector3.one * targetScale;
        
        // Полный сброс состояния
        isAttacking = false;
        // Zeroing the cooldown makes the next attack wait a full cooldown after the transition.
        cooldownTimer = 0f;
        attackTimer = 0f;
        
        Debug.Log("🌀 Атака тьмы плавно сброшена из-за смены времени суток");
    }

    private void OnNightStart()
    {
        isNight = true;
        // Nightfall also ends any transition and any leftover attack, so the night starts with a
        // fresh cooldown.
        isTransitioning = false;
        cooldownTimer = 0f;
        isAttacking = false;
        
        if (attackVisual != null)
            attackVisual.localScale = Vector3.one * originalVisualScale;
        
        // Queued sacrifices are paid at every nightfall, before any attack can begin.
        PerformSacrifice();
        
        Debug.Log($"🌙 Ночь началась. Уровень тьмы: {currentDarkness:P0}");
    }

    private void OnDayStart()
    {
        isNight = false;
        isTransitioning = false;
        
        // Daybreak ends an attack but leaves cooldownTimer as it was; OnNightStart zeroes it.
        isAttacking = false;
        
        if (attackVisual != null)
            attackVisual.localScale = Vector3.one * originalVisualScale;
        Debug.Log("☀️ Рассвет. Атаки тьмы прекращены");
    }

    private void UpdateDarknessGrowth()
    {
        // Runs every frame regardless of day, night or transition, and also refreshes attack
        // pacing through UpdateAttackParams.
        currentDarkness += darknessGrowthRate * Time.deltaTime;
        currentDarkness = Mathf.Min(maxDarkness, currentDarkness);
        
        if (dayNightCycle != null)
        {
            dayNightCycle.SetDarknessLevel(currentDarkness);
        }
        
        UpdateAttackParams();
    }
    
    public void AddDarknessGrowthRate()
    {
        // Each call raises the rate; nothing in this class lowers it.
        darknessGrowthRate += darknessPowerGrowthRate;
        
    }

    private void PerformSacrifice()
  {
    // When no sacrifice is queued or there is no GameManager, nothing happens at all, not even the
    // reset event.
    if (pendingSacrificeCount > 0 && gameManager != null)
    {
        int currentVillagers = gameManager.GetCurrentVillagers();
        // Capped at the living villagers: 3 queued with 2 alive removes 2 and lowers darkness by 2
        // * 0.05 = 0.1.
        int sacrificeAmount = Mathf.Min(pendingSacrificeCount, currentVillagers);
        
        if (sacrificeAmount > 0)
        {
            gameManager.RemoveVillager(sacrificeAmount);
            
            float darknessReduction = darknessReductionPerSacrifice * sacrificeAmount;
            // Clamped at 0 so a large sacrifice cannot make darkness negative.
            currentDarkness = Mathf.Max(0f, currentDarkness - darknessReduction);
            
            if (dayNightCycle != null)
            {
                dayNightCycle.SetDarknessLevel(currentDarkness);
            }
            
            UpdateAttackParams();
            
            // 🎵 ВОСПРОИЗВОДИМ ЗВУК СНИЖЕНИЯ ТЬМЫ
            if (soundManager != null)
            {
                soundManager.PlayVillagerSacrificeSound();
            }
            
            Debug.Log($"🩸 Жертвоприношение: {sacrificeAmount} душ. Тьма уменьшилась на {darknessReduction:P0} → {currentDarkness:P0}");
        }
        
        // The queue is cleared even when no villager could be taken, and listeners are told
        // through OnSacrificeReset.
        pendingSacrificeCount = 0;
        OnSacrificeReset?.Invoke();
        Debug.Log("🕯️ Запланированные жертвы сброшены. Вызван OnSacrificeReset");
    }
}

    private void Update()
    {
        // Growth comes first, so darkness keeps rising in daytime and during transitions.
        UpdateDarknessGrowth();
        
        if (!isNight)
            return;

        if (isTransitioning)
            return;

        // Once darkness is at the maximum or no villagers remain, every later frame logs and
        // returns here, so no further attacks start.
        if (currentDarkness >= maxDarkness || (gameManager != null && gameManager.GetCurrentVillagers() <= 0))
        {
            Debug.Log("💀 GAME OVER: Тьма поглотила всё!");
            return;
        }

        if (isAttacking)
        {
            UpdateAttack();
        }
        else
        {
            UpdateCooldown();
        }
    }

    private void UpdateCooldown()
    {
        cooldownTimer += Time.deltaTime;
        
        // The comparison uses this frame's currentAttackCooldown, which shrinks as darkness grows,
        // so the wait can end sooner than the value seen when it began.
        if (cooldownTimer >= currentAttackCooldown)
        {
            StartAttack();
        }
    }

    private void StartAttack()
    {
        if (currentDarkness >= maxDarkness)
            return;

        if (isTransitioning)
        {
            return;
        }

        isAttacking = true;
        attackTimer = 0f;
        
        if (attackVisual != null)
            attackVisual.localScale = Vector3.one * originalVisualScale;
        
        OnAttackStart?.Invoke(currentAttackDuration);
        Debug.Log($"⚔️ ТЬМА АТАКУЕТ! Длительность: {currentAttackDuration:F2}s");
    }

    private void UpdateAttack()
    {
        attackTimer += Time.deltaTime;
        // currentAttackDuration is re-derived every frame from the rising darkness, so progress is
        // measured against the current value, not the one announced in OnAttackStart. The ratio is
        // passed on unclamped.
        float progress = attackTimer / currentAttackDuration;
        
        OnAttackUpdate?.Invoke(progress);

        // Repel is checked before completion, so a boost active on the frame progress reaches 1
        // still saves the villagers.
        if (campfire != null && campfire.IsBoostActive && campfire.currentFuel > 0 && currentDarkness < maxDarkness)
        {
            RepelAttack();
            return;
        }

        if (progress >= 1f)
        {
            CompleteAttack();
            return;
        }

        float curveValue = attackCurve.Evaluate(progress);
        // With the fallback curve, the visual shrinks from its original scale at progress 0 to 0
        // at progress 1.
        float growthValue = originalVisualScale * curveValue;
        
        if (attackVisual != null)
            attackVisual.localScale = Vector3.one * growthValue;
    }

    private void RepelAttack()
    {
        // A repelled attack restarts a full cooldown but leaves darkness unchanged.
        isAttacking = false;
        cooldownTimer = 0f;
        
        if (attackVisual != null)
            attackVisual.localScale = Vector3.one * originalVisualScale;
        
        OnAttackRepelled?.Invoke();
        Debug.Log("✨ БУСТ ОГНЯ! Атака полностью отброшена. Таймер атаки запущен заново");
    }

    private void CompleteAttack()
    {
        isAttacking = false;
        cooldownTimer = 0f;
        
        if (gameManager != null)
        {
            int currentVillagers = gameManager.GetCurrentVillagers();
            // A completed attack removes every villager and fixes darkness at the maximum, which
            // sends Update into its game-over branch from the next frame.
            gameManager.RemoveVillager(currentVillagers);
            Debug.Log($"💀 АТАКА УСПЕШНА! Все {currentVillagers} жителей погибли");
        }
        
        currentDarkness = maxDarkness;
        if (dayNightCycle != null)
        {
            dayNightCycle.SetDarknessLevel(currentDarkness);
        }
        
        if (attackVisual != null)
            attackVisual.localScale = Vector3.one * originalVisualScale;
        
        UpdateAttackParams();
        // Raised after the state changes, so listeners reading DarknessSystem see the final
        // darkness.
        OnAttackComplete?.Invoke();
    }

    public void SetSacrificeCount(int count)
    {
        // Replaces any earlier queued count instead of adding to it; it is paid out at the next
        // nightfall.
        pendingSacrificeCount = count;
    }

    public float GetDarknessLevel()
    {
        return currentDarkness;
    }

    public void AddDarkness(float amount)
    {
        // Clamped only at the top. As with the other darkness writers, the new level is pushed to
        // DayNightCycle and attack pacing is recomputed.
        currentDarkness = Mathf.Min(maxDarkness, currentDarkness + amount);
        
        if (dayNightCycle != null)
        {
            dayNightCycle.SetDarknessLevel(currentDarkness);
        }
        
        UpdateAttackParams();
    }
}
