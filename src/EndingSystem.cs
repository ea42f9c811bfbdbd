/*
 * Watches the campfire, villager count and darkness level, and on the first end condition met
 * fills and shows an ending panel and freezes time. Its restart button fades the screen to black
 * and reloads the scene. Start wires the references, begins the black-screen fade-in and launches
 * a polling coroutine that tests the conditions every checkInterval seconds;
 * CheckEndingImmediately runs the same test on demand. Every ending passes through TriggerEnding,
 * which is latched by isGameOver so only the first call has an effect. Because TriggerEnding sets
 * Time.timeScale to 0, the panel fades use unscaled time, and the restart fade restores timeScale
 * first.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;

public class EndingSystem : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private GameManager gameManager;
    [SerializeField] private Campfire campfire;
    [SerializeField] private DarknessSystem darknessSystem;
    [SerializeField] private GameObject endingPanel;
    [SerializeField] private Image endingImage;
    [SerializeField] private Text endingTitleText;
    [SerializeField] private Text endingDescriptionText;
    [SerializeField] private Button restartButton;
    [SerializeField] private Image fadePanel;
    [SerializeField] private GameObject topPanel;

    [Header("Ending - Wood 0")]
    [SerializeField] private Sprite wood0Image;
    [SerializeField] private string wood0Title = "Холодная смерть";
    [SerializeField, TextArea(3, 5)] private string wood0Description = "Костёр погас... Тьма сожрала вас заживо...";

    [Header("Ending - Wood 100")]
    [SerializeField] private Sprite wood100Image;
    [SerializeField] private string wood100Title = "Великий пожар";
    [SerializeField, TextArea(3, 5)] private string wood100Description = "Пламя вышло из-под контроля... Всё сгорело дотла...";

    [Header("Ending - Darkness 100")]
    [SerializeField] private Sprite dark100Image;
    [SerializeField] private string dark100Title = "Вечная тьма";
    [SerializeField, TextArea(3, 5)] private string dark100Description = "Тьма поглотила мир... Надежды больше нет...";

    [Header("Ending - Darkness 0")]
    [SerializeField] private Sprite dark0Image;
    [SerializeField] private string dark0Title = "Рассвет";
    [SerializeField, TextArea(3, 5)] private string dark0Description = "Тьма отступила... Первые лучи солнца озаряют землю...";

    [Header("Ending - Villagers 0")]
    [SerializeField] private Sprite vill0Image;
    [SerializeField] private string vill0Title = "Заброшенная земля";
    [SerializeField, TextArea(3, 5)] private string vill0Description = "Люди исчезли... Остался лишь тлеющий костёр...";

    [Header("Ending - Villagers Max")]
    [SerializeField] private Sprite villMaxImage;
    [SerializeField] private string villMaxTitle = "Бунт";
    [SerializeField, TextArea(3, 5)] private string villMaxDescription = "Людей стало слишком много... Они устроили сожжение костра... Вы сгорели вместе с ним...";

    [Header("Ending - Days Complete (Победа)")]
    [SerializeField] private Sprite daysCompleteImage;
    [SerializeField] private string daysCompleteTitle = "Просветление";
    [SerializeField, TextArea(3, 5)] private string daysCompleteDescription = "Вы пережили все дни... Тьма отступила. Рассвет наступил.";

    [Header("Settings")]
    [SerializeField] private float checkInterval = 0.5f;
    [Header("Fade Settings")]
    [SerializeField] private float fadeInDuration = 1.5f;
    [SerializeField] private float fadeOutDuration = 1f;
    [SerializeField] private float endingAppearDuration = 0.5f;
    [SerializeField] private float topPanelFadeOutDuration = 0.5f;
    
    /// <summary>
    /// This flag is never reset in this class. It ends the polling loop and turns later
    /// TriggerEnding and CheckEndingImmediately calls into no-ops.
    /// </summary>
    private bool isGameOver = false;
    private bool isRestarting = false;
    private CanvasGroup endingCanvasGroup;
    private CanvasGroup fadeCanvasGroup;
    private CanvasGroup topPanelCanvasGroup;

    void Start()
    {
        if (gameManager == null)
        {
            gameManager = FindObjectOfType<GameManager>();
        }

        if (campfire == null)
        {
            campfire = FindObjectOfType<Campfire>();
        }

        if (darknessSystem == null)
        {
            darknessSystem = FindObjectOfType<DarknessSystem>();
        }

        if (endingPanel != null)
        {
            endingPanel.SetActive(false);
            // Panel fades are driven through a CanvasGroup, added here if the panel lacks one.
            // Starting at alpha 0 with no raycast blocking keeps the panel inert until
            // FadeInEndingPanel turns it on.
            endingCanvasGroup = endingPanel.GetComponent<CanvasGroup>();
            if (endingCanvasGroup == null)
            {
                endingCanvasGroup = endingPanel.AddComponent<CanvasGroup>();
            }
            endingCanvasGroup.alpha = 0f;
            endingCanvasGroup.interactable = false;
            endingCanvasGroup.blocksRaycasts = false;
        }

        // ✅ TopPanel ВИДИМА при старте!
        if (topPanel != null)
        {
            topPanelCanvasGroup = topPanel.GetComponent<CanvasGroup>();
            if (topPanelCanvasGroup == null)
            {
                topPanelCanvasGroup = topPanel.AddComponent<CanvasGroup>();
            }
            topPanelCanvasGroup.alpha = 1f; // ✅ ВИДИМА!
            topPanelCanvasGroup.interactable = true; // ✅ Интерактивен!
            topPanelCanvasGroup.blocksRaycasts = true;
        }

        if (fadePanel != null)
        {
            fadeCanvasGroup = fadePanel.GetComponent<CanvasGroup>();
            if (fadeCanvasGroup == null)
            {
                fadeCanvasGroup = fadePanel.gameObject.AddComponent<CanvasGroup>();
            }
            fadeCanvasGroup.alpha = 1f; // Начинаем с чёрного экрана
            fadeCanvasGroup.interactable = true; // Блокируем взаимодействие во время fade
            fadeCanvasGroup.blocksRaycasts = true; // Блокируем клики
            // FadeInScene is started only inside this block, which is why it can use fadePanel
            // without a null check.
            fadePanel.gameObject.SetActive(true);
            
            // Запускаем fade in
            StartCoroutine(FadeInScene());
        }

        if (restartButton != null)
        {
            restartButton.onClick.AddListener(OnRestartButtonClicked);
        }

        // The first check comes after one checkInterval. With the defaults (0.5 s against a 1.5 s
        // fade-in), that is before the fade-in ends.
        StartCoroutine(CheckEndingConditions());
    }

    /// <summary>
    /// Плавное появление сцены из затемнения
    /// </summary>
    private IEnumerator FadeInScene()
    {
        float elapsed = 0f;

        while (elapsed < fadeInDuration)
        {
            // Unscaled time, so the fade still ends when an ending sets timeScale to 0 before it
            // is over.
            elapsed += Time.unscaledDeltaTime;
            float t = elapsed / fadeInDuration;

            // Плавное появление с SmoothStep
            t = Mathf.SmoothStep(0f, 1f, t);

            if (fadeCanvasGroup != null)
            {
                // Alpha is 1 minus the eased t. At the halfway time SmoothStep gives 0.5, so the
                // overlay is half transparent.
                fadeCanvasGroup.alpha = 1f - t;
            }

            yield return null;
        }

        // The explicit end values cover the last frame's overshoot. Turning off interactable and
        // blocksRaycasts lets clicks reach the UI again.
        if (fadeCanvasGroup != null)
        {
            fadeCanvasGroup.alpha = 0f;
            fadeCanvasGroup.interactable = false;
            fadeCanvasGroup.blocksRaycasts = false;
        }

        fadePanel.gameObject.SetActive(false);
        Debug.Log("✨ Сцена появилась");
    }

    private IEnumerator FadeOutAndRestart()
    {
        // This is a second guard besides the one in OnRestartButtonClicked. The flag is set before
        // the first yield, so a click arriving during the fade finds it already true.
        if (isRestarting) yield break;
        isRestarting = true;

        // Возобновляем время перед перезагрузкой
        Time.timeScale = 1f;

        // The overlay was deactivated at the end of FadeInScene, so it is re-enabled and reset to
        // transparent before fading to black.
        fadePanel.gameObject.SetActive(true);

        if (fadeCanvasGroup != null)
        {
            fadeCanvasGroup.alpha = 0f;
            fadeCanvasGroup.interactable = true;
            fadeCanvasGroup.blocksRaycasts = true;
        }

        float elapsed = 0f;

        while (elapsed < fadeOutDuration)
        {
            // This loop advances on scaled Time.deltaTime, which stays at 0 while timeScale is 0.
            // Restoring timeScale above is what lets the fade finish, and because timeScale is
            // global it also keeps the reloaded scene from starting frozen.
            elapsed += Time.deltaTime;
            float t = elapsed / fadeOutDuration;

            t = Mathf.SmoothStep(0f, 1f, t);

            if (fadeCanvasGroup != null)
            {
                fadeCanvasGroup.alpha = t;
            }

            yield return null;
        }

        if (fadeCanvasGroup != null)
        {
            fadeCanvasGroup.alpha = 1f;
        }

        // Reloads the active scene by build index, leaving the overlay at full alpha, the value
        // Start opens with.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    private IEnumerator FadeInEndingPanel()
    {
        // TriggerEnding starts this just before freezing time. It runs synchronously up to the
        // first yield, so the panel is active and the top-panel fade has started before timeScale
        // reaches 0.
        if (endingPanel == null) yield break;

        // Убеждаемся что панель включена
        endingPanel.SetActive(true);

        // Сначала полностью прозрачна
        if (endingCanvasGroup != null)
        {
            endingCanvasGroup.alpha = 0f;
            endingCanvasGroup.interactable = false;
            endingCanvasGroup.blocksRaycasts = false;
        }

        // ✅ Запускаем fade out topPanel параллельно
        StartCoroutine(FadeOutTopPanel());

        float elapsed = 0f;

        // Плавное появление EndingPanel
        while (elapsed < endingAppearDuration)
        {
            // Unscaled time is required because timeScale is 0 for the whole fade; scaled time
            // would leave the panel invisible.
            elapsed += Time.unscaledDeltaTime;
            float t = elapsed / endingAppearDuration;

            // Ограничиваем alpha
            t = Mathf.Clamp01(t);

            // Unlike the scene fades this ramp is linear, and Clamp01 only trims the overshoot:
            // 0.6 s elapsed of 0.5 gives alpha 1.
            if (endingCanvasGroup != null)
            {
                endingCanvasGroup.alpha = t;
            }

            yield return null;
        }

        // The panel accepts clicks only once it is fully shown.
        if (endingCanvasGroup != null)
        {
            endingCanvasGroup.alpha = 1f;
            endingCanvasGroup.interactable = true;
            endingCanvasGroup.blocksRaycasts = true;
        }

        Debug.Log("✅ EndingPanel полностью видим");
    }

    private IEnumerator FadeOutTopPanel()
    {
        if (topPanelCanvasGroup == null) yield break;

        float elapsed = 0f;
        // The fade starts from the panel's current alpha rather than 1, so a partly hidden panel
        // does not jump back to opaque.
        float startAlpha = topPanelCanvasGroup.alpha;

        // ✅ Плавное исчезновение topPanel
        while (elapsed < topPanelFadeOutDuration)
        {
            // This uses unscaled time for the same frozen-time reason. With the default 0.5 s it
            // finishes together with the ending panel's appearance.
            elapsed += Time.unscaledDeltaTime;
            float t = elapsed / topPanelFadeOutDuration;
            t = Mathf.Clamp01(t);

            topPanelCanvasGroup.alpha = Mathf.Lerp(startAlpha, 0f, t);

            yield return null;
        }

        topPanelCanvasGroup.alpha = 0f;
        topPanelCanvasGroup.interactable = false;
        topPanelCanvasGroup.blocksRaycasts = false;

        Debug.Log("✅ TopPanel полностью скрыта");
    }

    private IEnumerator CheckEndingConditions()
    {
        // The loop ends once isGameOver is set; each ending branch also leaves with yield break
        // right after triggering.
        while (!isGameOver)
        {
            yield return new WaitForSeconds(checkInterval);

            // Missing references skip this round without ending the loop, and the lookups in Start
            // are not repeated.
            if (gameManager == null || campfire == null || darknessSystem == null)
                continue;

            // Проверяем условия - Тьма имеет приоритет!
            if (darknessSystem.GetDarknessLevel() >= 0.99f)
            {
                TriggerEnding("Dark100");
                yield break;
            }

            // Fuel is tested only after darkness, so darkness 0.995 with an empty campfire ends as
            // Dark100, not Wood0. The remaining order is no villagers, full fuel, villager cap,
            // and near-zero darkness last.
            if (campfire.currentFuel <= 0f)
            {
                TriggerEnding("Wood0");
                yield break;
            }

            if (gameManager.GetCurrentVillagers() <= 0)
            {
                TriggerEnding("Vill0");
                yield break;
            }

            // The test uses ≥, so a fire filled exactly to capacity already ends the game; the
            // villager cap below works the same way.
            if (campfire.currentFuel >= campfire.maxFuel)
            {
                TriggerEnding("Wood100");
                yield break;
            }

            if (gameManager.GetCurrentVillagers() >= gameManager.maxVillagers)
            {
                TriggerEnding("VillMax");
                yield break;
            }

            // Near-zero darkness is tested last, so at darkness 0.005 any other ending met at the
            // same moment is chosen instead.
            if (darknessSystem.GetDarknessLevel() <= 0.01f)
            {
                TriggerEnding("Dark0");
                yield break;
            }
        }
    }

    /// <summary>
    /// This is the synchronous twin of the polling loop and returns without waiting for
    /// checkInterval. Its branch order must stay identical to CheckEndingConditions, or the two
    /// paths could pick different endings for the same state.
    /// </summary>
    public void CheckEndingImmediately()
    {
        if (isGameOver) return;

        if (gameManager == null || campfire == null || darknessSystem == null)
            return;

        // Тьма имеет приоритет!
        if (darknessSystem.GetDarknessLevel() >= 0.99f)
        {
            TriggerEnding("Dark100");
            return;
        }

        if (campfire.currentFuel <= 0f)
        {
            TriggerEnding("Wood0");
            return;
        }

        if (gameManager.GetCurrentVillagers() <= 0)
        {
            TriggerEnding("Vill0");
            return;
        }

        if (campfire.currentFuel >= campfire.maxFuel)
        {
            TriggerEnding("Wood100");
            return;
        }

        if (gameManager.GetCurrentVillagers() >= gameManager.maxVillagers)
        {
            TriggerEnding("VillMax");
            return;
        }

        if (darknessSystem.GetDarknessLevel() <= 0.01f)
        {
            TriggerEnding("Dark0");
            return;
        }
    }

    /// <summary>
    /// This entry is used by both check routines and the test menu items. Neither check routine
    /// selects DaysComplete, so that ending needs a caller to pass the string directly; any
    /// unrecognised string falls to the default text.
    /// </summary>
    public void TriggerEnding(string endingType)
    {
        // The latch makes the first ending final; every later call returns here.
        if (isGameOver) return;
        isGameOver = true;

        Debug.Log($"🏆 КОНЦОВКА: {endingType}");

        switch (endingType)
        {
            case "Wood0":
                SetEndingContent(wood0Image, wood0Title, wood0Description);
                break;
            case "Wood100":
                SetEndingContent(wood100Image, wood100Title, wood100Description);
                break;
            case "Dark100":
                SetEndingContent(dark100Image, dark100Title, dark100Description);
                break;
            case "Dark0":
                SetEndingContent(dark0Image, dark0Title, dark0Description);
                break;
            case "Vill0":
                SetEndingContent(vill0Image, vill0Title, vill0Description);
                break;
            case "VillMax":
                SetEndingContent(villMaxImage, villMaxTitle, villMaxDescription);
                break;
            case "DaysComplete":
                SetEndingContent(daysCompleteImage, daysCompleteTitle, daysCompleteDescription);
                break;
            default:
                // No sprite is passed here, so SetEndingContent leaves the image's current sprite
                // in place.
                SetEndingContent(null, "Конец игры", "Игра завершена");
                break;
        }

        // Запускаем fade in для концовки (topPanelFadeOut запустится внутри FadeInEndingPanel)
        StartCoroutine(FadeInEndingPanel());
        
        // Останавливаем время
        Time.timeScale = 0f;
    }

    private void SetEndingContent(Sprite image, string title, string description)
    {
        // A null sprite leaves the Image as it is rather than blanking it. The title and
        // description are written whenever their Text exists.
        if (endingImage != null && image != null)
        {
            endingImage.sprite = image;
        }

        if (endingTitleText != null)
        {
            endingTitleText.text = title;
        }

        if (endingDescriptionText != null)
        {
            endingDescriptionText.text = description;
        }
    }

    private void OnRestartButtonClicked()
    {
        // Clicks are ignored once a restart is under way; FadeOutAndRestart checks and sets the
        // same flag.
        if (isRestarting) return;
        StartCoroutine(FadeOutAndRestart());
    }

    /// <summary>
    /// These inspector context-menu entries call TriggerEnding directly, bypassing the condition
    /// checks. The isGameOver latch still lets only the first one take effect.
    /// </summary>
    [ContextMenu("Test Ending - Wood0")]
    public void TestWood0() { TriggerEnding("Wood0"); }

    [ContextMenu("Test Ending - Wood100")]
    public void TestWood100() { TriggerEnding("Wood100"); }

    [ContextMenu("Test Ending - Dark100")]
    public void TestDark100() { TriggerEnding("Dark100"); }

    [ContextMenu("Test Ending - Dark0")]
    public void TestDark0() { TriggerEnding("Dark0"); }

    [ContextMenu("Test Ending - Vill0")]
    public void TestVill0() { TriggerEnding("Vill0"); }

    [ContextMenu("Test Ending - VillMax")]
    public void TestVillMax() { TriggerEnding("VillMax"); }
}
