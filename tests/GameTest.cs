using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using Xunit;

// The stand-in engine is one static world, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Loads the example's scene as the program does and plays it through the same typed lines.</summary>
public abstract class GameTest
{
    /// <summary>No darkness growth and no attacks, so that a test can go through days and nights.</summary>
    protected static readonly string[] Calm =
    {
        "DarknessSystem.darknessGrowthRate=0", "DarknessSystem.darknessPowerGrowthRate=0",
        "DarknessSystem.maxAttackCooldown=1000", "DarknessSystem.minAttackCooldown=1000"
    };

    static GameTest()
    {
        Console.SetError(TextWriter.Null);
        SceneManager.builders.Add(Scene.Build);
    }

    /// <summary>A fresh scene with these settings, after its first frame.</summary>
    protected static void Load(params string[] settings)
    {
        Time.timeScale = 1f;
        Scene.Settings = settings;
        SceneManager.LoadScene(0);
        Engine.Frame(1f / 60);
    }

    protected static void Load(string[] settings, params string[] more) => Load(settings.Concat(more).ToArray());

    protected static void Run(float seconds) => Engine.Run(seconds);

    protected static void Play(params string[] lines)
    {
        foreach (string line in lines)
            Assert.True(Program.Play(line));
    }

    protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    protected static void ToDay()
    {
        Find<DayNightCycle>().ForceDay();
        Run(5.1f);
    }

    protected static void ToNight()
    {
        Find<DayNightCycle>().ForceNight();
        Run(5.1f);
    }

    protected static string Count(int panel) => Program.Label(Scene.JobPanels[panel], "Count");

    protected static float Focal() => Scene.Profile.TryGet(out DepthOfField blur) ? blur.focalLength.value : -1f;

    protected static AudioSource Source(int index) => Scene.Sound.GetComponents<AudioSource>()[index];
}
