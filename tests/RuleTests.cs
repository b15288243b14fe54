/*
 * Most classes here check one component's rules in isolation. A small Build helper opens a tiny
 * scene through Level.Open with only the objects that rule needs and returns the components, while
 * tests that need the whole level call Level.Load. Time is advanced either with Level.Run wait
 * commands or directly with Engine.Frame. The tests then assert on thresholds, clamps, formats and
 * event counts. Because Level.Open resets the engine before building, a test can rebuild several
 * times to compare settings side by side.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Правила, на которых стоят работы: пороги, зажимы, форматы, ветки и ошибки.</summary>
public class BatteryRules
{
    /// <summary>
    /// battery is assigned inside the build callback, so the returned value depends on Level.Open
    /// running the build before it returns.
    /// </summary>
    static Battery Build(bool drainWhenIdle = true)
    {
        Battery battery = null;
        Level.Open("Battery", () =>
        {
            var go = new GameObject("Bot");
            go.AddComponent<VacuumStats>();
            battery = go.AddComponent<Battery>();
            battery.drainWhenIdle = drainWhenIdle;
        });
        return battery;
    }

    [Fact]
    public void Standing_drains_at_the_idle_rate_unless_idle_drain_is_off()
    {
        // Two seconds of standing cost 1%, an idle rate of 0.5% per second. With idle drain off,
        // the charge stays at exactly 100.
        var battery = Build();
        Level.Run("wait 2");
        Assert.Equal(99f, battery.Current, 1);

        battery = Build(drainWhenIdle: false);
        Level.Run("wait 2");
        Assert.Equal(100f, battery.Current);
    }

    [Fact]
    public void Low_then_emergency_holds_one_percent_for_five_seconds_then_depletes_once()
    {
        var battery = Build(drainWhenIdle: false);
        int low = 0, emergency = 0, depleted = 0;
        battery.OnLow += () => low++;
        battery.OnEmergencyStarted += () => emergency++;
        battery.OnDepleted += () => depleted++;

        // Draining 80.5 leaves 19.5%, which already counts as low. Draining 19 more would reach
        // 0.5, but the charge is held at 1% and the emergency starts. A further 0.5 still leaves
        // 1.
        battery.Drain(80.5f);
        Assert.Equal(1, low);
        Assert.True(battery.IsLow);
        battery.Drain(19f);
        Assert.Equal(1f, battery.Current, 3);
        Assert.True(battery.IsInEmergency);
        battery.Drain(0.5f);
        Assert.Equal(1f, battery.Current, 3);

        // The hold lasts 5 s: at 4.9 s the battery is not yet empty, and at 5.1 s it is empty and
        // the emergency is over. One more second confirms that no event fires a second time.
        Level.Run("wait 4.9");
        Assert.False(battery.IsEmpty);
        Level.Run("wait 0.2");
        Assert.True(battery.IsEmpty);
        Assert.False(battery.IsInEmergency);
        Level.Run("wait 1");
        Assert.Equal((1, 1, 1), (low, emergency, depleted));
    }

    [Fact]
    public void Charging_ends_the_emergency_recovers_and_counts_the_requested_energy()
    {
        var battery = Build(drainWhenIdle: false);
        int ended = 0, recovered = 0;
        battery.OnEmergencyEnded += () => ended++;
        battery.OnRecovered += () => recovered++;
        // Draining 100 starts the 1% hold. Charging 49 at 3 s, before the 5 s deadline, ends the
        // emergency and fires the recovery once each. Six more seconds then show the hold no
        // longer empties the battery, which stays at 1 + 49 = 50.
        battery.Drain(100f);
        Level.Run("wait 3");
        battery.Charge(49f);
        Assert.False(battery.IsInEmergency);
        Assert.Equal((1, 1), (ended, recovered));
        Level.Run("wait 6");
        Assert.Equal(50f, battery.Current, 3);

        // TotalEnergyCharged of 149 is 49 plus 100. ChargeFull is therefore counted as 100 even
        // though the battery only went from 50 to 100.
        battery.ChargeFull();
        Assert.Equal(100f, battery.Current);
        Assert.Equal(149f, battery.TotalEnergyCharged, 3);
    }
}

public class RobotRules
{
    [Fact]
    public void Boost_is_faster_and_drains_more_and_reverse_uses_the_backward_speed()
    {
        Level.Load();
        var robot = Level.Find<RobotController>();
        var battery = Level.Find<Battery>();
        // Boost gives 119 cm/s, 1.7 times the 70 of a plain drive. A plain run of the same length
        // must drain less than 60% of what the boosted run drained.
        Level.Run("w leftShift 2.5");
        Assert.Equal(119f, robot.CurrentSpeedCmPerSec, 1);
        Assert.True(robot.IsBoosting);
        float boosted = 100f - battery.Current;

        // Each Level.Load rebuilds the scene, so the robot and battery must be fetched again.
        Level.Load();
        robot = Level.Find<RobotController>();
        battery = Level.Find<Battery>();
        Level.Run("w 2.5");
        Assert.True(100f - battery.Current < boosted * 0.6f);

        Level.Load();
        robot = Level.Find<RobotController>();
        Level.Run("s 2.5");
        // Reverse gives 42 cm/s, 0.6 of forward. This is the same ratio as 0.54 to 0.9 in
        // VacuumStatsRules.
        Assert.Equal(42f, robot.CurrentSpeedCmPerSec, 1);
        Assert.True(robot.transform.position.z < -0.5f);
    }

    [Fact]
    public void Turning_fast_cuts_the_speed_and_releasing_brakes_within_the_stop_time()
    {
        Level.Load();
        var robot = Level.Find<RobotController>();
        // Holding W and D together for 1 s cuts the speed to 70 × (1 − 0.25 × 0.35) ≈ 63.9 cm/s,
        // checked to whole cm/s. After 1.5 s straight the speed is back at 70.
        Level.Run("w 3", "w d 1");
        Assert.Equal(70f * (1f - 0.25f * 0.35f), robot.CurrentSpeedCmPerSec, 0);
        Level.Run("w 1.5");
        Assert.Equal(70f, robot.CurrentSpeedCmPerSec, 1);
        // After release the robot is still moving at 0.35 s and has stopped by 0.4 s.
        Level.Run("wait 0.35");
        Assert.True(robot.IsMoving);
        Level.Run("wait 0.05");
        Assert.False(robot.IsMoving);
    }

    [Fact]
    public void An_empty_battery_stops_the_robot()
    {
        Level.Load();
        var robot = Level.Find<RobotController>();
        // Draining 100 starts the 1% hold, which 5.1 s of driving outlasts. The next second of W
        // must neither move the robot in z nor restore its speed.
        Level.Find<Battery>().Drain(100f);
        Level.Run("w 5.1");
        float z = robot.transform.position.z;
        Level.Run("w 1");
        Assert.True(robot.IsDead);
        Assert.Equal(0f, robot.CurrentSpeed);
        Assert.Equal(z, robot.transform.position.z);
    }

    [Fact]
    public void A_wall_stops_the_robot()
    {
        Level.Open("Wall", () =>
        {
            // The floor box is 0.1 tall and centred at 0, so its top at y 0.05 matches the robot's
            // starting height.
            new GameObject("Floor").AddComponent<BoxCollider>().size = new Vector3(20f, 0.1f, 20f);
            var wall = new GameObject("Wall");
            // The wall's near face is at z 1 − 0.1 = 0.9. With a radius of 0.2 the robot must stop
            // at z 0.7 and keep y at 0.05.
            wall.transform.position = new Vector3(0f, 0.5f, 1f);
            wall.AddComponent<BoxCollider>().size = new Vector3(4f, 1f, 0.2f);
            var robot = new GameObject("Robot");
            robot.transform.position = new Vector3(0f, 0.05f, 0f);
            var cc = robot.AddComponent<CharacterController>();
            cc.radius = 0.2f;
            cc.height = 0.4f;
            cc.center = new Vector3(0f, 0.2f, 0f);
            robot.AddComponent<RobotController>().lockCursor = false;
        });
        Level.Run("w 4");
        var t = Level.Find<RobotController>().transform;
        Assert.Equal(0.7f, t.position.z, 2);
        Assert.Equal(0.05f, t.position.y, 2);
    }
}

public class VacuumStatsRules
{
    [Fact]
    public void Levels_are_clamped_and_only_real_changes_are_announced()
    {
        VacuumStats stats = null;
        Level.Open("Stats", () => stats = new GameObject("Bot").AddComponent<VacuumStats>());
        int changes = 0;
        stats.OnStatsChanged += () => changes++;

        // Level 3 gives a forward speed of 0.9 and a backward speed of 0.54. Three changes are
        // announced: SetLevel(3) from 1, SetLevel(9) clamped to 5, and SetLevel(0) clamped to 1.
        // Upgrade at level 5 and SetLevel(5) change nothing and must not raise OnStatsChanged.
        stats.SetLevel(3);
        Assert.Equal(0.9f, stats.ForwardSpeed, 4);
        Assert.Equal(0.54f, stats.BackwardSpeed, 4);
        Assert.Equal(0.4f, stats.IdleDrain);
        stats.SetLevel(9);
        Assert.Equal(5, stats.Level);
        stats.Upgrade();
        stats.SetLevel(5);
        stats.SetLevel(0);
        Assert.Equal(1, stats.Level);
        Assert.Equal(3, changes);
    }
}

public class GameTimerRules
{
    /// <summary>
    /// The prefix and suffix brackets appear in every expected string, so formatting wraps the time
    /// in them.
    /// </summary>
    static GameTimer Build(bool hundredths = false, bool unscaled = false)
    {
        GameTimer timer = null;
        Level.Open("Timer", () =>
        {
            timer = new GameObject("GameTimer").AddComponent<GameTimer>();
            timer.timerLabel = new GameObject("TimerLabel").AddComponent<TextMeshProUGUI>();
            timer.showHundredths = hundredths;
            timer.useUnscaledTime = unscaled;
            timer.prefix = "[";
            timer.suffix = "]";
        });
        return timer;
    }

    [Fact]
    public void Formats_minutes_seconds_and_hundredths()
    {
        var timer = Build(hundredths: true);
        // Subtracting Elapsed makes the total exactly 125.678 s, whatever the build had already
        // counted. That is 2 min 5.678 s, shown as 02:05.67, so hundredths are truncated rather
        // than rounded to .68.
        Engine.Frame(125.678f - timer.Elapsed);
        Assert.Equal("[02:05.67]", timer.timerLabel.text);
        timer = Build();
        // 6000.5 s is 100 minutes, and the minutes are not wrapped into hours.
        Engine.Frame(6000.5f);
        Assert.Equal("[100:00]", timer.GetFormattedTime());
    }

    [Fact]
    public void Stop_keeps_the_final_time_and_reset_zeroes_it()
    {
        var timer = Build();
        // Stopping at 3.5 s freezes the time at 00:03. The 10 s frame that follows and a second
        // StopTimer leave the final time unchanged.
        Engine.Frame(3.5f);
        timer.StopTimer();
        Engine.Frame(10f);
        timer.StopTimer();
        Assert.Equal("[00:03]", timer.GetFinalTime());
        Assert.True(timer.IsStopped);
        // ResetTimer clears both flags and writes 00:00 to the label at once, without running a
        // frame.
        timer.ResetTimer();
        Assert.False(timer.IsStopped || timer.IsRunning);
        Assert.Equal("[00:00]", timer.timerLabel.text);
    }

    [Fact]
    public void Scaled_time_stops_at_a_pause_and_unscaled_time_does_not()
    {
        var timer = Build();
        float start = timer.Elapsed;
        // With timeScale at 0, a 2 s frame leaves the scaled elapsed time unchanged, while the
        // unscaled timer gains the full 2 s. start, taken from the first timer, is reused for the
        // second, so both builds must begin at the same elapsed time.
        Time.timeScale = 0f;
        Engine.Frame(2f);
        Assert.Equal(start, timer.Elapsed);
        timer = Build(unscaled: true);
        Time.timeScale = 0f;
        Engine.Frame(2f);
        Assert.Equal(start + 2f, timer.Elapsed, 4);
    }
}

public class ChargingStationRules
{
    static (ChargingStation station, Battery battery) Build()
    {
        Level.Open("Dock", () =>
        {
            // The bot starts at x 3, outside the dock at the origin. Idle drain is off, so only
            // charging changes the battery.
            var bot = new GameObject("Bot");
            bot.transform.position = new Vector3(3f, 0f, 0f);
            bot.AddComponent<CharacterController>().radius = 0.2f;
            bot.AddComponent<VacuumStats>();
            bot.AddComponent<Battery>().drainWhenIdle = false;
            var dock = new GameObject("Dock");
            dock.AddComponent<BoxCollider>();
            dock.AddComponent<ChargingStation>();
        });
        return (Level.Find<ChargingStation>(), Level.Find<Battery>());
    }

    /// <summary>
    /// Enter moves the robot and runs one frame of Example.FrameSeconds so that the dock registers
    /// the move.
    /// </summary>
    static void Enter(Battery battery, float x)
    {
        battery.transform.position = new Vector3(x, 0f, 0f);
        Engine.Frame(Example.FrameSeconds);
    }

    [Fact]
    public void Absolute_rate_is_fixed_at_awake_and_relative_rate_follows_the_setting()
    {
        var (station, battery) = Build();
        // A plain BoxCollider is a trigger after Awake, so the station must have set it.
        Assert.True(station.GetComponent<Collider>().isTrigger);
        // From 50%, one second in the dock gives 60, an absolute rate of 10% per second fixed at
        // Awake that ignores the later timeToFullCharge of 20. The relative rate gives 100 / 20 =
        // 5% per second, hence 65. The one-frame entry adds too little to show at zero decimals,
        // and both phases count as a single recharge.
        battery.Drain(50f);
        Enter(battery, 0f);
        station.timeToFullCharge = 20f;
        Level.Run("wait 1");
        Assert.Equal(60f, battery.Current, 0);

        station.useAbsoluteRate = false;
        Level.Run("wait 1");
        Assert.Equal(65f, battery.Current, 0);
        Assert.Equal(1, battery.RechargeCount);
    }

    [Fact]
    public void A_full_battery_counts_no_recharge_and_leaving_stops_charging()
    {
        var (station, battery) = Build();
        // A second CharacterController on a child bumper enters the dock along with the bot. A
        // full battery still charges but counts no recharge.
        var bumper = new GameObject("Bumper");
        bumper.transform.SetParent(battery.transform, false);
        bumper.AddComponent<CharacterController>().radius = 0.2f;
        Enter(battery, 0f);
        Assert.True(station.IsCharging);
        Assert.Equal(0, battery.RechargeCount);
        // Moving only the bumper out leaves CurrentRobot on the battery, so one collider leaving
        // does not end the session. Moving the bot itself to x 3 ends it.
        bumper.transform.localPosition = new Vector3(3f, 0f, 0f);
        Engine.Frame(Example.FrameSeconds);
        Assert.Same(battery, station.CurrentRobot);
        Enter(battery, 3f);
        Assert.False(station.IsCharging);
        Assert.Null(station.CurrentRobot);
        // After leaving, a 10% drain stays at 90 for a full second: there is no charging outside
        // the dock and no idle drain.
        battery.Drain(10f);
        Level.Run("wait 1");
        Assert.Equal(90f, battery.Current, 3);
    }
}

public class LevelManagerRules
{
    [Fact]
    public void A_level_without_spots_is_never_complete_and_an_empty_battery_loses()
    {
        // The scene has no dirt spots. TotalSpots is 0, so progress is 0 and the level is not
        // complete; an empty level does not count as won.
        Level.Open("Empty", () =>
        {
            var bot = new GameObject("Bot");
            bot.AddComponent<VacuumStats>();
            bot.AddComponent<Battery>();
            bot.AddComponent<RobotController>().lockCursor = false;
            var level = new GameObject("LevelManager").AddComponent<LevelManager>();
            level.progressLabel = new GameObject("ProgressLabel").AddComponent<TextMeshProUGUI>();
            level.losePanel = new GameObject("LosePanel");
            // The lose clip is one second of mono audio: 44100 samples at 44100 Hz.
            level.loseSound = AudioClip.Create("Lose", 44100, 1, 44100, false);
        });
        var level = Level.Find<LevelManager>();
        Assert.Equal(0, level.TotalSpots);
        Assert.Equal(0f, level.Progress01);
        Assert.False(level.IsComplete);
        Assert.Equal("Очищено: <color=#FFD600>0%</color>", level.progressLabel.text);
        Assert.False(level.losePanel.activeSelf);

        // Draining 100 and waiting past the 5 s hold empties the battery, and that alone must lose
        // the level.
        Level.Find<Battery>().Drain(100f);
        Level.Run("wait 5.1");
        Assert.Equal(LevelManager.LevelState.Lost, level.State);
        Assert.True(level.losePanel.activeSelf);
        Assert.Contains(Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None), a => a.clip == level.loseSound && a.isPlaying);
    }

    [Fact]
    public void After_a_win_F_does_nothing_and_the_motor_is_silent()
    {
        Level.Load();
        var level = Level.Find<LevelManager>();
        var motor = Level.Find<MotorSound>().GetComponent<AudioSource>();
        Level.Run("w 0.5");
        Assert.True(motor.isPlaying);
        // W and F are held after a forced win. The motor must go silent, and F must not reload,
        // since the same LevelManager remains.
        Level.Run("menu LevelManager LevelManager Debug: Force Win", "w f 0.5");
        Assert.False(motor.isPlaying);
        Assert.Same(level, Level.Find<LevelManager>());
        Assert.False(Level.Find<GameTimer>().IsRunning);
    }
}

public class MusicPlayerRules
{
    static MusicPlayer Build(MusicPlayer.RestartBehavior onRestart = MusicPlayer.RestartBehavior.ContinueCurrentTrack,
        float pause = 0f, float crossfade = 1f)
    {
        // A fixed seed makes the random track choices repeat from run to run.
        Random.InitState(7);
        Level.Open("Music", () =>
        {
            var m = new GameObject("MusicPlayer").AddComponent<MusicPlayer>();
            // Three clips of 2 s each: 88200 samples at 44100 Hz.
            m.tracks = Enumerable.Range(1, 3).Select(i => AudioClip.Create("T" + i, 44100 * 2, 1, 44100, false)).ToArray();
            m.onSceneRestart = onRestart;
            m.pauseBetweenTracks = pause;
            m.crossfadeDuration = crossfade;
        });
        return MusicPlayer.GetInstance();
    }

    /// <summary>
    /// Returns every AudioSource on the player and its children, covering both the old and the new
    /// track during a crossfade.
    /// </summary>
    static AudioSource[] Sources(MusicPlayer m) => m.GetComponentsInChildren<AudioSource>();

    [Fact]
    public void A_track_end_starts_another_track_after_the_pause()
    {
        var music = Build(pause: 0.5f);
        int first = music.CurrentIndex;
        // After 2.1 s the 2 s track has ended and the 0.5 s pause is silent. By 2.6 s a different
        // track is playing.
        Level.Run("wait 2.1");
        Assert.False(music.IsPlaying);
        Level.Run("wait 0.5");
        Assert.True(music.IsPlaying);
        Assert.NotEqual(first, music.CurrentIndex);
        Assert.Same(music.tracks[music.CurrentIndex], music.CurrentClip);
    }

    [Fact]
    public void Crossfade_moves_the_volume_from_the_old_track_to_the_new_one()
    {
        var music = Build();
        // The crossfade takes 1 s and ends at volume 0.5. At 0.4 s the new source is at 0.4 × 0.5
        // = 0.2 and the old one at 0.6 × 0.5 = 0.3, and by 1.1 s only the new one plays, at 0.5.
        music.NextTrack();
        Engine.Frame(0.4f);
        Assert.Equal(new[] { 0.2f, 0.3f }, Sources(music).Select(s => (float)System.Math.Round(s.volume, 3)).OrderBy(v => v));
        Engine.Frame(0.7f);
        Assert.Single(Sources(music), s => s.isPlaying);
        Assert.Equal(0.5f, Sources(music).Single(s => s.isPlaying).volume, 3);

        // Pause keeps the playback position, and Resume continues from the same time.
        music.PauseMusic();
        float paused = Sources(music).Single(s => s.clip == music.CurrentClip).time;
        Engine.Frame(0.5f);
        Assert.False(music.IsPlaying);
        music.ResumeMusic();
        Assert.True(music.IsPlaying);
        Assert.Equal(paused, Sources(music).Single(s => s.clip == music.CurrentClip).time);

        // StopMusic fades the music out: at 0.5 s the volume is 0.25, half of 0.5, and by 1.1 s
        // nothing plays.
        music.StopMusic();
        Engine.Frame(0.5f);
        Assert.Equal(0.25f, Sources(music).Single(s => s.isPlaying).volume, 3);
        Engine.Frame(0.6f);
        Assert.False(music.IsPlaying);

        // Stopping in the middle of a crossfade started by two NextTrack calls must silence every
        // source as well.
        music.NextTrack();
        music.NextTrack();
        Engine.Frame(0.4f);
        music.StopMusic();
        Engine.Frame(1.1f);
        Assert.False(music.IsPlaying);
    }

    [Fact]
    public void A_reload_keeps_one_player_and_follows_the_restart_setting()
    {
        // RestartCurrentTrack replays from the start after a reload, so 0.1 s later the playback
        // time is about 0.1. Every reload must keep the same single player.
        var music = Build(MusicPlayer.RestartBehavior.RestartCurrentTrack);
        Level.Run("wait 1");
        SceneManager.LoadScene(0);
        Level.Run("wait 0.1");
        Assert.Same(music, MusicPlayer.GetInstance());
        Assert.Single(Object.FindObjectsByType<MusicPlayer>(FindObjectsSortMode.None));
        Assert.InRange(Sources(music).Single(s => s.isPlaying).time, 0.05f, 0.15f);

        // NextRandomTrack must move to a different index after the reload.
        music = Build(MusicPlayer.RestartBehavior.NextRandomTrack);
        int before = music.CurrentIndex;
        SceneManager.LoadScene(0);
        Level.Run("wait 0.1");
        Assert.NotEqual(before, music.CurrentIndex);

        // The default, ContinueCurrentTrack, keeps playing through the reload: 1 s plus 0.1 s
        // gives about 1.1.
        music = Build();
        Level.Run("wait 1");
        SceneManager.LoadScene(0);
        Level.Run("wait 0.1");
        Assert.InRange(Sources(music).Single(s => s.isPlaying).time, 1.05f, 1.15f);
    }
}

public class HudRules
{
    [Fact]
    public void The_robot_label_turns_yellow_then_red_and_back_to_opaque_white()
    {
        Level.Load();
        var hud = Level.Find<VacuumHUD>();
        var battery = Level.Find<Battery>();
        // Draining 96 leaves 4%, which is red. Adding 10 gives 14%, which is yellow. Adding 50
        // more gives 64%, which is plain white with alpha 1, so the blink no longer dims it.
        battery.Drain(96f);
        Assert.Equal(hud.redColor.g, hud.chargeModel.color.g);
        battery.Charge(10f);
        Assert.Equal(hud.yellowColor.g, hud.chargeModel.color.g);
        battery.Charge(50f);
        Assert.Equal(Color.white, hud.chargeModel.color);

        // With blinking off, dropping back to 14% keeps alpha at 1 after 0.3 s.
        hud.blinkWhenLow = false;
        battery.Drain(50f);
        Level.Run("wait 0.3");
        Assert.Equal(1f, hud.chargeModel.color.a);
    }
}

public class MinimapRules
{
    /// <summary>
    /// Anchored positions are compared to two decimals.
    /// </summary>
    static void At(float x, float y, RectTransform marker)
    {
        Assert.Equal(x, marker.anchoredPosition.x, 2);
        Assert.Equal(y, marker.anchoredPosition.y, 2);
    }

    [Fact]
    public void World_positions_map_into_the_view_and_clamp_at_its_edge()
    {
        Level.Load();
        var container = Level.Find<Minimap>().markerContainer;
        var station = (RectTransform)container.Find("StationMarker(Clone)");
        var robotMarker = (RectTransform)container.Find("RobotMarker(Clone)");
        Level.Run("wait 0.1");
        // The station marker at (−30, −40) halves to (−15, −20) when orthoSize is set to 10. Map
        // offsets scale with 1 / orthoSize, which puts the default size at 5.
        At(-30f, -40f, station);

        Level.Find<MinimapCamera>().orthoSize = 10f;
        Level.Run("wait 0.1");
        At(-15f, -20f, station);

        // A robot at (8, −9) with size 5 falls outside the view, so its marker is clamped to the
        // corner (100, −100).
        Level.Find<RobotController>().transform.position = new Vector3(8f, 0f, -9f);
        Level.Find<MinimapCamera>().orthoSize = 5f;
        Level.Run("wait 0.1");
        At(100f, -100f, robotMarker);

        Level.Load();
        // Without a minimap camera the map uses a different mapping, in which the station lands at
        // (−16.88, 100) on the top edge.
        Level.Find<Minimap>().minimapCamera = null;
        Level.Run("wait 0.1");
        At(-16.88f, 100f, (RectTransform)Level.Find<Minimap>().markerContainer.Find("StationMarker(Clone)"));
    }

    [Fact]
    public void A_following_camera_centres_the_map_on_its_target()
    {
        Level.Load();
        var camera = Level.Find<MinimapCamera>();
        // While following, the robot marker stays at the centre after driving, and the camera
        // keeps height 30 and an orthographic view.
        Level.Run("call MinimapCamera MinimapCamera followTarget true", "w 3", "wait 2");
        var robotMarker = (RectTransform)Level.Find<Minimap>().markerContainer.Find("RobotMarker(Clone)");
        At(0f, 0f, robotMarker);
        Assert.Equal(30f, camera.transform.position.y);
        Assert.True(camera.GetComponent<Camera>().orthographic);
    }
}

public class BillboardRules
{
    [Fact]
    public void Full_facing_looks_away_from_the_camera_and_the_offset_turns_the_yaw()
    {
        Level.Load();
        var billboard = Level.Find<BillboardToCamera>();
        // Smoothing 0 applies the turn at once, so the 90° offset moves the default yaw of 180
        // seen in J13 to 270.
        billboard.smoothing = 0f;
        billboard.yawOffset = 90f;
        Level.Run("wait 0.1");
        Assert.Equal(270f, billboard.transform.eulerAngles.y, 1);

        billboard.yawOffset = 0f;
        // In Full3D the label's forward must point along the line from the camera to the label,
        // within a dot product of 0.999.
        billboard.mode = BillboardToCamera.Mode.Full3D;
        Level.Run("wait 0.1");
        var cam = Camera.main.transform;
        Vector3 away = (billboard.transform.position - cam.position).normalized;
        Assert.True(Vector3.Dot(billboard.transform.forward, away) > 0.999f);
    }
}
