using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>One test for each of the game's jobs, played as the program plays them.</summary>
public class JobTests : GameTest
{
    [Fact]
    public void Start_FadesInFromBlack_ClearsTheBlur_AndBeginsTheFirstNight()
    {
        Load();
        // Only one 1/60 s frame has run, so the fade from black has barely begun.
        Assert.True(Scene.FadePanel.GetComponent<CanvasGroup>().alpha > 0.99f);
        // Focal returns -1 when the profile has no depth of field, so this also proves that the
        // effect exists.
        Assert.True(Focal() > 149f);
        Assert.True(Find<DayNightCycle>().IsNight);
        // 0.005 is the same night intensity that the DayNightCycle test expects after a forced
        // night.
        Assert.Equal(0.005f, Scene.Sun.intensity);

        // Two seconds let the fade panel finish and deactivate, but the blur needs about eight
        // seconds in all to reach a focal length of 1.
        Run(2f);
        Assert.False(Scene.FadePanel.activeSelf);
        Run(6f);
        Assert.Equal(1f, Focal());
    }

    [Fact]
    public void DayNightCycle_FadesTheSun_AndDarknessShortensDaysAndLengthensNights()
    {
        // Calm stops darkness growth, so darkness stays at its starting 0.15 and the scaled
        // durations stay fixed.
        Load(Calm);
        DayNightCycle cycle = Find<DayNightCycle>();
        Run(1f);
        Assert.InRange(cycle.GetRemainingTime(), 67.9f, 68.05f); // 60 s night * (1 + darkness 0.15)

        // After 1 + 68.5 s the roughly 68 s night is over and the transition has begun: IsNight
        // still holds while the sun sits between its night and day intensities.
        Run(68.5f);
        Assert.True(cycle.IsNight);
        Assert.InRange(Scene.Sun.intensity, 0.01f, 0.5f);
        // Five more seconds finish the transition, which is why the ToDay and ToNight helpers wait
        // 5.1 s.
        Run(5f);
        Assert.True(cycle.IsDay);
        Assert.Equal(1f, Scene.Sun.intensity);
        Assert.InRange(cycle.GetRemainingTime(), 50f, 51f); // 60 s day * (1 - 0.15)

        // ForceNight starts the same transition at once, so 5.1 s later it has just ended.
        cycle.ForceNight();
        Run(5.1f);
        Assert.True(cycle.IsNight);
        Assert.Equal(0.005f, Scene.Sun.intensity);
        cycle.ForceDay();
        Run(5.1f);
        Assert.True(cycle.IsDay);
    }

    [Fact]
    public void Campfire_BurnsAtNight_WoodWorkersGatherByDay_AndTheFireFollowsTheFuel()
    {
        Load(Calm);
        Campfire campfire = Find<Campfire>();
        Run(10f);
        Assert.InRange(campfire.currentFuel, 149.8f, 150f);
        Assert.InRange(Scene.Fire.intensity, 85f, 110f);
        // The particle child is found by name with the stub's Transform.Find, which looks only at
        // direct children.
        var particles = Scene.Fire.transform.Find("Fire").GetComponent<ParticleSystem>();
        Assert.True(particles.isPlaying);
        // Size is expected to scale linearly with fuel, from 1.2 with none to 6.5 at the 500
        // maximum: for example, 150 fuel gives 1.2 + 5.3 × 0.3 = 2.79.
        Assert.Equal(Mathf.Lerp(1.2f, 6.5f, campfire.currentFuel / 500f), particles.main.startSize, 3);

        ToDay();
        Play("up", "up"); // two wood workers: half a log every half second
        float fuel = campfire.currentFuel;
        Run(10f);
        // A gain of 9 to 10 over ten seconds means about one unit a second from the two workers;
        // the lower bound leaves room for the interval that has not yet elapsed.
        Assert.InRange(campfire.currentFuel - fuel, 9f, 10f);
    }

