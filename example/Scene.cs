// The game's scene, written as code because scene files are not written: it creates the objects,
// adds their components and sets their serialized fields, as the engine's loader does from a scene.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public static class Scene
{
    /// <summary>
    /// Serialized fields may be public or private, so setting and wiring look at both.
    /// </summary>
    private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    // The two input actions, made once like assets and handed to each new scene.
    public static readonly InputActionReference Navigate = new InputActionReference { name = "Navigate", action = new InputAction() };
    public static readonly InputActionReference Boost = new InputActionReference { name = "Boost", action = new InputAction() };

    /// <summary>Inspector settings, each "Type.field=value", set at every build before the first frame.</summary>
    public static string[] Settings = Array.Empty<string>();

    // What the screen shows, kept at each build.
    public static Light Sun;
    public static Light Fire;
    public static GameObject TopPanel;
    /// <summary>Wood, darkness and villagers, each with a Bar image and a Count text.</summary>
    public static GameObject[] JobPanels;
    public static Text Employment;
    public static GameObject DayPanel;
    public static GameObject ProphetPanel;
    public static GameObject DayTutorialPanel;
    public static GameObject SpaceTutorialPanel;
    public static GameObject EndingPanel;
    public static GameObject FadePanel;
    public static Button Restart;
    public static Camera Camera;
    public static VolumeProfile Profile;
    public static Transform AttackVisual;
    /// <summary>Holds the sound manager and all its audio sources.</summary>
    public static GameObject Sound;
    /// <summary>The game's scripts, in the order added.</summary>
    public static List<MonoBehaviour> Scripts;

    /// <summary>
    /// Creates the whole scene afresh at each load, resetting Scripts. It then sets fields by hand,
    /// wires systems to each other and lastly applies Settings, so a setting overrides both of the
    /// earlier steps.
    /// </summary>
    public static void Build()
    {
        // The local list is captured by Script below, and the same list is published for Program's
        // menu search.
        var scripts = Scripts = new List<MonoBehaviour>();
        // Adds the component and records it, so that the wiring loop and the settings search can
        // find it.
        T Script<T>(GameObject holder) where T : MonoBehaviour, new()
        {
            T script = holder.AddComponent<T>();
            scripts.Add(script);
            return script;
        }

        Sun = new GameObject("Directional Light").AddComponent<Light>();

        Camera = new GameObject("Main Camera").AddComponent<Camera>();
        CameraController cameraController = Script<CameraController>(Camera.gameObject);
        Volume volume = new GameObject("Post Process").AddComponent<Volume>();
        // The same profile is handed to the volume and kept for Program, which reads the three
        // overrides added next.
        volume.profile = Profile = new VolumeProfile { name = "Post Process" };
        Profile.Add<Vignette>();
        Profile.Add<ChromaticAberration>();
        Profile.Add<DepthOfField>();
        Set(cameraController, "mainCamera", Camera);
        Set(cameraController, "postProcessVolume", volume);
        // A straight line through (0,0) and (1,1) with slope 1 on both keys. Evaluate returns its
        // input inside 0..1, for example 0.25 for 0.25, and clamps to 0 or 1 outside that range.
        Set(cameraController, "chromaticCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));

        Fire = new GameObject("Campfire").AddComponent<Light>();
        Campfire campfire = Script<Campfire>(Fire.gameObject);
        Set(campfire, "fireLight", Fire);
        Set(campfire, "fireParticles", Child("Fire", Fire.transform).AddComponent<ParticleSystem>());
        Set(campfire, "fireParticlesSecond", Child("Fire 2", Fire.transform).AddComponent<ParticleSystem>());
        Set(campfire, "fireParticlesThird", Child("Fire 3", Fire.transform).AddComponent<ParticleSystem>());
        Set(campfire, "boostParticles", Child("Boost", Fire.transform).AddComponent<ParticleSystem>());
        Set(campfire, "boostAction", Boost);

        DarknessSystem darkness = Script<DarknessSystem>(new GameObject("DarknessSystem"));
        AttackVisual = Child("AttackVisual", darkness.transform).transform;
        Set(darkness, "attackVisual", AttackVisual);

        // Gets no serialized fields here, so only the system wiring and the settings below can set
        // any.
        Script<RecruitSystem>(new GameObject("RecruitSystem"));

        Transform canvas = new GameObject("Canvas").transform;
        TopPanel = Child("TopPanel", canvas);
        // Wood, darkness and villagers in this order, the order that Program's PanelNames indexes.
        JobPanels = new[] { JobPanel("WoodPanel", TopPanel), JobPanel("DarknessPanel", TopPanel), JobPanel("VillagersPanel", TopPanel) };
        Employment = Child("Employment", TopPanel.transform).AddComponent<Text>();
        GameManager gameManager = Script<GameManager>(new GameObject("GameManager"));
        string[] jobs = { "wood", "darkness", "villagers" };
        // Field names are built from the job, for example "woodPanel" and "woodBar". Set finds no
        // field for a name that does not exist and throws.
        for (int i = 0; i < jobs.Length; i++)
        {
            Set(gameManager, jobs[i] + "Panel", JobPanels[i]);
            Set(gameManager, jobs[i] + "Bar", Part<Image>(JobPanels[i], "Bar"));
        }
        Set(gameManager, "woodCountText", Part<Text>(JobPanels[0], "Count"));
        Set(gameManager, "darknessCountText", Part<Text>(JobPanels[1], "Count"));
        // The third count field uses "recruiters", not the "villagers" used for its panel and bar
        // fields.
        Set(gameManager, "recruitersCountText", Part<Text>(JobPanels[2], "Count"));
        Set(gameManager, "employmentText", Employment);
        Set(gameManager, "navigateAction", Navigate);

        DayCounter dayCounter = Script<DayCounter>(new GameObject("DayCounter"));
        DayPanel = Child("DayPanel", canvas);
        Set(dayCounter, "dayPanel", DayPanel);
        Set(dayCounter, "dayImage", DayPanel.AddComponent<Image>());
        // Fifteen placeholders named "Day 0" to "Day 14"; Program prints the name of the one
        // shown.
        Set(dayCounter, "daySprites", Enumerable.Range(0, 15).Select(day => new Sprite { name = "Day " + day }).ToList());

        EndingSystem ending = Script<EndingSystem>(new GameObject("EndingSystem"));
        EndingPanel = Child("EndingPanel", canvas);
        FadePanel = Child("FadePanel", canvas);
        // Created under the ending panel, so it lives with that panel.
        Restart = Child("Restart", EndingPanel.transform).AddComponent<Button>();
        Set(ending, "endingPanel", EndingPanel);
        Set(ending, "endingImage", EndingPanel.AddComponent<Image>());
        Set(ending, "endingTitleText", Child("Title", EndingPanel.transform).AddComponent<Text>());
        Set(ending, "endingDescriptionText", Child("Description", EndingPanel.transform).AddComponent<Text>());
        Set(ending, "restartButton", Restart);
        Set(ending, "fadePanel", FadePanel.AddComponent<Image>());
        Set(ending, "topPanel", TopPanel);
        // Every Sprite field of the ending system gets a placeholder named after the field, so
        // none of them stays null.
        Blanks<Sprite>(ending);

        ProphetSystem prophet = Script<ProphetSystem>(new GameObject("ProphetSystem"));
        ProphetPanel = TextPanel("ProphetPanel", canvas);
        Set(prophet, "prophetPanel", ProphetPanel);
        Set(prophet, "prophetText", Part<Text>(ProphetPanel, "Text"));

        TutorialSystem tutorial = Script<TutorialSystem>(new GameObject("TutorialSystem"));
        DayTutorialPanel = TextPanel("DayTutorialPanel", canvas);
        SpaceTutorialPanel = TextPanel("SpaceTutorialPanel", canvas);
        Set(tutorial, "dayTutorialPanel", DayTutorialPanel);
        Set(tutorial, "dayTutorialText", Part<Text>(DayTutorialPanel, "Text"));
        Set(tutorial, "spaceTutorialPanel", SpaceTutorialPanel);
        Set(tutorial, "spaceTutorialText", Part<Text>(SpaceTutorialPanel, "Text"));
        // A setting can replace this list with a '|'-separated value, as the settings loop below
        // shows.
        Set(tutorial, "dayMessages", new List<string>
        {
            "Влево и вправо - выбор работы",
            "Вверх и вниз - жители на этой работе",
            "Ночью жми ПРОБЕЛ, чтобы раздуть костёр",
        });

        // The cycle starts after the day counter, which counts the opening night, and before the sound
        // manager, which sets its opening ambient level before its fade-in.
        DayNightCycle dayNight = Script<DayNightCycle>(Sun.gameObject);
        Set(dayNight, "directionalLight", Sun);

        Sound = new GameObject("SoundManager");
        SoundManager sound = Script<SoundManager>(Sound);
        // Six sources in this order, the order Program's SourceNames labels them by.
        foreach (string source in new[] { "ambientSource", "fireSource", "sfxSource", "songsSource", "drumsSource", "whisperSource" })
            Set(sound, source, Sound.AddComponent<AudioSource>());
        // Every volume curve is the identity line, so the curve's output equals its input within
        // 0..1.
        foreach (string curve in new[] { "fireVolumeCurve", "songsVolumeCurve", "drumsVolumeCurve", "whisperVolumeCurve", "attackVolumeCurve" })
            Set(sound, curve, AnimationCurve.Linear(0f, 0f, 1f, 1f));
        Blanks<AudioClip>(sound);

        // Each reference to one of the game's systems points at the scene's one of that type.
        foreach (MonoBehaviour script in scripts)
        {
            // For each field of each script, the first script whose type fits the field's type is
            // stored. A field typed as a base class, such as MonoBehaviour, gets the first script
            // in the list and loses any value set by Set above.
            foreach (FieldInfo field in script.GetType().GetFields(Fields))
            {
                if (scripts.FirstOrDefault(field.FieldType.IsInstanceOfType) is MonoBehaviour system)
                    field.SetValue(script, system);
            }
        }

        // Settings run last, so they win over both Set and the wiring.
        foreach (string setting in Settings)
        {
            // Splits at the first '.' and the first '='. For example, "DayCounter.n=3" gives type
            // "DayCounter", field "n" and value "3".
            int dot = setting.IndexOf('.');
            int equals = setting.IndexOf('=');
            // An unknown type name makes First throw, and an unknown field name leaves field null,
            // so SetValue fails. Either way, the build stops.
            MonoBehaviour script = scripts.First(s => s.GetType().Name == setting[..dot]);
            FieldInfo field = script.GetType().GetField(setting[(dot + 1)..equals], Fields);
            string value = setting[(equals + 1)..];
            // List<string> fields take '|'-separated items. Other types go through
            // Convert.ChangeType with the invariant culture, so "2.5" becomes 2.5 for a float.
            field.SetValue(script, field.FieldType == typeof(List<string>)
                ? value.Split('|').ToList()
                : Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture));
        }
    }

    /// <summary>Sets a serialized field, as the loader does.</summary>
    public static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, Fields).SetValue(target, value);

    /// <summary>
    /// Looks up a named child under the holder, using the names that JobPanel and TextPanel give.
    /// </summary>
    public static T Part<T>(GameObject holder, string child) => holder.transform.Find(child).GetComponent<T>();

    private static GameObject Child(string name, Transform parent)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent);
        return child;
    }

    /// <summary>
    /// The four child names here are the ones that Build, Program's click command and Bar and Label
    /// look up.
    /// </summary>
    private static GameObject JobPanel(string name, GameObject topPanel)
    {
        GameObject panel = Child(name, topPanel.transform);
        Child("Bar", panel.transform).AddComponent<Image>();
        Child("Count", panel.transform).AddComponent<Text>();
        Child("LeftArrow", panel.transform).AddComponent<Button>();
        Child("RightArrow", panel.transform).AddComponent<Button>();
        return panel;
    }

    private static GameObject TextPanel(string name, Transform canvas)
    {
        GameObject panel = Child(name, canvas);
        Child("Text", panel.transform).AddComponent<Text>();
        return panel;
    }

    /// <summary>A blank placeholder, named after its field, in every field of that asset type.</summary>
    private static void Blanks<T>(MonoBehaviour script) where T : UnityEngine.Object, new()
    {
        // Only fields whose type is exactly T are filled, not lists or arrays of T, and any
        // earlier value is replaced.
        foreach (FieldInfo field in script.GetType().GetFields(Fields).Where(f => f.FieldType == typeof(T)))
            field.SetValue(script, new T { name = field.Name });
    }
}
