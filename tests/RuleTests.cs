/*
 * Checks the rules that the job tests rest on, grouped by the script that holds each rule. Each
 * test loads a fresh scene, mostly with Calm so that darkness stays fixed and no attack
 * interferes. Some tests also change a setting such as Campfire.startFuel=493. A test then drives
 * the scene through typed lines, Run, or direct calls to the scripts' public methods and fields.
 * The timings reuse the job tests' landmarks: 5.1 s per forced transition, and attacks around 5 to
 * 13 s when Calm is not used.
 */
using UnityEngine;
using Xunit;

/// <summary>The rules that the jobs rest on, grouped by the script that holds them.</summary>
public class RuleTests : GameTest
{
    [Fact]
    public void GameManager_RaisesTakeOnlyFreeVillagers_LoweringStopsAtZero_AndCountsAreCapped()
    {
        Load(Calm);
        GameManager manager = Find<GameManager>();
        // Three wood workers and two recruiters employ all five villagers, so the recruiters'
        // third up is refused.
        Play("up", "up", "up", "left", "up", "up", "up");
        Assert.Equal(3, manager.GetWoodWorkers());
        Assert.Equal(2, manager.GetRecruiters());

        Play("left", "up", "up", "up", "up", "up", "up"); // sacrifices count against all villagers, employed or not
        Assert.Equal(5, manager.GetDarknessWorkers());
        // Right from sacrifices goes back to recruiters, and three downs from two stop at zero.
        Play("right", "down", "down", "down");
        Assert.Equal(0, manager.GetRecruiters());

        // With 25 villagers, 22 ups would take wood from 3 to 25, but the count stops at 20.
        manager.AddVillager(20);
        Play("right");
        for (int i = 0; i < 22; i++)
            Play("up");
        Assert.Equal(20, manager.GetWoodWorkers());
    }

    [Fact]
    public void DayNightCycle_TheTimerStopsDuringAFade_AndAForceWaitsForTheFadeToEnd()
    {
        Load(Calm);
        DayNightCycle cycle = Find<DayNightCycle>();
        // After 1 s the forced fade is still running, so the timer must not move over the next 2
        // s. The second ForceDay, given mid-fade, must still leave day 2.1 s later.
        cycle.ForceDay();
        Run(1f);
        float remaining = cycle.GetRemainingTime();
        Run(2f);
        Assert.Equal(remaining, cycle.GetRemainingTime());
        cycle.ForceDay();
        Run(2.1f);
        Assert.True(cycle.IsDay);
    }

    [Fact]
    public void Campfire_DoesNotBurnByDay_AndGathersNoMoreThanMaxFuel()
    {
        // By day, nothing burns, and five workers would carry 493 past 500 in 5 s, so the fuel
        // must stop at exactly 500.
        Load(Calm, "Campfire.startFuel=493");
        Campfire campfire = Find<Campfire>();
        ToDay();
        float fuel = campfire.currentFuel;
        Run(2f);
        Assert.Equal(fuel, campfire.currentFuel);

        Play("up", "up", "up", "up", "up");
        Run(5f);
        Assert.Equal(500f, campfire.currentFuel);
    }

    [Fact]
    public void Campfire_FadesOverTheLastSeconds_AndGoesOutWithoutFuel()
    {
        // Twelve units of fuel, with five left at 7 s, run out near 12 s, so the checks at 7 s and
        // 13 s fall inside the fade and after it.
        Load(Calm, "Campfire.startFuel=12");
        Run(1f);
        Assert.True(Scene.Fire.intensity > 85f);
        Run(6f); // five seconds of fuel left: half way through the fade
        Assert.InRange(Scene.Fire.intensity, 42f, 56f);
        Run(6f);
        Assert.False(Scene.Fire.enabled);
        Assert.False(Scene.Fire.transform.Find("Fire").GetComponent<ParticleSystem>().isPlaying);
    }

