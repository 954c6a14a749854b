using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using State = PlayerHandler.State;

// Plays the level that the example builds, one job a test, through the stand-in's frame loop.
public class GameTests
{
    /// <summary>
    /// Reassigned by Load; after a scene reload it still points at the old handler, which is what
    /// the reload test compares against.
    /// </summary>
    PlayerHandler handler;

    public GameTests()
    {
        Load(false);
    }

    /// <summary>
    /// Engine.Reset must come first: Build adds to the world without clearing it, and Find returns
    /// the first object with a given name, so old objects would answer.
    /// </summary>
    void Load(bool oneController)
    {
        Engine.Reset();
        Level.Build(oneController);
        handler = Get<PlayerHandler>("Players Handler");
    }

    static T Get<T>(string name)
    {
        return GameObject.Find(name).GetComponent<T>();
    }

    static void Play(params string[] commands)
    {
        foreach (string command in commands)
        {
            Level.Command(command);
        }
    }

    static bool Shown(string panel) => Get<Image>(panel).transform.localScale == Vector3.one;
    static int Shots() => GameObject.FindGameObjectsWithTag("DmgProjectile").Length;
    static LineRenderer Line(Player player) => player.GetComponent<LineRenderer>();

    [Fact]
    public void StartSetsUpInputIdsPowerBoundsAndHud()
    {
        // Set before the first frame, so the 100 asserted below shows that starting the level
        // refills fire power.
        handler.firePower = 0;
        Play("hold Ability_B", "run 0.1");
        Assert.True(handler.playerB.abilityActive);
        Assert.False(handler.playerA.abilityActive);
        Assert.Equal(100f, handler.firePower);
        // Matches the camera's orthographic size of 5 that Build sets, with alignWithCamSize on.
        Assert.Equal(new Vector3(5, 5, 1), handler.maxPos);
        Assert.Same(Get<EntityHandler>("Players Handler"), handler.entity);
        Assert.Equal(Vector3.zero, Get<Image>("Panel_Menu").transform.localScale);
    }

    [Fact]
    public void OneControllerGivesPlayerBTheA2Inputs()
    {
        // Resets the world the constructor built and rebuilds it with one controller.
        Load(true);
        Play("hold Ability_A2", "axis Horizontal_A2 -1", "run 1");
        Assert.True(handler.playerB.abilityActive);
        Assert.False(handler.playerA.abilityActive);
        // B starts at x 2 with speed 3; one second of axis -1 gives 2 - 3 = -1.
        Assert.Equal(-1, handler.playerB.transform.position.x, 2);
    }

    [Fact]
    public void PlayersMoveByTheirOwnAxesAndFaceEachOther()
    {
        // A moves right from -2 to 1 and B moves up from (2, 0) to (2, 3); then both axes return
        // to zero for six more frames.
        Play("axis Horizontal_A 1", "axis Vertical_B 1", "run 1", "axis Horizontal_A 0", "axis Vertical_B 0", "run 0.1");
        Assert.Equal(1, handler.playerA.transform.position.x, 3);
        Assert.Equal(3, handler.playerB.transform.position.y, 3);
        // Seen from A, B lies at (1, 3), and 18.43 degrees is the angle whose tangent is 1/3; B's
        // 161.57 is 180 minus that.
        Assert.Equal(-18.43, handler.playerA.transform.eulerAngles.z, 2);
        Assert.Equal(161.57, handler.playerB.transform.eulerAngles.z, 2);
    }

    [Fact]
    public void HoldingBothAbilitiesDropsTheLineUntilCooldown()
    {
        Play("hold Ability_A", "run 1");
        Assert.True(Line(handler.playerA).enabled);
        Play("hold Ability_B", "run 1");
        Assert.False(Line(handler.playerA).enabled);
        Assert.False(Line(handler.playerB).enabled);
        Assert.Equal(80, handler.firePower, 0);
        Play("run 4.1");
        Assert.True(handler.cooldown);
        Assert.True(Line(handler.playerA).enabled);
        Assert.Equal("disabled", Line(handler.playerB).material.name);

        // Cooldown ends only once power is back to the required fraction.
        handler.cooldownRequirement = 0.5f;
        Play("run 1.5");
        Assert.True(handler.cooldown);
        Play("run 0.2");
        Assert.False(handler.cooldown);
    }

    [Fact]
    public void ShotOnTheLineDamagesTheTeamAndIsDestroyed()
    {
        // The first shot sits between the players at x -2 and 2, with zero direction since its
        // direction words are missing; the second is off the line.
        Play("shot 0 0", "shot 0 3", "run 0.1");
        Assert.Equal(95f, handler.entity.health);
        // The hit shot is gone and the stray one remains.
        Assert.Equal(1, Shots());
    }

