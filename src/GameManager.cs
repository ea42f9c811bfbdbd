/*
 * Assigns villagers to wood gathering, recruiting and sacrifice, and passes each count on to
 * Campfire, RecruitSystem and DarknessSystem. Changes come from the navigate action or from arrow
 * buttons found by name under each panel. On the navigate action, left/right cycles the selected
 * panel and up/down adjusts its value. Wood workers and recruiters share the pool of current
 * villagers, while the sacrifice count is capped by the villager total alone. Awake must capture
 * each panel's rest scale and position before SelectPanel animates them. Update copies campfire
 * fuel and darkness level into two bars every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class GameManager : MonoBehaviour
{
    [Header("References - Campfire")]
    [SerializeField] private Campfire campfire;
    
    [Header("References - DayNight")]
    [SerializeField] private DayNightCycle dayNightCycle;
    
    [Header("References - Recruit System")]
    [SerializeField] private RecruitSystem recruitSystem;
    
    [Header("References - Darkness System")]
    [SerializeField] private DarknessSystem darknessSystem;
    
    [Header("UI Panels")]
    [SerializeField] private GameObject woodPanel;
    [SerializeField] private GameObject darknessPanel;
    [SerializeField] private GameObject villagersPanel;
    
    [Header("UI Components - Wood")]
    [SerializeField] private Image woodBar;
    [SerializeField] private Text woodCountText;
    /// <summary>
    /// Kept in step with Campfire by ChangeWoodWorkers and RemoveVillager, which pass each new
    /// value to SetWoodWorkers.
    /// </summary>
    int woodWorkers = 0;
    /// <summary>
    /// Applied after the free-villager check, so even with 60 villagers no more than 20 cut wood.
    /// </summary>
    private int maxWoodWorkers = 20;
    
    [Header("UI Components - Darkness")]
    [SerializeField] private Image darknessBar;
    [SerializeField] private Text darknessCountText;
    /// <summary>
    /// Not counted as employment: it is left out of the free-villager sum and out of the employment
    /// label.
    /// </summary>
    private int darknessWorkers = 0; // Жертвы
    private int maxDarknessWorkers = 20;
    
    [Header("UI Components - Villagers")]
    [SerializeField] private Image villagersBar;
    [SerializeField] private Text recruitersCountText;
    
    [Header("UI Components - Employment")]
    [SerializeField] private Text employmentText;

    [Header("Villagers Settings")]
    [SerializeField] private int currentVillagers = 5;
    [SerializeField] public int maxVillagers = 60;
    int recruiters = 0; // Рекруты
     private int maxRecruiters = 20;
    
    [Header("Input System")]
    [SerializeField] private InputActionReference navigateAction;
    
    [Header("SoundManager")]
    [SerializeField] private SoundManager soundManager;
    
    [Header("Navigation Settings")]
    [SerializeField] private float hoverScaleAmount = 1.1f;
    [SerializeField] private float hoverDownOffset = 15f;
    [SerializeField] private float animationDuration = 0.2f;
    
    private GameObject[] panels;
    /// <summary>
    /// Index into panels. The order 0 wood, 1 darkness, 2 villagers must match the switch in
    /// AdjustSelectedPanelValue.
    /// </summary>
    private int selectedPanelIndex = 0;
    private Vector3[] originalScales;
    private Vector3[] originalPositions;
    /// <summary>
    /// One slot per panel, so a new animation on a panel can stop the one still running on it.
    /// </summary>
    private Coroutine[] animationCoroutines;
    
    void Awake()
    {
        panels = new GameObject[] { woodPanel, darknessPanel, villagersPanel };
        originalScales = new Vector3[panels.Length];
        originalPositions = new Vector3[panels.Length];
        animationCoroutines = new Coroutine[panels.Length];
        
        for (int i = 0; i < panels.Length; i++)
        {
            if (panels[i] != null)
            {
                // Captured once before any animation, so hover targets are relative to the rest
                // pose and never to a half-animated one.
                originalScales[i] = panels[i].transform.localScale;
                originalPositions[i] = panels[i].transform.localPosition;
            }
        }
    }
    
    void Start()
    {
        UpdateAllUI();
        // selectedPanelIndex is already 0 here, so a deselect starts on panel 0 and is at once
        // replaced by the select animation. The first panel ends raised, and the switch sound also
        // plays at startup.
        SelectPanel(0);
        
        SetupPanelButtons();
    }
    
    void OnEnable()
    {
        if (navigateAction != null)
        {
            navigateAction.action.performed += OnNavigate;
            navigateAction.action.Enable();
        }
        
        // Подписка на событие сброса жертвоприношения
        if (darknessSystem != null)
        {
            // Subscribed here and removed in OnDisable, so re-enabling the object subscribes again.
            darknessSystem.OnSacrificeReset += ResetSacrificeUI;
        }
    }
    
    void OnDisable()
    {
        if (navigateAction != null)
        {
            navigateAction.action.performed -= OnNavigate;
            navigateAction.action.Disable();
        }
        
        if (darknessSystem != null)
        {
            darknessSystem.OnSacrificeReset -= ResetSacrificeUI;
        }
    }
    
    /// <summary>
    /// Buttons are looked up by the child names LeftArrow and RightArrow; a panel without them gets
    /// no listeners.
    /// </summary>
    private void SetupPanelButtons()
    {
        var woodLeft = woodPanel?.transform.Find("LeftArrow")?.GetComponent<Button>();
        var woodRight = woodPanel?.transform.Find("RightArrow")?.GetComponent<Button>();
        if (woodLeft != null) woodLeft.onClick.AddListener(() => ChangeWoodWorkers(-1));
        if (woodRight != null) woodRight.onClick.AddListener(() => ChangeWoodWorkers(1));
        
        var darkLeft = darknessPanel?.transform.Find("LeftArrow")?.GetComponent<Button>();
        var darkRight = darknessPanel?.transform.Find("RightArrow")?.GetComponent<Button>();
        if (darkLeft != null) darkLeft.onClick.AddListener(() => ChangeDarknessWorkers(-1));
        if (darkRight != null) darkRight.onClick.AddListener(() => ChangeDarknessWorkers(1));
        
        var villagersLeft = villagersPanel?.transform.Find("LeftArrow")?.GetComponent<Button>();
        var villagersRight = villagersPanel?.transform.Find("RightArrow")?.GetComponent<Button>();
        if (villagersLeft != null) villagersLeft.onClick.AddListener(() => ChangeRecruiters(-1));
        if (villagersRight != null) villagersRight.onClick.AddListener(() => ChangeRecruiters(1));
    }
    
    private void OnNavigate(InputAction.CallbackContext context)
    {
        Vector2 input = context.ReadValue<Vector2>();
        
        // Only one axis acts per event, and horizontal wins. The 0.5 threshold means small
        // diagonal or drifting input does nothing.
        if (input.x > 0.5f)
        {
            int newIndex = (selectedPanelIndex + 1) % panels.Length;
            SelectPanel(newIndex);
        }
        else if (input.x < -0.5f)
        {
            // Adding panels.Length keeps the left step non-negative: from 0 it gives (0 − 1 + 3) %
            // 3 = 2, wrapping to the last panel.
            int newIndex = (selectedPanelIndex - 1 + panels.Length) % panels.Length;
            SelectPanel(newIndex);
        }
        else if (input.y > 0.5f)
        {
            AdjustSelectedPanelValue(1);
        }
        else if (input.y < -0.5f)
        {
            AdjustSelectedPanelValue(-1);
        }
    }
    
    private void AdjustSelectedPanelValue(int delta)
    {
        switch (selectedPanelIndex)
        {
            case 0: ChangeWoodWorkers(delta); break;
            case 1: ChangeDarknessWorkers(delta); break;
            case 2: ChangeRecruiters(delta); break;
        }
    }
    
    private void ChangeWoodWorkers(int delta)
    {
        int newValue = woodWorkers + delta;
        // Sacrifices are not subtracted here. For example, 5 villagers with 3 wood workers and 2
        // recruiters leave 0 free, so +1 adds nothing.
        int freeVillagers = currentVillagers - (woodWorkers + recruiters);
        
        if (delta > 0 && newValue > woodWorkers)
        {
            // When fewer villagers are free than requested, only the free ones are added: a delta
            // of 3 with 1 free adds 1.
            if (freeVillagers >= delta)
                woodWorkers = newValue;
            else
                woodWorkers += freeVillagers;
        }
        else if (delta < 0 && newValue >= 0)
        {
            // A decrease below zero is ignored rather than clamped, so −1 at 0 leaves 0.
            woodWorkers = newValue;
        }
        
        woodWorkers = Mathf.Clamp(woodWorkers, 0, maxWoodWorkers);
        
        UpdateWoodUI();
        UpdateEmploymentUI();
        
        if (campfire != null)
            campfire.SetWoodWorkers(woodWorkers);
        
        if (soundManager != null)
        {
            // The sound follows the direction pressed, not whether the value actually moved.
            if (delta > 0)
                soundManager.PlayIncrementSound();
            else if (delta < 0)
                soundManager.PlayDecrementSound();
        }
    }
    
    private void ChangeRecruiters(int delta)
    {
        int newValue = recruiters + delta;
        // Uses the same shared pool as ChangeWoodWorkers, so recruiters and wood workers compete
        // for the same free villagers.
        int freeVillagers = currentVillagers - (woodWorkers + recruiters);
        
        if (delta > 0 && newValue > recruiters)
        {
            if (freeVillagers >= delta)
                recruiters = newValue;
            else
                recruiters += freeVillagers;
        }
        else if (delta < 0 && newValue >= 0)
        {
            recruiters = newValue;
        }
        
        recruiters = Mathf.Clamp(recruiters, 0, maxRecruiters);
        
        UpdateVillagersUI();
        UpdateEmploymentUI();
        
        if (recruitSystem != null)
            recruitSystem.SetRecruiters(recruiters);
        
        if (soundManager != null)
        {
            if (delta > 0)
                soundManager.PlayIncrementSound();
            else if (delta < 0)
                soundManager.PlayDecrementSound();
        }
    }
    
    private void ChangeDarknessWorkers(int delta)
    {
        int newValue = darknessWorkers + delta;
        // The cap is the whole population, not the free villagers. With 5 villagers all employed,
        // sacrifices can still rise to 5, and +1 at 5 leaves 5.
        int freeVillagers = currentVillagers;
        
        if (delta > 0 && newValue > darknessWorkers)
        {
            if (freeVillagers >= newValue)
                darknessWorkers = newValue;
            else
                darknessWorkers = freeVillagers;
        }
        else if (delta < 0 && newValue >= 0)
        {
            darknessWorkers = newValue;
        }
        
        // Applied after the population check, so the count stays within 0..20 even with more
        // villagers.
        darknessWorkers = Mathf.Clamp(darknessWorkers, 0, maxDarknessWorkers);
        
        if (darknessCountText != null)
            darknessCountText.text = darknessWorkers.ToString();
        
        if (darknessSystem != null)
            darknessSystem.SetSacrificeCount(darknessWorkers);
        
        if (soundManager != null)
        {
            if (delta > 0)
                soundManager.PlayIncrementSound();
            else if (delta < 0)
                soundManager.PlayDecrementSound();
        }
        
        Debug.Log($"Жертв назначено: {darknessWorkers} (всего жителей: {currentVillagers})");
    }
    
    private void UpdateWoodUI()
    {
        if (woodCountText != null) woodCountText.text = woodWorkers.ToString();
    }
    
    private void UpdateVillagersUI()
    {
        if (recruitersCountText != null) recruitersCountText.text = recruiters.ToString();
        if (villagersBar != null)
        {
            // The cast avoids integer division: 5 of 60 gives about 0.083 instead of 0. The bar
            // shows population, not recruiters.
            float fillAmount = (float)currentVillagers / maxVillagers;
            villagersBar.fillAmount = fillAmount;
        }
    }
    
    private void UpdateEmploymentUI()
    {
        if (employmentText != null)
        {
            int employed = woodWorkers + recruiters;
            employmentText.text = $"{employed}/{currentVillagers}";
            
            // The first colour marks a fully employed village and the second shows that someone is
            // still free. The hex strings are parsed on every refresh.
            if (employed >= currentVillagers)
            {
                Color grayColor;
                ColorUtility.TryParseHtmlString("#856655", out grayColor);
                employmentText.color = grayColor;
            }
            else
            {
                Color brownColor;
                ColorUtility.TryParseHtmlString("#B88A6B", out brownColor);
                employmentText.color = brownColor;
            }
        }
    }
    
    /// <summary>
    /// Run once from Start to fill the same two bars that Update refreshes every frame, plus the
    /// three count labels.
    /// </summary>
    private void UpdateAllUI()
    {
        UpdateWoodUI();
        UpdateVillagersUI();
        UpdateEmploymentUI();
        
        if (campfire != null && woodBar != null)
        {
            float fillAmount = campfire.currentFuel / campfire.maxFuel;
            woodBar.fillAmount = fillAmount;
        }
        
        if (darknessBar != null && dayNightCycle != null)
            darknessBar.fillAmount = dayNightCycle.DarknessLevel;
        
        if (darknessCountText != null)
            darknessCountText.text = darknessWorkers.ToString();
    }
    
    public void AddVillager(int amount)
    {
        // Only the total changes and no workers are touched. The clamp at maxVillagers drops any
        // excess without notice.
        currentVillagers = Mathf.Clamp(currentVillagers + amount, 0, maxVillagers);
        UpdateVillagersUI();
        UpdateEmploymentUI();
        Debug.Log($"👥 Жителей стало: {currentVillagers}/{maxVillagers}");
    }
    
    public void RemoveVillager(int amount)
    {
        // 1. Вычисляем новое число жителей
        int newVillagers = currentVillagers - amount;
        
        // 2. Проверяем, сколько жителей было занято (лесорубы + рекруты)
        int totalEmployed = woodWorkers + recruiters;
        
        // 3. Вычисляем, сколько рабочих нужно снять
        int clampedVillagers = Mathf.Clamp(newVillagers, 0, maxVillagers);
        
        // Workers are removed only when the new total can't cover them. For example, 6 villagers
        // with 3 wood workers and 3 recruiters losing 5 leaves 1, so 5 must go: recruiters lose
        // all 3 and wood workers lose 2, leaving 1.
        if (clampedVillagers < totalEmployed)
        {
            int toRemove = totalEmployed - clampedVillagers;
            
            // Сначала снимаем рекрутов
            int recruitersToRemove = Mathf.Min(recruiters, toRemove);
            // Recruiters are removed first, so wood gathering keeps its workers as long as
            // possible.
            recruiters -= recruitersToRemove;
            toRemove -= recruitersToRemove;
            
            // Если ещё нужно снять — снимаем лесорубов
            int woodWorkersToRemove = Mathf.Min(woodWorkers, toRemove);
            woodWorkers -= woodWorkersToRemove;
            
            // Обновляем UI и костёр
            UpdateWoodUI();
            UpdateVillagersUI();
            UpdateEmploymentUI();
            
            // Both systems get the trimmed counts in the same call, so they match the labels.
            if (campfire != null)
                campfire.SetWoodWorkers(woodWorkers);
            if (recruitSystem != null)
                recruitSystem.SetRecruiters(recruiters);
        }
        
        // 4. Фиксируем новое значение жителей
        currentVillagers = clampedVillagers;
        // The refreshes inside the branch above ran with the old total, so these calls are what
        // show the new population and employment ratio.
        UpdateVillagersUI();
        UpdateEmploymentUI();
    }
    
    private void SelectPanel(int index)
    {
        // Out-of-range indices are ignored; the wrapping in OnNavigate keeps its indices inside
        // the array.
        if (index < 0 || index >= panels.Length) return;
        
        // A running animation on a panel is stopped first so two coroutines never drive the same
        // transform. The new one starts from the transform's current values, so an interrupted
        // move continues smoothly.
        if (animationCoroutines[selectedPanelIndex] != null)
            StopCoroutine(animationCoroutines[selectedPanelIndex]);
        animationCoroutines[selectedPanelIndex] = StartCoroutine(AnimatePanel(selectedPanelIndex, false));
        
        // If index equals the current one, the deselect just started is stopped on the next lines
        // and replaced by the select animation.
        selectedPanelIndex = index;
        
        if (animationCoroutines[selectedPanelIndex] != null)
            StopCoroutine(animationCoroutines[selectedPanelIndex]);
        animationCoroutines[selectedPanelIndex] = StartCoroutine(AnimatePanel(selectedPanelIndex, true));
        
        if (soundManager != null)
            soundManager.PlayPanelSwitchSound();
    }
    
    private System.Collections.IEnumerator AnimatePanel(int panelIndex, bool isSelected)
    {
        if (panels[panelIndex] == null) yield break;
        
        Transform panel = panels[panelIndex].transform;
        
        // Targets come from the rest pose captured in Awake, so repeated selection never
        // compounds. With the defaults, a selected panel is at rest scale × 1.1 and 15 units
        // lower.
        Vector3 targetScale = isSelected ? originalScales[panelIndex] * hoverScaleAmount : originalScales[panelIndex];
        Vector3 targetPosition = isSelected ? originalPositions[panelIndex] + Vector3.down * hoverDownOffset : originalPositions[panelIndex];
        Vector3 startScale = panel.localScale;
        Vector3 startPosition = panel.localPosition;
        
        float elapsed = 0f;
        
        while (elapsed < animationDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / animationDuration;
            // SmoothStep clamps t, so a last frame that overshoots animationDuration still lands
            // at 1.
            t = Mathf.SmoothStep(0f, 1f, t);
            
            panel.localScale = Vector3.Lerp(startScale, targetScale, t);
            panel.localPosition = Vector3.Lerp(startPosition, targetPosition, t);
            
            yield return null;
        }
        
        // Snapping guarantees the exact final pose. It also covers an animationDuration of 0 or
        // less, where the loop never runs.
        panel.localScale = targetScale;
        panel.localPosition = targetPosition;
    }
    
    /// <summary>
    /// Сбрасывает UI жертвоприношения до 0 (вызывается при конце ночи)
    /// </summary>
    private void ResetSacrificeUI()
    {
        // Only the local counter and its label are reset; SetSacrificeCount is not called from
        // here.
        darknessWorkers = 0;
        
        if (darknessCountText != null)
            darknessCountText.text = "0";
        
        Debug.Log("🕯️ UI жертвоприношения сброшен до 0");
    }
    
    void Update()
    {
        if (campfire != null && woodBar != null)
        {
            // Fuel fraction, recomputed each frame: 160 of 500 gives 0.32.
            float fillAmount = campfire.currentFuel / campfire.maxFuel;
            woodBar.fillAmount = fillAmount;
        }
        
        if (dayNightCycle != null && darknessBar != null)
        {
            darknessBar.fillAmount = dayNightCycle.DarknessLevel;
        }
    }
    
    public int GetWoodWorkers() => woodWorkers;
    public int GetDarknessWorkers() => darknessWorkers;
    public int GetRecruiters() => recruiters;
    public int GetCurrentVillagers() => currentVillagers;
    public int GetEmployed() => woodWorkers + recruiters;
    /// <summary>
    /// Same formula the change methods use for free villagers; sacrifices are not subtracted.
    /// </summary>
    public int GetFreeVillagers() => currentVillagers - (woodWorkers + recruiters);
}
