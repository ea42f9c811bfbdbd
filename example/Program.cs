// The start: loads the scene as scene 0, then reads typed lines until the input ends, running frames
// and printing the screen, read from the scene's objects since no renderer is rebuilt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Each known line other than wait runs exactly one frame of this length after its action.
    /// Engine.Run also steps in 1/60 s frames, so "wait 1" equals sixty such lines.
    /// </summary>
    private const float FrameSeconds = 1f / 60;
    /// <summary>
    /// Printed once at start and again after every line that Play rejects, before that line's
    /// screen.
    /// </summary>
    private const string Lines = "lines: left | right | up | down | space | enter | wait N | click PANEL left|right | menu ITEM";
    /// <summary>
    /// Position i names Scene.JobPanels[i] both for the click command and for the counts row, so
    /// this order must match the order in Scene.Build.
    /// </summary>
    private static readonly string[] PanelNames = { "wood", "sacrifices", "recruiters" };
    /// <summary>
    /// Labels go by position among the sound object's audio sources, so the first six match the
    /// order in which Scene.Build adds them.
    /// </summary>
    private static readonly string[] SourceNames = { "ambient", "fire", "sfx", "songs", "drums", "whisper", "day music", "attack" };
    /// <summary>
    /// State kept between Screen calls to find the panel that is growing. It starts at zeros, so on
    /// the first screen the first panel with any scale above 0.00001 counts as rising.
    /// </summary>
    private static float[] lastScales = new float[3];
    private static int lastSelected;

    public static void Main(string[] args)
    {
        // Number formatting on the screen and the parsing of "wait" then use '.' as the decimal
        // point whatever the machine's culture.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // Must be set before the load, because Build applies these settings each time it runs.
        Scene.Settings = args;
        SceneManager.builders.Add(Scene.Build);
        SceneManager.LoadScene(0);
        Engine.Frame(FrameSeconds);
        Console.WriteLine(Lines);
        Console.WriteLine(Screen());
        // Reads until standard input ends, where ReadLine gives null.
        for (string line; (line = Console.ReadLine()) != null;)
        {
            // An unknown line still gets a screen, after the help line.
            if (!Play(line))
                Console.WriteLine(Lines);
            Console.WriteLine(Screen());
        }
    }

    /// <summary>Does what a typed line says, then runs its frames; false for a line it does not know.</summary>
    public static bool Play(string line)
    {
        // An empty or all-space line leaves no words, so FirstOrDefault gives null and the default
        // case rejects it.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case "left": Scene.Navigate.action.Perform(new Vector2(-1f, 0f)); break;
            case "right": Scene.Navigate.action.Perform(new Vector2(1f, 0f)); break;
            case "up": Scene.Navigate.action.Perform(new Vector2(0f, 1f)); break;
            case "down": Scene.Navigate.action.Perform(new Vector2(0f, -1f)); break;
            // Space both marks the key for the next frame's GetKeyDown and performs the boost
            // action, so either way a script reads it sees the press.
            case "space":
                Input.Press(KeyCode.Space);
                Scene.Boost.action.Perform(1f);
                break;
            case "enter":
                // Without a CanvasGroup, or while it is not interactable, nothing is clicked, but
                // the line still runs its frame and counts as known.
                if (Scene.EndingPanel.GetComponent<CanvasGroup>() is { interactable: true })
                    Scene.Restart.onClick.Invoke();
                break;
            // Needs exactly three words; for example "click sacrifices right" finds index 1 and
            // clicks the RightArrow of the darkness panel.
            case "click" when words.Length == 3 && Array.IndexOf(PanelNames, words[1]) is >= 0 and int panel && words[2] is "left" or "right":
                Scene.Part<Button>(Scene.JobPanels[panel], words[2] == "left" ? "LeftArrow" : "RightArrow").onClick.Invoke();
                break;
            case "menu":
                // Rejoins the remaining words so that a menu item with spaces can match.
                string item = string.Join(' ', words.Skip(1));
                // Searches public and non-public instance methods of every script in Scripts
                // order; the first one whose ContextMenu text equals the item wins.
                var picked = Scene.Scripts.SelectMany(script => script.GetType()
                        .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .Where(method => method.GetCustomAttribute<ContextMenu>()?.menuItem == item)
                        .Select(method => (script, method)))
                    .FirstOrDefault();
                // No match leaves the default tuple, whose method is null.
                if (picked.method == null)
                    return false;
                // Called with no arguments.
                picked.method.Invoke(picked.script, null);
                break;
            // Example: "wait 1.5" runs round(90) = 90 frames, and "wait 0" runs none. It returns
            // here so the usual extra frame below is not added.
            case "wait" when words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
                Engine.Run(seconds);
                return true;
            default:
                return false;
        }
        Engine.Frame(FrameSeconds);
        return true;
    }

    private static string Screen()
    {
        // A disabled fire light shows as 0 whatever its intensity.
        var lines = new List<string> { $"sun {Scene.Sun.intensity:0.###}  fire {(Scene.Fire.enabled ? Scene.Fire.intensity : 0f):0.#}" };

        // The selected panel is the raised one: the one rising now, else the highest above rest size;
        // the last mark stays while no panel moved, as after a line that runs no frame.
        float[] scales = Scene.JobPanels.Select(p => p.transform.localScale.x).ToArray();
        // Example: with last scales [1, 1.2, 1] and now [1, 1.1, 1.05], panel 2 rose, so it is
        // picked. If scales changed but none rose, the largest is picked.
        int selected = scales.SequenceEqual(lastScales) ? lastSelected : Enumerable.Range(0, 3).FirstOrDefault(i => scales[i] > lastScales[i] + 1e-5f, -1);
        if (selected < 0)
            selected = Array.IndexOf(scales, scales.Max());
        lastScales = scales;
        lastSelected = selected;
        if (Visible(Scene.TopPanel))
        {
            lines.Add($"bars: wood {Bar(0):0.000}  darkness {Bar(1):0.000}  villagers {Bar(2):0.000}");
            IEnumerable<string> counts = PanelNames.Select((name, i) =>
            {
                string count = $"{name} {Label(Scene.JobPanels[i], "Count")}";
                // Brackets only appear while the selected panel is above scale 1.
                return i == selected && scales[i] > 1f ? $"[{count}]" : count;
            });
            lines.Add(string.Join("  ", counts) + $"  employed {Scene.Employment.text}");
        }

        var panels = new List<string>();
        if (Visible(Scene.DayPanel))
            panels.Add("day: " + Scene.DayPanel.GetComponent<Image>().sprite?.name);
        if (Visible(Scene.ProphetPanel))
            panels.Add("prophet: " + Label(Scene.ProphetPanel));
        if (Visible(Scene.DayTutorialPanel))
            panels.Add("tutorial: " + Label(Scene.DayTutorialPanel));
        if (Visible(Scene.SpaceTutorialPanel))
            panels.Add("tutorial: " + Label(Scene.SpaceTutorialPanel));
        if (Visible(Scene.EndingPanel))
            panels.Add($"ending: {Label(Scene.EndingPanel, "Title")} - {Label(Scene.EndingPanel, "Description")}");
        if (Visible(Scene.FadePanel))
            panels.Add($"black {Scene.FadePanel.GetComponent<CanvasGroup>()?.alpha ?? 1f:0.00}");
        if (panels.Count > 0)
            lines.Add(string.Join("  |  ", panels));

        // Build adds all three overrides to this profile, so these lookups find them.
        Scene.Profile.TryGet(out Vignette vignette);
        Scene.Profile.TryGet(out ChromaticAberration aberration);
        Scene.Profile.TryGet(out DepthOfField depthOfField);
        lines.Add($"camera fov {Scene.Camera.fieldOfView:0.00}  vignette {vignette.intensity.value:0.00}  aberration {aberration.intensity.value:0.000}"
                  + $"  focal {depthOfField.focalLength.value:0.0}  attack visual {Scene.AttackVisual.localScale.x:0.00}");
        AudioSource[] sources = Scene.Sound.GetComponents<AudioSource>();
        lines.Add("audio " + string.Join("  ", sources.Select((s, i) => $"{SourceNames[i]} {s.volume:0.00}")));
        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// The default child name "Text" is the one that TextPanel creates.
    /// </summary>
    public static string Label(GameObject panel, string child = "Text") => Scene.Part<Text>(panel, child).text;

    public static float Bar(int panel) => Scene.Part<Image>(Scene.JobPanels[panel], "Bar").fillAmount;

    /// <summary>
    /// Only the panel's own active flag is checked, not its parents'. A missing CanvasGroup counts
    /// as fully opaque.
    /// </summary>
    public static bool Visible(GameObject panel) => panel.activeSelf && (panel.GetComponent<CanvasGroup>()?.alpha ?? 1f) > 0f;
}
