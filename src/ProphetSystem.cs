/*
 * Shows a fading prophecy panel when the day/night cycle begins a transition while it is night,
 * and lets other code show any text in the same panel. Start finds the cycle if it is not
 * assigned, hides the panel, makes sure it has a transparent, non-blocking CanvasGroup, and
 * subscribes to the cycle's transition event. Each prophecy or temporary message runs as a
 * coroutine. The coroutine fills the text, activates the panel, eases alpha up, holds, eases it
 * down and deactivates the panel. The coroutines rely on Start having created the CanvasGroup, so
 * they need the panel to be set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProphetSystem : MonoBehaviour
{
    [Header("References")]
    [SerializeField]
    private DayNightCycle dayNightCycle;
    [SerializeField]
    private GameObject prophetPanel;
    [SerializeField]
    private Text prophetText;

    [Header("Settings")]
    [SerializeField]
    private float fadeInDuration = 0.5f;
    [SerializeField]
    private float displayDuration = 3f;
    [SerializeField]
    private float fadeOutDuration = 0.5f;

    [Header("Messages")]
    [SerializeField]
    private List<string> morningMessages;

    /// <summary>
    /// Cached or added in Start and shared by both fade coroutines. It stays null when no panel is
    /// assigned, which the coroutines avoid through their panel null checks.
    /// </summary>
    private CanvasGroup prophetCanvasGroup;

    private void Start()
    {
        if (dayNightCycle == null)
        {
            dayNightCycle = FindObjectOfType<DayNightCycle>();
        }

        if (prophetPanel != null)
        {
            prophetPanel.SetActive(false);
            // The panel is switched off here and only reactivated when a message starts, so its
            // starting alpha of 0 is never seen.
            prophetCanvasGroup = prophetPanel.GetComponent<CanvasGroup>();
            if (prophetCanvasGroup == null)
            {
                prophetCanvasGroup = prophetPanel.AddComponent<CanvasGroup>();
            }
            prophetCanvasGroup.alpha = 0f;
            prophetCanvasGroup.interactable = false;
            prophetCanvasGroup.blocksRaycasts = false;
        }

        if (dayNightCycle != null)
        {
            dayNightCycle.OnTransitionStart += OnTransitionStart;
        }
    }

    private void OnTransitionStart()
    {
        // IsNight is read at the moment the transition starts, so the prophecy depends on the
        // cycle's state before the switch.
        if (dayNightCycle != null && dayNightCycle.IsNight)
        {
            StartCoroutine(ShowProphecy());
        }
    }

    private IEnumerator ShowProphecy()
    {
        if (prophetPanel == null || prophetText == null)
        {
            yield break;
        }

        // The short pause means the text and fade start half a second after the event rather than
        // on the same frame.
        yield return new WaitForSeconds(0.5f);

        string message = GetRandomMessage();
        prophetText.text = message;
        prophetPanel.SetActive(true);

        // Появление
        float elapsed = 0f;
        while (elapsed < fadeInDuration)
        {
            elapsed += Time.deltaTime;
            // If fadeInDuration is 0 or less, the loop never runs, there is no division, and alpha
            // jumps straight to 1 below.
            float t = elapsed / fadeInDuration;
            // SmoothStep eases the ramp. For example, a quarter of the way through gives alpha
            // 0.15625 and halfway gives 0.5.
            t = Mathf.SmoothStep(0f, 1f, t);
            prophetCanvasGroup.alpha = t;
            yield return null;
        }
        // The last frame can push elapsed past the duration, so alpha is set exactly to 1 after
        // the loop.
        prophetCanvasGroup.alpha = 1f;

        // Отображение
        yield return new WaitForSeconds(displayDuration);

        // Исчезновение
        elapsed = 0f;
        while (elapsed < fadeOutDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / fadeOutDuration;
            t = Mathf.SmoothStep(0f, 1f, t);
            prophetCanvasGroup.alpha = 1f - t;
            yield return null;
        }
        prophetCanvasGroup.alpha = 0f;

        prophetPanel.SetActive(false);

        Debug.Log($"📜 Пророк сказал: \"{message}\"");
    }

    private string GetRandomMessage()
    {
        // The built-in lines are used only when the inspector list is null or empty. Otherwise
        // only inspector messages are picked.
        if (morningMessages == null || morningMessages.Count == 0)
        {
            string[] defaultMessages =
            {
                "Огонь дарует жизнь...",
                "Тьма сгущается над лесом...",
                "Боги слышат твои молитвы...",
                "Ночь принесёт испытания...",
                "Жертва во имя света...",
                "Пламя укажет путь...",
                "Духи предков наблюдают...",
                "Береги тепло в ночи..."
            };
            // The integer Random.Range excludes its upper bound, so eight entries give indices 0
            // to 7.
            return defaultMessages[Random.Range(0, defaultMessages.Length)];
        }

        return morningMessages[Random.Range(0, morningMessages.Count)];
    }

    public void ShowTemporaryMessage(string message, float duration = -1f)
    {
        if (prophetPanel == null || prophetText == null)
        {
            return;
        }

        StartCoroutine(ShowTemporaryMessageCoroutine(message, duration));
    }

    private IEnumerator ShowTemporaryMessageCoroutine(string message, float duration)
    {
        // Any duration of zero or below, including the default -1, falls back to displayDuration.
        // For example, 2 gives a 2-second hold.
        float displayDur = duration > 0 ? duration : displayDuration;

        prophetText.text = message;
        prophetPanel.SetActive(true);

        float elapsed = 0f;
        while (elapsed < fadeInDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / fadeInDuration;
            t = Mathf.SmoothStep(0f, 1f, t);
            prophetCanvasGroup.alpha = t;
            yield return null;
        }
        prophetCanvasGroup.alpha = 1f;

        yield return new WaitForSeconds(displayDur);

        elapsed = 0f;
        while (elapsed < fadeOutDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / fadeOutDuration;
            t = Mathf.SmoothStep(0f, 1f, t);
            prophetCanvasGroup.alpha = 1f - t;
            yield return null;
        }
        prophetCanvasGroup.alpha = 0f;

        prophetPanel.SetActive(false);
    }
}
