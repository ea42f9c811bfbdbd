/*
 * Adds one villager through the game manager each time a daytime timer reaches an interval that
 * shrinks as the recruiter count grows. Day and night events from the cycle turn recruiting on and
 * off, and each event resets the timer. SetRecruiters is the only way to raise the count from
 * zero, so no villager is added until it is called with a positive value.
 */
using UnityEngine;

public class RecruitSystem : MonoBehaviour
{
    [Header("References")]
    [SerializeField]
    private GameManager gameManager;
    [SerializeField]
    private DayNightCycle dayNightCycle;
    
    [Header("Settings")]
    [SerializeField]
    private float baseRecruitInterval = 60f;
    
    private float currentRecruitInterval;
    private int recruiters;
    private float timer;
    /// <summary>
    /// Defaults to day when no cycle is found, so recruiting then runs continuously.
    /// </summary>
    private bool isDay = true;
    
    [Header("SoundManager")]
    [SerializeField]
    private SoundManager soundManager;

    private void Start()
    {
        if (gameManager == null)
        {
            gameManager = FindObjectOfType<GameManager>();
        }

        if (dayNightCycle == null)
        {
            dayNightCycle = FindObjectOfType<DayNightCycle>();
        }

        if (dayNightCycle != null)
        {
            dayNightCycle.OnDayStart += OnDayStart;
            dayNightCycle.OnNightStart += OnNightStart;
            isDay = dayNightCycle.IsDay;
        }

        UpdateRecruitInterval();
    }

    private void OnDayStart()
    {
        isDay = true;
        // Resetting on each phase change discards partial progress, so a full interval must pass
        // within one day.
        timer = 0f;
        Debug.Log("📢 День - призыв активен");
    }

    private void OnNightStart()
    {
        isDay = false;
        timer = 0f;
        Debug.Log("📢 Ночь - призыв приостановлен");
    }

    private void Update()
    {
        // Призыв происходит только днём
        if (!isDay) return;
        // A count of zero or a negative count means no recruiting.
        if (recruiters <= 0) return;

        timer += Time.deltaTime;
        if (timer >= currentRecruitInterval)
        {
            // Setting the timer to zero instead of subtracting the interval drops the overshoot
            // from the frame that crossed it.
            timer = 0f;
            RecruitVillager();
        }
    }

    private void RecruitVillager()
    {
        if (gameManager != null)
        {
            gameManager.AddVillager(1);
            
            // 🔊 ЗВУК ПРИЗЫВА
            if (soundManager != null)
            {
                soundManager.PlayVillagerRecruitSound();
            }
            
            Debug.Log($"📢 Призван новый житель! Всего: {gameManager.GetCurrentVillagers()}");
        }
    }

    private void UpdateRecruitInterval()
    {
        if (recruiters > 0)
        {
            // For example, a base of 60 with 4 recruiters gives 15 seconds, and 100 recruiters
            // would give 0.6 seconds.
            currentRecruitInterval = baseRecruitInterval / recruiters;
            // The 1-second floor caps recruiting at one villager per second.
            currentRecruitInterval = Mathf.Max(1f, currentRecruitInterval);
        }
        else
        {
            currentRecruitInterval = baseRecruitInterval;
        }
    }

    public void SetRecruiters(int count)
    {
        recruiters = count;
        UpdateRecruitInterval();
        // Changing the count restarts the wait, so the new interval applies in full from now.
        timer = 0f;
        Debug.Log($"📢 Призывателей: {recruiters}, интервал: {currentRecruitInterval:F1}s");
    }
}