    [Fact]
    public void Boost_CostsFuel_Flashes_RepelsTheAttack_AndPunchesTheCamera()
    {
        // Without Calm, the first attack is under way at 8 s, and it has shrunk the attack visual
        // below scale 1.
        Load();
        Run(8f);
        Campfire campfire = Find<Campfire>();
        Assert.True(Scene.AttackVisual.localScale.x < 1f);
        float fuel = campfire.currentFuel;

        // Space is the boost; it is expected to cost 10 fuel, light the Boost particles, reset the
        // attack visual and end the attack.
        Play("space");
        Assert.InRange(fuel - campfire.currentFuel, 10f, 10.02f);
        Assert.True(Scene.Fire.intensity > 300f);
        Assert.True(Scene.Fire.transform.Find("Boost").GetComponent<ParticleSystem>().isPlaying);
        Assert.Equal(1f, Scene.AttackVisual.localScale.x);
        Assert.False(Find<DarknessSystem>().GetCurrentAttackProgress() > 0f);

        // The camera punch widens the field of view above its resting 60 within a quarter second
        // and settles back below 60.5 by 0.75 s.
        Run(0.25f);
        Assert.True(Scene.Camera.fieldOfView > 61f);
        Run(0.5f);
        Assert.True(Scene.Camera.fieldOfView < 60.5f);
    }

    [Fact]
    public void JobPanels_SelectAndChangeCounts_WithinTheVillagers()
    {
        // Up raises the selected panel's count. Left moves the selection from wood (panel 0) to
        // recruiters (panel 2) and then to sacrifices (panel 1).
        Load();
        Play("up", "up", "up");
        Assert.Equal("3", Count(0));
        Assert.Equal("3/5", Scene.Employment.text);

        Play("left", "up", "up", "up"); // recruiters: only two villagers are free
        Assert.Equal("2", Count(2));
        Assert.Equal("5/5", Scene.Employment.text);
        // Once all five villagers are employed, the employment label takes this colour; at 4/5 it
        // returns to the other colour below.
        Assert.Equal(new Color(0x85 / 255f, 0x66 / 255f, 0x55 / 255f), Scene.Employment.color);

        // Panel 1 is sacrifices: its up still works with 5/5 employed, since sacrifices are not
        // counted in the employment label.
        Play("left", "up");
        Assert.Equal("1", Count(1));
        // After 0.3 s the selected panel has scaled up to 1.1, and the panel just left has
        // returned to 1.
        Run(0.3f);
        Assert.Equal(1.1f, Scene.JobPanels[1].transform.localScale.x, 3);
        Assert.Equal(1f, Scene.JobPanels[2].transform.localScale.x, 3);

        // The click lowers wood from 3 to 2, so employment drops to wood 2 + recruiters 2 = 4.
        Play("click wood left");
        Assert.Equal("2", Count(0));
        Assert.Equal("4/5", Scene.Employment.text);
        Assert.Equal(new Color(0xB8 / 255f, 0x8A / 255f, 0x6B / 255f), Scene.Employment.color);
    }

    [Fact]
    public void Recruiters_AddVillagersByDay()
    {
        // A 4 s base interval with two recruiters gives one villager every two seconds, so 4.1 s
        // adds two to the starting five.
        Load(Calm, "RecruitSystem.baseRecruitInterval=4");
        ToDay();
        Play("left", "up", "up"); // two recruiters: a villager every two seconds
        Run(4.1f);
        Assert.Equal(7, Find<GameManager>().GetCurrentVillagers());
        // Seven villagers are expected to read as 7/60 ≈ 0.1167 on bar 2.
        Assert.Equal(7f / 60, Program.Bar(2), 4);
    }

    [Fact]
    public void Sacrifice_AtNightfall_RemovesVillagers_TrimsRecruitersFirst_AndLowersDarkness()
    {
        Load(Calm);
        Play("up", "up", "left", "up", "up", "up", "left", "up", "up"); // wood 2, recruiters 3, sacrifices 2
        ToDay();
        // At nightfall the 2 sacrifices leave 3 of 5 villagers. Recruiters are cut from 3 to 1 so
        // that wood 2 + recruiters 1 fit the survivors. Darkness falls from 0.15 to 0.05, which is
        // 0.05 for each sacrifice, and the sacrifice count resets to 0.
        ToNight();

        GameManager manager = Find<GameManager>();
        Assert.Equal(3, manager.GetCurrentVillagers());
        Assert.Equal(1, manager.GetRecruiters());
        Assert.Equal(2, manager.GetWoodWorkers());
        Assert.Equal(0.05f, Find<DarknessSystem>().GetDarknessLevel(), 4);
        Assert.Equal("0", Count(1));
    }