    [Fact]
    public void Campfire_RefusesABoostByDay_AndWithoutFuel()
    {
        Load(Calm);
        Campfire campfire = Find<Campfire>();
        ToDay();
        float fuel = campfire.currentFuel;
        Play("space");
        Assert.Equal(fuel, campfire.currentFuel);

        ToNight();
        // Setting the field directly empties the fire; the boost must then do nothing, with no
        // particles and the field of view still at 60.
        campfire.currentFuel = 0f;
        Play("space");
        Assert.False(Scene.Fire.transform.Find("Boost").GetComponent<ParticleSystem>().isPlaying);
        Run(0.2f);
        Assert.Equal(60f, Scene.Camera.fieldOfView);
    }

    [Fact]
    public void DarknessSystem_AttacksComeSoonerAndShorterWithMoreDarkness()
    {
        // With darkness held at 0.5, the first attack is expected between 2.7 and 2.8 s, lasting
        // about 5.45 to 5.5 s; a duration still at 0 means that OnAttackStart has not fired.
        Load("DarknessSystem.startingDarkness=0.5", "DarknessSystem.darknessGrowthRate=0");
        float duration = 0f;
        Find<DarknessSystem>().OnAttackStart += d => duration = d;
        Run(2.7f);
        Assert.Equal(0f, duration);
        Run(0.1f); // the cooldown is 2.75 s
        Assert.InRange(duration, 5.45f, 5.5f);
    }

    [Fact]
    public void DarknessSystem_SacrificesAreCappedAtTheLivingVillagers()
    {
        // Ten sacrifices against five villagers are cut to five, so darkness drops by 5 × 0.05 =
        // 0.25, from 0.6 to 0.35.
        Load(Calm, "DarknessSystem.startingDarkness=0.6");
        DarknessSystem darkness = Find<DarknessSystem>();
        darkness.SetSacrificeCount(10);
        ToDay();
        ToNight();
        Assert.Equal(0, Find<GameManager>().GetCurrentVillagers());
        Assert.Equal(0.35f, darkness.GetDarknessLevel(), 4);
    }

    [Fact]
    public void EndingSystem_ChecksDarknessFirst_AndShowsOnlyTheFirstEnding()
    {
        // The empty fire and full darkness both hold at once. The darkness ending must win, and
        // the later TestWood0 must not replace it.
        Load(Calm);
        Find<Campfire>().currentFuel = 0f;
        Find<DarknessSystem>().AddDarkness(1f);
        EndingSystem ending = Find<EndingSystem>();
        ending.CheckEndingImmediately();
        ending.TestWood0();
        Run(0.25f); // the panel fades in on unscaled time while time stands still
        Assert.Equal("Вечная тьма", Program.Label(Scene.EndingPanel, "Title"));
        // Alpha near 0.5 and not yet interactable: the panel becomes interactable only once fully
        // shown, which the Ending job test sees at 0.6 s.
        Assert.InRange(Scene.EndingPanel.GetComponent<CanvasGroup>().alpha, 0.4f, 0.6f);
        Assert.False(Scene.EndingPanel.GetComponent<CanvasGroup>().interactable);
    }

    [Fact]
    public void EndingSystem_PollingFindsAnEmptyFireBeforeAnEmptyVillage()
    {
        // With both the fire and the village empty, the ending found by polling within 0.6 s must
        // be the fire's.
        Load(Calm);
        Find<Campfire>().currentFuel = 0f;
        Find<GameManager>().RemoveVillager(5);
        Run(0.6f);
        Assert.Equal("Холодная смерть", Program.Label(Scene.EndingPanel, "Title"));
    }

