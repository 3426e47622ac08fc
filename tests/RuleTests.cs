/*
 * Each fact starts a race or the garage, sets one input or position directly on the live objects,
 * advances with Game.Step or timed waits, and checks a single rule. The rules cover wheel torques,
 * steer angles, reset offsets, the thief's sensors and stuck recovery, unlock limits, one-shot
 * race endings and saved flags. Game.Step runs one fixed physics step per call, so the step counts
 * below measure game time.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The rules that the jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public void TorqueBrakeAndTopSpeed()
    {
        Game.Race();
        var car = PlayerCar.Instance;
        var wheel = car.wheels[0].collider;
        // Reverse input at 10 forward gives -600 motor torque plus a brake of 300 + rpm/6, using
        // the wheel rpm read before the step; for example, 120 rpm gives 320.
        car.torqueInput = -1;
        car.rigidbody.velocity = car.transform.forward * 10;
        float rpm = wheel.rpm;
        Game.Step();
        Assert.Equal(-600, wheel.motorTorque);
        Assert.Equal(300 + 10 * rpm / 60, wheel.brakeTorque, 0);
        // When the car is already rolling backward at 5, reverse input applies no brake.
        car.rigidbody.velocity = car.transform.forward * -5;
        Game.Step();
        Assert.Equal(0, wheel.brakeTorque);
        // With no input, only the rpm-based brake of rpm/6 remains.
        car.torqueInput = 0;
        car.rigidbody.velocity = car.transform.forward * 10;
        Game.Step();
        Assert.Equal(0, wheel.motorTorque);
        Assert.Equal(10 * rpm / 60, wheel.brakeTorque, 0);
        // Full throttle gives 600 torque and no brake at 29, but no torque at 31, so the top speed
        // lies between the two.
        car.torqueInput = 1;
        car.rigidbody.velocity = car.transform.forward * 29;
        Game.Step();
        Assert.Equal(600, wheel.motorTorque);
        Assert.Equal(0, wheel.brakeTorque);
        car.rigidbody.velocity = car.transform.forward * 31;
        Game.Step();
        Assert.Equal(0, wheel.motorTorque);
    }

    [Fact]
    public void TurnFactorFallsWithSpeed()
    {
        Game.Race();
        var car = PlayerCar.Instance;
        Game.Step();
        // Full steer turns the front wheel 30 degrees at rest, 20 at 7.5 and 10 at 16, while wheel
        // 2 never steers.
        foreach (var (speed, angle) in new[] { (0f, 30f), (7.5f, 20f), (16f, 10f) })
        {
            car.steerInput = 1;
            car.rigidbody.velocity = car.transform.forward * speed;
            Game.Step();
            Assert.Equal(angle, car.wheels[0].collider.steerAngle, 1);
            Assert.Equal(0, car.wheels[2].collider.steerAngle);
        }
        // An input of 0.005 leaves wheel 1 straight.
        car.steerInput = 0.005f;
        Game.Step();
        Assert.Equal(0, car.wheels[1].collider.steerAngle);
    }

    [Fact]
    public void ResetBesideOneWallOrNone()
    {
        Game.Race();
        var car = PlayerCar.Instance;
        car.maxDistance = 1000;
        // From x -17, Reset moves the car to -18.5; from -50 it leaves x unchanged.
        car.transform.position = new Vector3(-17, 0, 50);
        Game.Type("Click Reset");
        Assert.Equal(-18.5f, car.transform.position.x, 2);
        car.transform.position = new Vector3(-50, 0, 50);
        Game.Type("Click Reset");
        Assert.Equal(-50, car.transform.position.x, 2);
    }

    [Fact]
    public void SlowDownParksTheCar()
    {
        Game.Race();
        var car = PlayerCar.Instance;
        // With slowDown set, the car is still not kinematic after 45 steps at full throttle, but
        // it is by step 51.
        car.slowDown = true;
        car.torqueInput = 1;
        Game.Step(45);
        Assert.False(car.rigidbody.isKinematic);
        Game.Step(6);
        Assert.True(car.rigidbody.isKinematic);
    }

    [Fact]
    public void ThiefSteersAndBrakesByItsSensors()
    {
        Game.Race();
        PlayerCar.Instance.maxDistance = 1000;
        var thief = AiCar.Instance;
        // Each row places the thief at rest at x, z and yaw and checks the steer after one step: a
        // small correction near the centre, -1.5 when turned sideways at x 2, ±1.2 at x ±6 near z
        // -205, and none dead centre.
        foreach (var (x, z, yaw, steer) in new[] { (-4f, 100f, 0f, 0.04f), (2f, 100f, 90f, -1.5f), (6f, -205f, 0f, -1.2f), (-6f, -205f, 0f, 1.2f), (0f, 100f, 0f, 0f) })
        {
            thief.transform.position = new Vector3(x, 0, z);
            thief.transform.rotation = Quaternion.Euler(0, yaw, 0);
            thief.rigidbody.velocity = Vector3.zero;
            Game.Step();
            Assert.Equal(steer, thief.steerInput, 2);
        }
        // With the player 8 ahead at z 108, two steps slow the thief from 10 to between 9 and 9.8.
        thief.rigidbody.velocity = Vector3.forward * 10;
        PlayerCar.Instance.transform.position = new Vector3(0, 0, 108);
        Game.Step(2);
        Assert.InRange(thief.rigidbody.velocity.z, 9, 9.8f);
    }

    [Fact]
    public void ThiefReversesWhenStuck()
    {
        Game.Race();
        var thief = AiCar.Instance;
        // While kinematic for 60 steps the thief never starts reversing. Once freed with the timer
        // cleared, reversing begins between steps 45 and 55 at torque -1, holds for 40 more steps
        // and is off 15 after that.
        thief.topSpeed = 0.1f;
        thief.rigidbody.velocity = Vector3.zero;
        Game.Step();
        thief.rigidbody.isKinematic = true;
        Game.Step(60);
        Assert.False(thief._reversing);
        thief.rigidbody.isKinematic = false;
        thief._stuckTimer = 0;
        Game.Step(45);
        Assert.False(thief._reversing);
        Game.Step(10);
        Assert.True(thief._reversing);
        Assert.Equal(-1, thief.torqueInput);
        Game.Step(40);
        Assert.True(thief._reversing);
        Game.Step(15);
        Assert.False(thief._reversing);
    }

    [Fact]
    public void GarageLockRules()
    {
        Game.Boot();
        GameData.UnlockedLevel = 3;
        // With level 3 unlocked, level 4 is refused. On level 3, car 1 is free and car 2 waits for
        // level 5, so Start keeps index 1 instead of the locked car.
        Assert.Contains("Level 4 is locked", Game.Type("LevelButtons 4"));
        Assert.Contains("CarView", Game.Type("hide Window", "LevelButtons 3"));
        Assert.DoesNotContain("CarLock", Game.Type("ScrollCars 1"));
        var screen = Game.Type("ScrollCars 1", "Click Start");
        Assert.Contains("CarLockText: Car Unlocks in level 5", screen);
        Assert.Contains("Unlock Level 5 To Unlock It", screen);
        Assert.Equal(1, GameData.PlayerCarIndex);
        // Raising the unlocked level to 4 lets the same Start load the city.
        GameData.UnlockedLevel = 4;
        Assert.StartsWith("[City]", Game.Type("Click Start"));
    }

    [Fact]
    public void WinUnlocksOnlyFromTheHighestLevelAndLevel20ShowsTheLastPanel()
    {
        // Winning level 1 while 3 is unlocked leaves it at 3 with no car shown, and winning level
        // 3 unlocks 4. Winning level 20 shows the last-level panel instead of the win panel.
        Game.Race(1, 3);
        RaceManager.Instance.EndRace(true);
        Assert.DoesNotContain("CarUnlocked", Game.Type("wait 4.1"));
        Assert.Equal(3, GameData.UnlockedLevel);
        Game.Race(3, 3);
        RaceManager.Instance.EndRace(true);
        Assert.Contains("CarUnlocked", Game.Type("wait 4.1"));
        Assert.Equal(4, GameData.UnlockedLevel);
        Game.Race(20, 20);
        RaceManager.Instance.EndRace(true);
        var screen = Game.Type("wait 4.1");
        Assert.Contains("LastLevel: You caught the last thief!", screen);
        Assert.DoesNotContain("Won:", screen);
    }

    [Fact]
    public void EndRaceAppliesOnce()
    {
        // Only the first EndRace counts: the loss stands, no win window follows, one loss is
        // recorded and nothing is unlocked.
        Game.Race();
        RaceManager.Instance.EndRace(false);
        RaceManager.Instance.EndRace(true);
        RaceManager.Instance.EndRace(false);
        var screen = Game.Type("wait 4.1");
        Assert.Contains("GameOverWindow", screen);
        Assert.DoesNotContain("WonWindow", screen);
        Assert.Single(GoogleAnalytics.Instance.Screens, s => s.Contains("Lost"));
        Assert.Equal(1, GameData.UnlockedLevel);
    }

    [Fact]
    public void PlayerSteersByTouchOrTilt()
    {
        Game.Race();
        var car = PlayerCar.Instance;
        car.maxDistance = 1000;
        // Touch steering ramps: about 0.5 after 0.2 seconds and full after a further second. Tilt
        // is clamped, so 3 gives 1 while -0.4 passes through.
        Game.Type("Click Right", "wait 0.2");
        Assert.InRange(car.steerInput, 0.4f, 0.6f);
        Game.Type("wait 1");
        Assert.Equal(1, car.steerInput);
        Game.Type("Click Left", "wait 1");
        Assert.Equal(-1, car.steerInput);
        Game.Type("Click Control", "tilt 3", "wait 0.1");
        Assert.Equal(1, car.steerInput);
        Game.Type("tilt -0.4", "wait 0.1");
        Assert.Equal(-0.4f, car.steerInput, 3);
    }

    [Fact]
    public void EachTutorialFlagKeepsItsOwnKey()
    {
        // After a reboot, the touch tutorial flag saved by the first run reads true while the tilt
        // flag stays false.
        string save = Path.GetTempFileName();
        Game.City(1, 1, save);
        Game.Type("HideIntro", "Click TouchTutorial");
        Game.Boot(save);
        Assert.True(GameData.TouchTutorialShown);
        Assert.False(GameData.TiltTutorialShown);
        File.Delete(save);
    }

    [Fact]
    public void LogDataPrintsSoundOnForOne()
    {
        Game.Boot();
        // With sounds at 1 both lines print On; after sounds are toggled, a fresh LogData prints
        // Off.
        Assert.Contains("Sound Is On\nMusic Is On", Game.Log.ToString());
        Game.Type("Click Settings", "Click Sounds");
        GameData.LogData();
        Assert.Contains("Sound Is Off\nMusic Is Off", Game.Log.ToString());
    }
}