    [Fact]
    public void ShotDoesNoDamageWhileInvincibleOrWhileTheLineIsDropped()
    {
        handler.powerup = State.absorb;
        Play("press UsePowerup", "run 0.1", "shot 0 0", "run 0.1");
        Assert.Equal(100f, handler.entity.health);
        Assert.True(Get<AudioSource>("Audio_Absorb").isPlaying);

        // After run 5 the absorb state from the first part is over, so the second shot meets only
        // the dropped line.
        Play("run 5", "hold Ability_A", "hold Ability_B", "run 0.1", "shot 0 0", "run 0.1");
        Assert.Equal(100f, handler.entity.health);
        Assert.Equal(1, Shots());
    }

    [Fact]
    public void HealthLineShrinksEvenlyWithinTheBounds()
    {
        handler.playerA.transform.position = new Vector3(-8, 0, 0);
        Play("run 0.1");
        handler.entity.health = 50;
        Play("run 0.01");
        Assert.Equal(new Vector3(-3.25f, 0, -0.5f), Line(handler.playerA).GetPosition(0));
        Assert.Equal(new Vector3(0.25f, 0, -0.5f), Line(handler.playerA).GetPosition(1));
        Assert.Equal(new Vector3(-5, 0, 0), Line(handler.playerB).GetPosition(0));
        Assert.Equal(new Vector3(2, 0, 0), Line(handler.playerB).GetPosition(1));
        Assert.Equal("default", Line(handler.playerB).material.name);
    }

    [Fact]
    public void PowerupTouchingAPlayerIsHeldInsteadOfTheLastAndDisappears()
    {
        // The second power-up overlaps B's 1 by 1 box: they are 0.5 apart in y, and 0.5 * 2 = 1 is
        // less than 1 + 0.5, so the stub fires a trigger enter and heal replaces absorb.
        Play("powerup absorb -2 0", "run 0.1", "powerup heal 2 0.5", "run 0.1");
        Assert.Equal(State.heal, handler.powerup);
        // Find gives null once both power-up objects are flagged destroyed and removed at the end
        // of their frame.
        Assert.Null(GameObject.Find("Powerup"));
    }

    [Fact]
    public void TimedPowerupIsActiveForItsDuration()
    {
        handler.powerup = State.absorb;
        Play("press UsePowerup", "run 1");
        Assert.Equal(State.absorb, handler.state);
        Assert.Equal(State.none, handler.powerup);
        Assert.Equal("damage", Line(handler.playerB).material.name);
        Assert.Equal(0.8, Get<Image>("Image_Powerup").fillAmount, 1);
        Play("run 4.1");
        Assert.Equal(State.none, handler.state);
    }

    [Fact]
    public void PowerupWithoutDurationOrInstantEntryStaysHeld()
    {
        handler.instantStates = new State[0];
        handler.powerup = State.heal;
        Play("press UsePowerup", "run 0.1");
        Assert.Equal(State.heal, handler.powerup);
        Assert.Equal(State.none, handler.state);
    }

    [Fact]
    public void HealAddsItsShareOfMaxHealthOnceAndNotAboveMax()
    {
        Play("run 0.1");
        // Set after the first frames, because EntityHandler.Start refills health to maxHealth.
        handler.entity.health = 50;
        handler.powerup = State.heal;
        Play("press UsePowerup", "run 1");
        // Going from 50 to 75 is a quarter of the maximum of 100; starting from 90, the same heal
        // stops at 100, which matches the cap in EntityHandler.Heal.
        Assert.Equal(75f, handler.entity.health);
        handler.entity.health = 90;
        handler.powerup = State.heal;
        Play("press UsePowerup", "run 0.1");
        Assert.Equal(100f, handler.entity.health);
    }

    [Fact]
    public void WipeAreaDestroysOnlyShotsNearEitherPlayer()
    {
        handler.powerup = State.wipeArea;
        // One shot is 0.3 above A at (-2, 0), one is 0.3 below B at (2, 0), and one at (0, 3) is
        // far from both; only the last should survive.
        Play("shot -2 0.3", "shot 2 -0.3", "shot 0 3", "press UsePowerup", "run 0.1");
        Assert.Equal(1, Shots());
    }

    [Fact]
    public void MeetUpBringsThePlayersTogetherAndHoldsTheirMovement()
    {
        handler.powerup = State.meetUp;
        Play("axis Vertical_A 1", "press UsePowerup", "run 1");
        Assert.Equal(State.meetUp, handler.state);
        // The test expects y to stay 0 although Vertical_A is held; Build lists meetUp among the
        // immobilized states.
        Assert.Equal(0f, handler.playerA.transform.position.y);
        Assert.True(handler.playerA.transform.position.x > -1.5f);
        Play("axis Vertical_A 0", "run 3");
        Assert.Equal(State.none, handler.state);
        Assert.True(Vector3.Distance(handler.playerA.transform.position, handler.playerB.transform.position) <= handler.meetThresholdDistance);
    }

