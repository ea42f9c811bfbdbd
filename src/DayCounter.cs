/*
 * Counts nights from DayNightCycle.OnNightStart, raises the darkness growth rate once per night,
 * and shows a sprite for the days left, faded in and out through a CanvasGroup. The first night
 * passes silently. From the second night on, each night starts ShowDayNumber, which decrements
 * remainingDays only after its fade-out finishes. When a night starts with no days left, the game
 * is frozen through Time.timeScale and the ending is triggered once.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using System.Collections; 

public class DayCounter : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private DayNightCycle dayNightCycle;
    [SerializeField] private DarknessSystem darknessSystem;
    [SerializeField] private EndingSystem endingSystem;

    [SerializeField] private GameObject dayPanel;
    [SerializeField] private Image dayImage;

    [Header("Day Images")]
    [SerializeField] private List<Sprite> daySprites;

    [Header("Settings")]
    [SerializeField] private int startDayNumber = 14;
    [SerializeField] private float fadeInDuration = 0.5f;
    [SerializeField] private float displayDuration = 2f;
    [SerializeField] private float fadeOutDuration = 0.5f;
    [SerializeField] private float startDelay = 0.5f;

    private int remainingDays = 14;
    private int currentDay;
    private bool isGameComplete = false;
    /// <summary>
    /// Ensured in Start so the panel's alpha can be faded even when the panel has no CanvasGroup of
    /// its own.
    /// </summary>
    private CanvasGroup dayCanvasGroup;

    private void Start()
    {
        if (dayNightCycle == null)
            dayNightCycle = FindObjectOfType<DayNightCycle>();

        if (darknessSystem == null)
            darknessSystem = FindObjectOfType<DarknessSystem>();

        if (endingSystem == null)
            endingSystem = FindObjectOfType<EndingSystem>();

        if (dayPanel != null)
        {
            dayPanel.SetActive(false);
            
            dayCanvasGroup = dayPanel.GetComponent<CanvasGroup>();
            if (dayCanvasGroup == null)
                dayCanvasGroup = dayPanel.AddComponent<CanvasGroup>();
            
            // Hidden and non-interactive so the invisible panel does not block clicks on the UI
            // beneath.
            dayCanvasGroup.alpha = 0f;
            dayCanvasGroup.interactable = false;
            dayCanvasGroup.blocksRaycasts = false;
        }

        if (dayNightCycle != null)
        {
            dayNightCycle.OnNightStart += OnNightStart;
        }

        remainingDays = startDayNumber;
        currentDay = 0;
    }

    private void OnNightStart()
    {
        // The first night only counts and raises growth; no image is shown and remainingDays is
        // untouched.
        if (currentDay == 0)
        {
            currentDay++;
            ApplyDarknessGrowth();
            Debug.Log($"📆 Ночь {currentDay} началась (без сообщения)");
            return;
        }

        // With the default 14, nights 2 to 15 each show an image and count down, and the 16th
        // nightfall triggers the ending.
        if (remainingDays <= 0)
        {
            if (!isGameComplete)
            {
                CompleteGame();
            }
            return;
        }

        // The log below still shows the old remainingDays, because the decrement happens about 3.5
        // s later with the default delays, after the fade.
        StartCoroutine(ShowDayNumber());

        ApplyDarknessGrowth();
        currentDay++;

        Debug.Log($"📆 Ночь {currentDay} началась, осталось дней: {remainingDays}");
    }

    private IEnumerator ShowDayNumber()
    {
        if (dayPanel == null || dayImage == null)
            yield break;

        yield return new WaitForSeconds(startDelay);

        // The sprite list is indexed by days left, so 14 days left needs at least 15 entries. An
        // out-of-range index keeps the previous sprite.
        int spriteIndex = remainingDays;
        if (spriteIndex >= 0 && spriteIndex < daySprites.Count)
        {
            dayImage.sprite = daySprites[spriteIndex];
        }

        dayPanel.SetActive(true);
        
        float elapsed = 0f;
        while (elapsed < fadeInDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / fadeInDuration;
            t = Mathf.SmoothStep(0f, 1f, t);
            dayCanvasGroup.alpha = t;
            yield return null;
        }
        dayCanvasGroup.alpha = 1f;

        yield return new WaitForSeconds(displayDuration);

        elapsed = 0f;
        while (elapsed < fadeOutDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / fadeOutDuration;
            t = Mathf.SmoothStep(0f, 1f, t);
            dayCanvasGroup.alpha = 1f - t;
            yield return null;
        }
        dayCanvasGroup.alpha = 0f;

        dayPanel.SetActive(false);
        // The countdown moves only here, so it advances only when this coroutine runs to its end.
        remainingDays--;
    }

    private void ApplyDarknessGrowth()
    {
        if (darknessSystem == null)
            return;

        darknessSystem.AddDarknessGrowthRate();
    }

    private void CompleteGame()
    {
        isGameComplete = true;
        // A timeScale of 0 halts the scaled-time waits and deltaTime-driven loops in these
        // classes.
        Time.timeScale = 0f;

        if (endingSystem != null)
        {
            endingSystem.TriggerEnding("DaysComplete");
        }

        Debug.Log($"🏆 ИГРА ПРОЙДЕНА! Все {startDayNumber} ночей выживания!");
    }

    public int GetRemainingDays()
    {
        return remainingDays;
    }

    public int GetCurrentDay()
    {
        return currentDay;
    }
}