    [Fact]
    public void Darkness_Grows_AndAnAttackNotRepelled_KillsEveryVillager()
    {
        // Without Calm, darkness grows from 0.15 to about 0.155 in the first second.
        Load();
        DarknessSystem darkness = Find<DarknessSystem>();
        bool attacked = false;
        darkness.OnAttackStart += duration => attacked = true;
        Run(1f);
        Assert.InRange(darkness.GetDarknessLevel(), 0.154f, 0.156f);

        // By 5 s the first attack has started; with no boost it runs to completion by 13 s, which
        // is expected to kill every villager and raise darkness to its maximum of 1.
        Run(4f);
        Assert.True(attacked);
        Assert.True(Scene.AttackVisual.localScale.x < 1f);
        Run(8f);
        Assert.Equal(0, Find<GameManager>().GetCurrentVillagers());
        Assert.Equal(1f, darkness.GetDarknessLevel());
    }

    [Fact]
    public void Ending_FadesInItsPanel_HidesTheTopPanel_AndFreezesTime()
    {
        Load(Calm);
        // The menu line triggers a test ending, and the time scale drops to 0 at once.
        Play("menu Test Ending - Vill0");
        Assert.Equal(0f, Time.timeScale);

        // The panel fades on unscaled time, so 0.6 s of Run completes it despite the frozen time
        // scale.
        Run(0.6f);
        Assert.Equal("Заброшенная земля", Program.Label(Scene.EndingPanel, "Title"));
        CanvasGroup panel = Scene.EndingPanel.GetComponent<CanvasGroup>();
        Assert.Equal(1f, panel.alpha);
        Assert.True(panel.interactable);
        Assert.Equal(0f, Scene.TopPanel.GetComponent<CanvasGroup>().alpha);
        Run(1f); // the scene's fade-in from black still ends while time is frozen
        Assert.False(Scene.FadePanel.activeSelf);
    }

    [Fact]
    public void Restart_FadesOut_AndReloadsAFreshScene()
    {
        Load();
        Play("menu Test Ending - Dark100");
        Run(0.6f);
        GameManager old = Find<GameManager>();

        // Enter restarts the game: the time scale returns to 1 at once, and after a 1.1 s fade-out
        // the scene is rebuilt with a new GameManager.
        Play("enter");
        Assert.Equal(1f, Time.timeScale);
        Run(1.1f);
        Assert.NotSame(old, Find<GameManager>());
        Assert.False(Scene.EndingPanel.activeSelf);
        Assert.Equal("0/5", Scene.Employment.text);
        Assert.InRange(Find<Campfire>().currentFuel, 159f, 160f);
    }

    [Fact]
    public void DayCounter_ShowsTheDaysLeftEachNightAfterTheFirst_ThenEndsTheGame()
    {
        // With Calm's fixed 0.15 darkness, a night lasts 4 × 1.15 = 4.6 s and a day 0.85 s. With
        // two 0.5 s fades the second night begins about 6.45 s in, so it falls after the 6 s check
        // and before the 8 s one. The third night begins near 12.9 s, before 14 s.
        Load(Calm, "DayCounter.startDayNumber=1", "DayNightCycle.baseDayDuration=1", "DayNightCycle.baseNightDuration=4",
            "DayNightCycle.transitionDuration=0.5");
        Run(6f);
        Assert.False(Scene.DayPanel.activeSelf);
        Run(2f); // the second night
        Assert.True(Program.Visible(Scene.DayPanel));
        Assert.Equal("Day 1", Scene.DayPanel.GetComponent<Image>().sprite.name);

        Run(6f); // the third night
        Assert.Equal("Просветление", Program.Label(Scene.EndingPanel, "Title"));
        Assert.Equal(0, Find<DayCounter>().GetRemainingDays());
    }

    [Fact]
    public void Prophet_SpeaksAnOmenAtDawn_AndShowsTemporaryMessages()
    {
        Load(Calm, "ProphetSystem.morningMessages=Знамение");
        Find<DayNightCycle>().ForceDay();
        Run(1.2f);
        Assert.True(Program.Visible(Scene.ProphetPanel));
        Assert.Equal("Знамение", Program.Label(Scene.ProphetPanel));
        Run(4f);
        Assert.False(Scene.ProphetPanel.activeSelf);

        // A 1 s message is expected to be fully shown at 0.6 s, counting its fade-in, and to be
        // gone by 2.1 s.
        Find<ProphetSystem>().ShowTemporaryMessage("Слушай", 1f);
        Run(0.6f);
        Assert.Equal("Слушай", Program.Label(Scene.ProphetPanel));
        Assert.Equal(1f, Scene.ProphetPanel.GetComponent<CanvasGroup>().alpha);
        Run(1.5f);
        Assert.False(Scene.ProphetPanel.activeSelf);
    }