    [Fact]
    public void DeathCountsInLevelSettingsAndRestoresHealth()
    {
        Play("run 0.1");
        handler.entity.health = 5;
        Play("shot 0 0", "run 0.1");
        Assert.Equal(1, Get<LevelSettings>("LevelSettings").deaths);
        Assert.Equal(100f, handler.entity.health);
    }

    [Fact]
    public void MatchStopsAtZeroTimeAndEscapeThenLoadsSceneZero()
    {
        // This time runs out within the six frames of the next run 0.1.
        handler.gameTime = 0.05f;
        Play("run 0.1", "hold Ability_A", "hold Ability_B", "run 0.1");
        Assert.True(Shown("Panel_WinScreen"));
        // With timeScale 0, every later frame has a deltaTime of 0, and the line stays up although
        // both abilities are held.
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Line(handler.playerA).enabled);
        Play("press Escape", "run 0.1");
        // Escape on the win screen requests scene 0; at the end of that frame Engine.Frame clears
        // the world and calls the loader that Build registered, so Find returns a new handler.
        Assert.NotSame(handler, Get<PlayerHandler>("Players Handler"));
        Assert.False(Shown("Panel_WinScreen"));
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void TimeRunningOutClosesAnOpenPauseMenuFirst()
    {
        Play("press Escape", "run 0.1");
        handler.gameTime = 0;
        Play("run 0.1");
        Assert.False(Shown("Panel_Menu"));
        Assert.True(Shown("Panel_WinScreen"));
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void ShotsDecayAndLeaveWithTheBounds()
    {
        // The second shot starts 0.1 inside the x bound of 5 and moves in direction (1, 0); the
        // first, at (0, 3), has no direction and is left to decay.
        Play("shot 0 3", "shot 4.9 -3 1 0", "run 0.5");
        Assert.Equal(1, Shots());
        Play("run 3.6");
        Assert.Equal(0, Shots());
    }

    [Fact]
    public void SpeakerPlaysTheNamedSourceAndKeepsThePitchForAnEmptyRange()
    {
        Play("run 0.1");
        AudioSource source = Get<AudioSource>("Audio_Absorb");
        Get<Speaker>("Speaker").PlaySound("Absorb", 2, 2.5f);
        Assert.True(source.isPlaying);
        Assert.InRange(source.pitch, 2, 2.5f);
        float pitch = source.pitch;
        // With no range given, the pitch from the previous call must stay.
        Get<Speaker>("Speaker").PlaySound("Absorb");
        Assert.Equal(pitch, source.pitch);
    }

    [Fact]
    public void HudShowsPowerHeldPowerupTimeAndCooldownMarker()
    {
        handler.cooldownRequirement = 0.25f;
        handler.powerup = State.meetUp;
        Play("run 1");
        Image fireBar = Get<Image>("Image_FirePower");
        Assert.Equal(270f, Get<Image>("Image_CooldownIndicator").transform.eulerAngles.z);
        Assert.Equal("119", Get<Text>("Text_GameTime").text);
        Assert.Equal("MeetUp", Get<Text>("Text_Ability").text);
        Assert.Same(Get<UIManager>("Canvas").icons[2], Get<Image>("Image_Icon").sprite);
        Assert.True(fireBar.transform.localScale.x < 0.01f);

        // In cooldown the bar fills with the regen colour; with nothing active the power-up bar is empty.
        handler.cooldownRequirement = 1;
        handler.firePower = 40;
        handler.cooldown = true;
        handler.powerupCounter = 3;
        Play("run 1");
        Assert.Equal(0.7, fireBar.fillAmount, 2);
        Assert.True(fireBar.color.r < 0.01f);
        Assert.Equal(Vector3.one, fireBar.transform.localScale);
        Assert.Equal(0f, Get<Image>("Image_Powerup").fillAmount);
    }

    [Fact]
    public void EscapeTogglesThePauseMenuAndKeysResumeOrQuit()
    {
        Play("press Escape", "run 0.1");
        Assert.True(Shown("Panel_Menu"));
        Assert.Equal(0f, Time.timeScale);
        Assert.False(Get<AudioListener>("Main Camera").enabled);
        Assert.True(Get<Button>("Button_Exit").interactable);
        Play("press Escape", "run 0.1");
        Assert.False(Shown("Panel_Menu"));
        Assert.False(Get<Button>("Button_Exit").interactable);
        Play("press Escape", "run 0.1", "press 1", "run 0.1");
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Get<AudioListener>("Main Camera").enabled);
        Play("press Escape", "run 0.1", "press 2", "run 0.1");
        Assert.True(Engine.quit);

        StringWriter error = new StringWriter();
        // The stub's Debug.LogError writes to Console.Error, so the message lands in this writer.
        Console.SetError(error);
        Get<UIManager>("Canvas").ActivateOption("Back");
        Assert.Contains("Invalid menu option.", error.ToString());
    }
}
