/*
 * Each test reloads the full starting level with Level.Load, finds the components it needs, feeds
 * input commands through Level.Run and then checks what a player would see: positions, readouts,
 * panels, sounds, markers and fades. Level.Load resets the engine before building, so each test
 * starts from a fresh scene. Later assertions often rely on numbers shown in other tests, such as
 * the 0.5% per second idle drain from J2 and the 5 s emergency hold from BatteryRules.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>По короткому тесту на работу J1–J18 — на уровне старта, как его видит игрок.</summary>
public class JobTests
{
    /// <summary>
    /// The odometer must equal the z coordinate. That holds only if the drive is a straight line
    /// along z starting at z 0. The z window of 1.3–1.5 m after 3 s is below the 2.1 m that a
    /// steady 70 cm/s for the whole 3 s would give.
    /// </summary>
    [Fact]
    public void J1_W_drives_forward_on_the_floor_and_the_mouse_turns()
    {
        Level.Load();
        var robot = Level.Find<RobotController>();
        Level.Run("w 3");
        Assert.InRange(robot.transform.position.z, 1.3f, 1.5f);
        Assert.Equal(0f, robot.transform.position.y, 2);
        Assert.Equal(70f, robot.CurrentSpeedCmPerSec, 1);
        Assert.Equal(robot.transform.position.z, robot.TotalDistance, 2);
        Assert.Equal("Скорость: 70 см/с", Level.Find<TMP_Text>("SpeedLabel").text);

        // eulerAngles.y is reported in the range 0–360, so the mouse must turn the robot to a yaw
        // between 20 and 180 degrees. A turn the other way would read near 360 and fail.
        Level.Run("mouse 2 0.1");
        Assert.InRange(robot.transform.eulerAngles.y, 20f, 180f);
    }

    [Fact]
    public void J2_Driving_drains_the_battery_faster_than_standing()
    {
        Level.Load();
        var battery = Level.Find<Battery>();
        Level.Run("wait 2");
        // idle is the drain from 2 s of standing, asserted at about 1%, which is 0.5% per second.
        // It is subtracted from the total so that the 3–8% window measures only the drain caused
        // by the 2 s drive.
        float idle = 100f - battery.Current;
        Level.Run("w 2");
        Assert.Equal(1f, idle, 1);
        Assert.InRange(100f - battery.Current - idle, 3f, 8f);
    }

    [Fact]
    public void J3_Entering_the_dock_charges_and_counts_a_recharge()
    {
        Level.Load();
        var station = Level.Find<ChargingStation>();
        var battery = Level.Find<Battery>();
        // The short A turn followed by W must bring the robot into the dock. Charging, exactly one
        // recharge, the light at intensity 2 and both the effect and the sound are all expected at
        // that moment.
        Level.Run("a 0.375", "w 2.5");
        Assert.True(station.IsCharging);
        Assert.Equal(1, battery.RechargeCount);
        Assert.Equal(2f, station.stationLight.intensity);
        Assert.True(station.chargeFx.isPlaying && station.chargeSound.isPlaying);

        // Three more seconds docked must fill the battery to 100. Turning right for 0.75 s, twice
        // the turn in, and then driving 3 s must take the robot out, which drops the light to 0.6
        // and stops the sound.
        Level.Run("wait 3");
        Assert.Equal(100f, battery.Current, 2);
        Level.Run("d 0.75", "w 3");
        Assert.False(station.IsCharging);
        Assert.False(station.chargeSound.isPlaying);
        Assert.Equal(0.6f, station.stationLight.intensity);
    }

    [Fact]
    public void J4_The_brush_cleans_spots_it_passes_and_they_fade_away()
    {
        Level.Load();
        var first = GameObject.Find("DirtSpot1");
        var spot = first.GetComponent<DirtSpot>();
        int cleaned = 0;
        // OnCleaned is static, so the handler counts only this spot. It is removed in finally so
        // it does not stay attached after the test, even when an assertion throws.
        System.Action<DirtSpot> count = s => { if (s == spot) cleaned++; };
        DirtSpot.OnCleaned += count;
        try
        {
            Level.Run("w 2.2");
            Assert.True(spot.IsClean);
            // A fade value below 1 right after cleaning means the spot is fading but not yet gone.
            // One more second of driving must finish the fade and deactivate the object.
            Assert.True(Example.Fade(first.GetComponent<Renderer>(), "_Alpha") < 1f);
            Level.Run("w 1");
        }
        finally { DirtSpot.OnCleaned -= count; }
        // A count of exactly one means the spot is announced once even though the robot keeps
        // driving over it. DirtSpot5 stays dirty because the straight run does not clean it.
        Assert.Equal(1, cleaned);
        Assert.False(first.activeSelf);
        Assert.False(GameObject.Find("DirtSpot5").GetComponent<DirtSpot>().IsClean);
    }

    [Fact]
    public void J5_Cleaning_every_spot_wins_with_the_stats_card()
    {
        Level.Load();
        var level = Level.Find<LevelManager>();
        // Forward, a small right turn and a second run form the route that must clean every spot.
        // Winning freezes time (timeScale 0), stops the timer and plays the win clip.
        Level.Run("w 6", "d 0.515", "w 3.5");
        Assert.Equal(LevelManager.LevelState.Won, level.State);
        Assert.True(level.winPanel.activeSelf);
        Assert.False(level.losePanel.activeSelf);
        Assert.Equal("Очищено: <color=#FFD600>100%</color>", level.progressLabel.text);
        Assert.Equal(1f, level.slider.value);
        // The patterns accept any time under ten seconds, any whole speed and either decimal
        // separator, because the separator in the distance text depends on the culture.
        Assert.Matches(@"^Время: 00:0\d$", level.timeText.text);
        Assert.Matches(@"^Средняя скорость: \d+ см/с$", level.avgSpeedText.text);
        Assert.Matches(@"^Пройдено: \d[.,]\d м$", level.distanceText.text);
        Assert.Equal("Подзарядок: 0", level.rechargesText.text);
        Assert.Equal(0f, Time.timeScale);
        Assert.Contains(Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None), a => a.clip == level.winSound && a.isPlaying);
        Assert.False(Level.Find<GameTimer>().IsRunning);
    }

    [Fact]
    public void J5_An_empty_battery_loses_and_F_restarts_with_the_next_track()
    {
        Level.Load();
        var music = MusicPlayer.GetInstance();
        // At the 0.5% per second idle rate from J2, the battery reaches the 1% floor after 198 s.
        // The 5 s emergency hold then empties it, well within the 250 s wait.
        Level.Run("wait 250");
        var level = Level.Find<LevelManager>();
        Assert.Equal(LevelManager.LevelState.Lost, level.State);
        Assert.True(level.losePanel.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        int track = music.CurrentIndex;

        // F after a loss must reload the scene. The result is a new LevelManager, time running
        // again, a full battery, and the same single music player moved on to a different track.
        Level.Run("f 0.1");
        var reloaded = Level.Find<LevelManager>();
        Assert.NotSame(level, reloaded);
        Assert.Equal(LevelManager.LevelState.Playing, reloaded.State);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(100f, Level.Find<Battery>().Current, 1);
        Assert.Same(music, MusicPlayer.GetInstance());
        Assert.NotEqual(track, music.CurrentIndex);
        Assert.Single(Object.FindObjectsByType<MusicPlayer>(FindObjectsSortMode.None));
    }

    [Fact]
    public void J6_The_timer_counts_while_playing()
    {
        Level.Load();
        // After 2.5 s the label shows 00:02, so it truncates to whole seconds rather than
        // rounding.
        Level.Run("wait 2.5");
        Assert.Equal("00:02", Level.Find<TMP_Text>("TimerLabel").text);
        Assert.True(Level.Find<GameTimer>().IsRunning);
    }

    [Fact]
    public void J7_The_HUD_shows_charge_speed_and_a_blinking_low_label_on_the_robot()
    {
        Level.Load();
        var hud = Level.Find<VacuumHUD>();
        Assert.Equal("Заряд батареи: 100%", hud.chargeLabel.text);
        Assert.Equal("100%", hud.chargeModel.text);
        // Drain updates the labels without running a frame, so the HUD reacts to the battery
        // immediately.
        Level.Find<Battery>().Drain(85f);
        Assert.Equal("Заряд батареи: 15%", hud.chargeLabel.text);
        // At 15% the robot label is yellow. Only the green channel is compared because the blink
        // keeps changing alpha, which must be below 1 after 0.1 s.
        Level.Run("wait 0.1");
        Assert.Equal(hud.yellowColor.g, hud.chargeModel.color.g);
        Assert.True(hud.chargeModel.color.a < 1f);
    }

    [Fact]
    public void J8_An_upgrade_makes_the_robot_faster()
    {
        Level.Load();
        // One upgrade gives level 2 and a top speed of 80 cm/s, 10 more than level 1. This matches
        // the 0.1 m/s step per level seen in VacuumStatsRules, where level 3 gives 0.9.
        Level.Run("call Robot VacuumStats Upgrade", "w 3");
        Assert.Equal(2, Level.Find<VacuumStats>().Level);
        Assert.Equal(80f, Level.Find<RobotController>().CurrentSpeedCmPerSec, 1);
    }

    [Fact]
    public void J9_The_camera_follows_behind_the_robot()
    {
        Level.Load();
        Level.Run("w 3", "wait 1");
        var robot = Level.Find<RobotController>().transform;
        var cam = Camera.main.transform;
        // The camera must sit 5 m behind the robot along its forward direction and 3 m up, within
        // 5 cm, and must look almost exactly at the robot (dot product above 0.99).
        Vector3 expected = robot.position - robot.forward * 5f + Vector3.up * 3f;
        Assert.True(Vector3.Distance(expected, cam.position) < 0.05f);
        Assert.True(Vector3.Dot(cam.forward, (robot.position - cam.position).normalized) > 0.99f);
    }

    [Fact]
    public void J10_The_minimap_shows_markers_and_drops_cleaned_dirt()
    {
        Level.Load();
        var container = Level.Find<Minimap>().markerContainer;
        // Seven markers are the robot and station markers plus one for each of the 5 spots counted
        // in J18. The robot marker sits 40 units below the centre, and its z rotation must equal
        // 360 minus the robot's yaw.
        Level.Run("d 0.375", "wait 0.1");
        Assert.Equal(7, container.childCount);
        var robotMarker = (RectTransform)container.Find("RobotMarker(Clone)");
        Assert.Equal(0f, robotMarker.anchoredPosition.x, 2);
        Assert.Equal(-40f, robotMarker.anchoredPosition.y, 2);
        Assert.Equal(360f - Level.Find<RobotController>().transform.eulerAngles.y, robotMarker.localRotation.eulerAngles.z, 1);
        // Undoing the turn and driving 3 s cleans two spots. Their markers are removed, leaving 5.
        Level.Run("a 0.375", "w 3");
        Assert.Equal(5, container.childCount);
    }

    [Fact]
    public void J11_The_table_fades_while_it_hides_the_robot()
    {
        Level.Load();
        var table = GameObject.Find("Table").GetComponent<Renderer>();
        // At the start the table already hides the robot, so after 0.3 s its fade has reached
        // 0.05. Driving out into the open brings the fade back to 1.
        Level.Run("wait 0.3");
        Assert.Equal(0.05f, Example.Fade(table, "_FadeAmount"), 3);
        Level.Run("w 3");
        Assert.Equal(1f, Example.Fade(table, "_FadeAmount"), 3);
    }

    [Fact]
    public void J12_The_xray_copy_shows_while_the_robot_is_hidden()
    {
        Level.Load();
        // Single also asserts that there is exactly one x-ray renderer. It is enabled at full fade
        // while the robot is hidden and disabled once the robot is in the open.
        var xray = Level.Find<RobotXRay>().xrayRenderers.Single();
        Level.Run("wait 0.3");
        Assert.True(xray.enabled);
        Assert.Equal(1f, Example.Fade(xray, "_FadeAmount"));
        Level.Run("w 3");
        Assert.False(xray.enabled);
    }

    [Fact]
    public void J13_The_charge_label_faces_the_camera_by_yaw()
    {
        Level.Load();
        Level.Run("wait 1");
        var label = Level.Find<BillboardToCamera>().transform;
        // The label must end at yaw 180 with zero pitch, so it turns only about the vertical axis.
        Assert.Equal(180f, label.eulerAngles.y, 0);
        Assert.Equal(0f, label.eulerAngles.x, 1);
    }

    [Fact]
    public void J14_The_motor_plays_while_driving_and_fades_out_after()
    {
        Level.Load();
        // The motor is silent at rest. While driving it plays with a volume between 0.2 and 0.7
        // and a pitch above 1, and it must have faded and stopped within 3 s of release.
        var motor = Level.Find<MotorSound>().GetComponent<AudioSource>();
        Assert.False(motor.isPlaying);
        Level.Run("w 2");
        Assert.True(motor.isPlaying);
        Assert.InRange(motor.volume, 0.2f, 0.7f);
        Assert.True(motor.pitch > 1f);
        Level.Run("wait 3");
        Assert.False(motor.isPlaying);
    }

    [Fact]
    public void J15_Music_plays_and_switches_track_with_a_crossfade()
    {
        Level.Load();
        var music = MusicPlayer.GetInstance();
        Assert.True(music.IsPlaying);
        var first = music.CurrentClip;
        // Half a second after NextTrack the current clip is still the first one, so the switch
        // shows only later in the crossfade. By 1.7 s the clip has changed, and SetMasterVolume
        // 0.2 takes effect immediately on the playing source.
        Level.Run("call MusicPlayer MusicPlayer NextTrack", "wait 0.5");
        Assert.Same(first, music.CurrentClip);
        Level.Run("wait 1.2", "call MusicPlayer MusicPlayer SetMasterVolume 0.2");
        Assert.NotSame(first, music.CurrentClip);
        Assert.Same(music.tracks[music.CurrentIndex], music.CurrentClip);
        Assert.Contains(music.GetComponentsInChildren<AudioSource>(), a => a.clip == music.CurrentClip && a.isPlaying && a.volume == 0.2f);
    }

    [Fact]
    public void J16_The_controller_is_fitted_to_the_model()
    {
        Level.Load();
        var cc = Level.Find<CharacterController>();
        // The fitted controller's height is twice its radius, and its centre sits at half the
        // height. With model bounds 0.5 wide and 0.2 tall, the menu refit gives radius 0.25, half
        // the width, and height 0.5, twice the radius rather than the 0.2 bounds height.
        Assert.Equal(0.17f, cc.radius, 3);
        Assert.Equal(0.34f, cc.height, 3);
        Assert.Equal(0.17f, cc.center.y, 3);
        GameObject.Find("Model").GetComponent<Renderer>().localBounds = new Bounds(new Vector3(0f, 0.1f, 0f), new Vector3(0.5f, 0.2f, 0.5f));
        Level.Run("menu Robot AutoFitController Fit Controller To Model");
        Assert.Equal(0.25f, cc.radius, 3);
        Assert.Equal(0.5f, cc.height, 3);
    }

    [Fact]
    public void J17_The_dropdown_sample_shows_both_values_or_an_error()
    {
        Level.Load();
        var text = Level.Find<TMP_Text>("DropdownText");
        // With nothing selected the button shows an error. Once the placeholder dropdown is set to
        // 2, the text lists the values of both dropdowns, the first still 0.
        Level.Run("call DropdownSample DropdownSample OnButtonClick");
        Assert.Equal("Error: Please make a selection", text.text);
        Level.Run("call DropdownWithPlaceholder TMP_Dropdown value 2", "call DropdownSample DropdownSample OnButtonClick");
        Assert.Equal("Selected values:\n0 - 2", text.text);
    }

    [Fact]
    public void J18_The_debug_menu_forces_the_outcome_and_resets()
    {
        Level.Load();
        // A forced loss is final: a later Force Win leaves the state at Lost.
        Level.Run("menu LevelManager LevelManager Debug: Force Lose");
        Assert.Equal(LevelManager.LevelState.Lost, Level.Find<LevelManager>().State);
        Level.Run("menu LevelManager LevelManager Debug: Force Win");
        Assert.Equal(LevelManager.LevelState.Lost, Level.Find<LevelManager>().State);

        // The 0.1 s wait lets the reload finish before Clean All Spots runs, so that command
        // reaches the new LevelManager. The new level must then be won with all 5 of its 5 spots
        // cleaned.
        Level.Run("menu LevelManager LevelManager Debug: Reset Level", "wait 0.1");
        Level.Run("menu LevelManager LevelManager Debug: Clean All Spots");
        var level = Level.Find<LevelManager>();
        Assert.Equal(LevelManager.LevelState.Won, level.State);
        Assert.Equal(5, level.CleanedSpots);
        Level.Run("menu LevelManager LevelManager Debug: Log Spots");
        Assert.Equal(5, level.TotalSpots);
    }
}