    [Fact]
    public void Tutorial_PromptsForSpaceDuringTheFirstAttack_AndShowsTheFirstDayMessages()
    {
        Load("TutorialSystem.dayMessages=Собирай дрова|Береги огонь");
        // By 7.5 s the first attack has shown the space prompt.
        Run(7.5f);
        Assert.True(Program.Visible(Scene.SpaceTutorialPanel));
        Assert.Equal("Нажми ПРОБЕЛ", Program.Label(Scene.SpaceTutorialPanel));
        Play("space");
        Run(0.3f);
        Assert.False(Scene.SpaceTutorialPanel.activeSelf);

        // The day messages are split on | and shown one after another, the second about three
        // seconds after the first.
        Find<DayNightCycle>().ForceDay();
        Run(6.5f);
        Assert.Equal("Собирай дрова", Program.Label(Scene.DayTutorialPanel));
        Assert.True(Program.Visible(Scene.DayTutorialPanel));
        Run(3f);
        Assert.Equal("Береги огонь", Program.Label(Scene.DayTutorialPanel));
    }

    [Fact]
    public void Camera_ClearsTheBlur_AndFollowsAttacksAndDarkness()
    {
        Load();
        // By 9 s the blur has cleared. The first attack pushes the vignette above 0.5 and narrows
        // the field of view below its resting 60, and chromatic aberration is expected at half the
        // darkness level.
        Run(9f);
        Assert.Equal(1f, Focal());
        Scene.Profile.TryGet(out Vignette vignette);
        Scene.Profile.TryGet(out ChromaticAberration aberration);
        Assert.True(vignette.intensity.value > 0.5f);
        Assert.True(Scene.Camera.fieldOfView < 59.9f);
        Assert.Equal(Find<DarknessSystem>().GetDarknessLevel() * 0.5f, aberration.intensity.value, 3);

        Play("space");
        Run(1f);
        // One second after the boost, the vignette is back near its resting value of about 0.2.
        Assert.InRange(vignette.intensity.value, 0.2f, 0.21f);

        // A profile without a depth of field: no blur phase, the vignette follows the attack.
        SceneManager.LoadScene(0);
        // LoadScene called between frames rebuilds the scene at once, so the new Volume can be
        // found straight away and given a fresh profile.
        Find<Volume>().profile = new VolumeProfile();
        Vignette alone = Find<Volume>().profile.Add<Vignette>();
        Run(9f);
        Assert.True(alone.intensity.value > 0.5f);
    }

    [Fact]
    public void SoundMix_FadesIn_FollowsFuelDarknessAndAttacks_AndPlaysOneShots()
    {
        Load();
        // Source indices follow the order in which the sound object's AudioSources were added; per
        // these asserts, 0 is ambient, 1 the fire, 2 one-shots, 3 songs, 6 day music and 7 the
        // attack loop.
        Run(0.5f);
        Assert.True(Source(1).volume < 0.02f); // the fire, while the master volume fades in
        Run(4.5f);
        Assert.InRange(Source(0).volume, 0.49f, 0.5f); // night ambient
        // Fire volume is expected at 0.6 times the fuel fraction: for example, 150 of 500 fuel
        // gives 0.18.
        float fuel = Find<Campfire>().currentFuel / 500f;
        Assert.InRange(Source(1).volume, fuel * 0.6f - 0.01f, fuel * 0.6f + 0.01f);
        float darkness = Find<DarknessSystem>().GetDarknessLevel();
        Assert.InRange(Source(3).volume, darkness * 0.35f - 0.01f, darkness * 0.35f + 0.01f); // songs
        Assert.Equal(0f, Source(6).volume); // no day music at night

        Run(2f);
        Assert.True(Source(7).isPlaying);
        Assert.True(Source(7).volume > 0.1f); // the attack loop

        // Switching panels plays a one-shot recorded on source 2, matched by clip name.
        Play("right");
        Assert.Contains(Source(2).oneShots, shot => shot.clip.name == "panelSwitchSound");
    }
}
