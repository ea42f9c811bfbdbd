/*
 * Shows two one-time tutorial prompts on UI panels whose visibility is driven through CanvasGroup
 * alpha. Start fills in missing scene references, hides both panels at alpha 0 and, when enabled,
 * subscribes to the day-start and attack-progress events. The first day start plays each
 * configured day message in turn, fading in, holding and fading out. Attack progress reaching the
 * threshold shows the space prompt. That prompt waits until spaceTutorialCompleted is set by the
 * Space key in Update, by OnSpacePressed or by the campfire boost event, then fades out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class TutorialSystem : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private DayNightCycle dayNightCycle;
    [SerializeField] private DarknessSystem darknessSystem;
    [SerializeField] private Campfire campfire;

    [Header("Day Tutorial Panel (для дневных сообщений)")]
    [SerializeField] private GameObject dayTutorialPanel;
    [SerializeField] private Text dayTutorialText;

    [Header("Space Tutorial Panel (для подсказки ПРОБЕЛ)")]
    [SerializeField] private GameObject spaceTutorialPanel;
    [SerializeField] private Text spaceTutorialText;

    [Header("Day Tutorial (первый день)")]
    [SerializeField] private List<string> dayMessages;
    [SerializeField] private float dayMessageDuration = 2.0f;
    /// <summary>
    /// In seconds. Fade loops divide elapsed time by this value; if it is zero the loop never runs
    /// and alpha jumps straight to its end value.
    /// </summary>
    [SerializeField] private float dayMessageFadeTime = 0.25f;
    /// <summary>
    /// Pause after every message, including the last one, before the tutorial is marked complete.
    /// </summary>
    [SerializeField] private float dayMessageDelay = 0.5f;

    [Header("Attack Tutorial (первая атака)")]
    [SerializeField] private float tutorialAttackThreshold = 0.30f; // 30% атаки
    [SerializeField] private string spaceMessage = "Нажми ПРОБЕЛ";
    [SerializeField] private float spaceMessageFadeTime = 0.25f;

    [Header("Settings")]
    [SerializeField] private bool enableTutorial = true;

    // Группы для управления прозрачностью
    private CanvasGroup dayCanvasGroup;
    /// <summary>
    /// Start adds these when the panel has none, so the fade code always has a group to drive.
    /// </summary>
    private CanvasGroup spaceCanvasGroup;

    // Состояние
    private bool dayTutorialCompleted = false;
    private bool spaceTutorialCompleted = false;
    private bool attackTutorialTriggered = false;
    /// <summary>
    /// True from the start of ShowSpaceMessage until its fade-out ends; every completion path
    /// checks it.
    /// </summary>
    private bool isShowingSpaceMessage = false;

    private Coroutine currentMessageCoroutine;

    private void Start()
    {
        // Автоопределение
        if (dayNightCycle == null)
            dayNightCycle = FindObjectOfType<DayNightCycle>();

        if (darknessSystem == null)
            darknessSystem = FindObjectOfType<DarknessSystem>();

        if (campfire == null)
            campfire = FindObjectOfType<Campfire>();

        // Скрываем панели в начале
        if (dayTutorialPanel != null)
        {
            // Starts inactive and fully transparent, so the first fade-in begins from zero.
            dayTutorialPanel.SetActive(false);
            dayCanvasGroup = dayTutorialPanel.GetComponent<CanvasGroup>();
            if (dayCanvasGroup == null)
                dayCanvasGroup = dayTutorialPanel.AddComponent<CanvasGroup>();
            dayCanvasGroup.alpha = 0f;
            // Hint panels take no input and let clicks pass through to whatever is underneath.
            dayCanvasGroup.interactable = false;
            dayCanvasGroup.blocksRaycasts = false;
        }

        if (spaceTutorialPanel != null)
        {
            spaceTutorialPanel.SetActive(false);
            spaceCanvasGroup = spaceTutorialPanel.GetComponent<CanvasGroup>();
            if (spaceCanvasGroup == null)
                spaceCanvasGroup = spaceTutorialPanel.AddComponent<CanvasGroup>();
            spaceCanvasGroup.alpha = 0f;
            spaceCanvasGroup.interactable = false;
            spaceCanvasGroup.blocksRaycasts = false;
        }

        if (enableTutorial)
        {
            // Подписываемся на первый день
            if (dayNightCycle != null)
            {
                // The handler removes itself on its first call, so only the first day start shows
                // messages.
                dayNightCycle.OnDayStart += OnFirstDayStart;
            }

            // Подписываемся на атаку
            if (darknessSystem != null)
            {
                darknessSystem.OnAttackUpdate += OnAttackUpdate;
            }
        }

        if (campfire != null)
        {
            // Subscribed even when the tutorial is disabled; the handler does nothing unless the
            // space prompt is showing.
            campfire.OnBoostPerformedEvent += OnCampfireBoost;
        }
    }

    #region Day Tutorial (первый день)

    /// <summary>
    /// Unsubscribes before anything else. With an empty message list nothing is shown and
    /// dayTutorialCompleted stays false.
    /// </summary>
    private void OnFirstDayStart()
    {
        // Отписываемся, чтобы не зацикливалось
        if (dayNightCycle != null)
        {
            dayNightCycle.OnDayStart -= OnFirstDayStart;
        }

        if (!dayTutorialCompleted && dayMessages.Count > 0)
        {
            StartCoroutine(ShowDayMessages());
        }
    }

    private IEnumerator ShowDayMessages()
    {
        // Fixed half-second lead-in, separate from dayMessageDelay.
        yield return new WaitForSeconds(0.5f); // Небольшая пауза перед началом

        for (int i = 0; i < dayMessages.Count; i++)
        {
            // Yielding the nested coroutine waits for it to finish, so messages never overlap.
            // With the defaults, each message takes 0.25 + 2 + 0.25 seconds, plus the 0.5 s pause,
            // which is 3 s.
            yield return StartCoroutine(ShowDayMessage(dayMessages[i]));

            // Пауза между сообщениями
            yield return new WaitForSeconds(dayMessageDelay);
        }

        dayTutorialCompleted = true;
        Debug.Log("📖 Дневное обучение завершено");
    }

    /// <summary>
    /// If the panel or text is missing this returns at once, and the outer loop still runs through
    /// every delay.
    /// </summary>
    private IEnumerator ShowDayMessage(string message)
    {
        if (dayTutorialPanel == null || dayTutorialText == null)
            yield break;

        dayTutorialText.text = message;
        dayTutorialPanel.SetActive(true);

        // Fade in
        float elapsed = 0f;
        while (elapsed < dayMessageFadeTime)
        {
            elapsed += Time.deltaTime;
            // t can pass 1 on the last frame. For example, with a 0.25 s fade and 0.1 s frames, t
            // is 0.4, 0.8 and then 1.2. SmoothStep clamps it, and the assignment after the loop
            // removes any remainder.
            float t = elapsed / dayMessageFadeTime;
            dayCanvasGroup.alpha = Mathf.SmoothStep(0f, 1f, t);
            yield return null;
        }
        dayCanvasGroup.alpha = 1f;

        // Держим сообщение
        yield return new WaitForSeconds(dayMessageDuration);

        // Fade out
        elapsed = 0f;
        while (elapsed < dayMessageFadeTime)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / dayMessageFadeTime;
            dayCanvasGroup.alpha = Mathf.SmoothStep(1f, 0f, t);
            yield return null;
        }
        dayCanvasGroup.alpha = 0f;
        dayTutorialPanel.SetActive(false);
    }

    #endregion

    #region Space Tutorial (атака)

    private void OnCampfireBoost()
    {
        // A campfire boost counts as answering the prompt, but only while it is visible and not
        // yet answered.
        if (isShowingSpaceMessage && !spaceTutorialCompleted)
        {
            spaceTutorialCompleted = true;
            StartCoroutine(FadeOutSpaceMessage());
        }
    }

    /// <summary>
    /// Each frame eases from the current alpha rather than a fixed start, so alpha falls faster
    /// than a plain curve would.
    /// </summary>
    private IEnumerator FadeOutSpaceMessage()
    {
        if (spaceCanvasGroup == null)
            yield break;

        float elapsed = 0f;
        float fastFade = 0.15f; // Быстрое исчезновение

        while (elapsed < fastFade)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / fastFade;
            spaceCanvasGroup.alpha = Mathf.SmoothStep(spaceCanvasGroup.alpha, 0f, t);
            yield return null;
        }

        spaceCanvasGroup.alpha = 0f;
        spaceTutorialPanel.SetActive(false);
        isShowingSpaceMessage = false;
    }

    /// <summary>
    /// Receives attack progress each update until the threshold is reached.
    /// </summary>
    private void OnAttackUpdate(float progress)
    {
        // Уже завершили туториал
        if (spaceTutorialCompleted)
            return;

        // Уже сработали
        if (attackTutorialTriggered)
            return;

        // Проверяем порог атаки
        if (progress >= tutorialAttackThreshold)
        {
            // The flag latches first so that the prompt coroutine is started at most once.
            attackTutorialTriggered = true;

            // Отписываемся
            if (darknessSystem != null)
                darknessSystem.OnAttackUpdate -= OnAttackUpdate;

            StartCoroutine(ShowSpaceMessage());
        }
    }

    private IEnumerator ShowSpaceMessage()
    {
        // Returning here leaves isShowingSpaceMessage false, so no input path can complete the
        // prompt and it is never shown.
        if (spaceTutorialPanel == null || spaceTutorialText == null)
            yield break;

        isShowingSpaceMessage = true;
        spaceTutorialText.text = spaceMessage;
        spaceTutorialPanel.SetActive(true);

        // Быстрый fade in
        float elapsed = 0f;
        while (elapsed < spaceMessageFadeTime)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / spaceMessageFadeTime;
            spaceCanvasGroup.alpha = Mathf.SmoothStep(0f, 1f, t);
            yield return null;
        }
        spaceCanvasGroup.alpha = 1f;

        // Ждём нажатия пробела
        while (!spaceTutorialCompleted)
        {
            yield return null;
        }

        // Быстрый fade out
        elapsed = 0f;
        // Fixed 0.15 s, independent of spaceMessageFadeTime.
        float fastFade = 0.15f;
        while (elapsed < fastFade)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / fastFade;
            spaceCanvasGroup.alpha = Mathf.SmoothStep(1f, 0f, t);
            yield return null;
        }

        spaceCanvasGroup.alpha = 0f;
        spaceTutorialPanel.SetActive(false);
        isShowingSpaceMessage = false;

        Debug.Log("🎮 Обучение атаке завершено");
    }

    /// <summary>
    /// Reads the Space key through the legacy Input class, and only while the prompt is waiting.
    /// </summary>
    private void Update()
    {
        // Проверяем пробел для туториала
        if (isShowingSpaceMessage && !spaceTutorialCompleted)
        {
            if (Input.GetKeyDown(KeyCode.Space))
            {
                spaceTutorialCompleted = true;
                Debug.Log("🎯 Пробел нажат, сообщение исчезает");
            }
        }
    }

    // Для нового Input System
    public void OnSpacePressed()
    {
        // Same completion rule as the Space key check in Update, for callers wired through input
        // actions.
        if (isShowingSpaceMessage && !spaceTutorialCompleted)
        {
            spaceTutorialCompleted = true;
            Debug.Log("🎯 Пробел нажат (Input System), сообщение исчезает");
        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Clears the flags and hides both panels without touching alpha, running coroutines or event
    /// subscriptions; handlers that already unsubscribed themselves stay unsubscribed.
    /// </summary>
    public void ResetTutorial()
    {
        dayTutorialCompleted = false;
        spaceTutorialCompleted = false;
        attackTutorialTriggered = false;
        isShowingSpaceMessage = false;

        if (dayTutorialPanel != null)
            dayTutorialPanel.SetActive(false);

        if (spaceTutorialPanel != null)
            spaceTutorialPanel.SetActive(false);

        Debug.Log("🔄 Обучение сброшено");
    }

    #endregion
}