    [Fact]
    public void RecruitSystem_WaitsAtLeastASecond_AndRecruitsNobodyAtNight()
    {
        // Five recruiters on a 2 s base would wait 0.4 s, but the wait is held to at least 1 s, so
        // 2.05 s adds two villagers, 5 to 7.
        Load(Calm, "RecruitSystem.baseRecruitInterval=2");
        GameManager manager = Find<GameManager>();
        ToDay();
        Play("left", "up", "up", "up", "up", "up");
        Run(2.05f);
        Assert.Equal(7, manager.GetCurrentVillagers());

        ToNight();
        int villagers = manager.GetCurrentVillagers();
        Run(3f);
        Assert.Equal(villagers, manager.GetCurrentVillagers());
    }

    [Theory]
    [InlineData("boost")]
    [InlineData("OnSpacePressed")]
    [InlineData("ResetTutorial")]
    public void TutorialSystem_TheSpacePromptGoesAway(string how)
    {
        // Runs once for each way of removing the prompt: performing the boost action with value 1,
        // calling OnSpacePressed, or calling ResetTutorial.
        Load();
        Run(7.5f);
        Assert.True(Program.Visible(Scene.SpaceTutorialPanel));
        if (how == "boost")
            Scene.Boost.action.Perform(1f);
        else if (how == "OnSpacePressed")
            Find<TutorialSystem>().OnSpacePressed();
        else
            Find<TutorialSystem>().ResetTutorial();
        Run(0.3f);
        Assert.False(Scene.SpaceTutorialPanel.activeSelf);
    }

    [Fact]
    public void TutorialSystem_ShowsTheDayMessagesOnlyOnTheFirstDay()
    {
        // The single message has closed within 4 s of the first dawn, and the second day must not
        // show it again.
        Load(Calm, "TutorialSystem.dayMessages=Собирай дрова");
        ToDay();
        Run(4f);
        Assert.False(Scene.DayTutorialPanel.activeSelf);
        ToNight();
        ToDay();
        Run(1f);
        Assert.False(Scene.DayTutorialPanel.activeSelf);
    }

    [Fact]
    public void ProphetSystem_SpeaksABuiltInOmenAtDawnOnly()
    {
        // No morning messages are set, so a built-in omen ending in an ellipsis is expected.
        Load(Calm);
        Find<DayNightCycle>().ForceDay();
        Run(1.2f);
        Assert.True(Program.Visible(Scene.ProphetPanel));
        Assert.EndsWith("...", Program.Label(Scene.ProphetPanel));
        Run(5f);
        // Forcing night after the omen has closed must not bring the panel back.
        Find<DayNightCycle>().ForceNight();
        Run(1.5f);
        Assert.False(Scene.ProphetPanel.activeSelf);
    }

    [Fact]
    public void SoundManager_ATransitionFadesTheMix_AndTheDayBringsDayMusic()
    {
        // After 5 s the master fade-in is done. Partway into the day transition, ambient and fire
        // are silent and the transition one-shot has played; 2.5 s later the ambient has switched
        // to the day clip and the day music is near 0.4.
        Load(Calm);
        Run(5f);
        Find<DayNightCycle>().ForceDay();
        Run(4.5f);
        Assert.Equal(0f, Source(0).volume);
        Assert.Equal(0f, Source(1).volume);
        Assert.Contains(Source(2).oneShots, shot => shot.clip.name == "dayTransitionSound");
        Run(2.5f);
        Assert.InRange(Source(0).volume, 0.49f, 0.5f);
        Assert.Equal("dayAmbient", Source(0).clip.name);
        Assert.InRange(Source(6).volume, 0.39f, 0.4f);
    }

    [Fact]
    public void SoundManager_TheAttackLoopStopsWhenAnAttackCompletes()
    {
        // Without Calm, the attack loop plays by 8 s. With no boost the attack completes before 13
        // s, which must stop the loop and zero its volume.
        Load();
        Run(8f);
        Assert.True(Source(7).isPlaying);
        Run(5f);
        Assert.False(Source(7).isPlaying);
        Assert.Equal(0f, Source(7).volume);
    }
}
