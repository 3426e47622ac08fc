/*
 * Builds the objects of the boot set-up and of the Garage and City scenes, adds their components
 * and fills the scripts' public fields. The host hands each public builder to Engine.Build or
 * Engine.RegisterScene, which runs it and gives the objects Awake and OnEnable only after it
 * returns. Most panels carry a Text listing the commands that work there, so Host.Screen prints
 * those hints under each active Canvas. Small helpers make one object each. Car, TrafficPath and
 * Positions build the physics cars, the looping traffic paths and the start points for each level.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What the boot objects and the "Garage" and "City" scenes hold, with the fields that the scripts
/// read. Sprites are blank placeholders; the city is one walled road on a wide ground.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Layer 8 marks the two walls; Car turns it into the bit mask 1 &lt;&lt; 8 = 256 for
    /// wallsLayerMaks.
    /// </summary>
    public const int WallsLayer = 8;

    public static void Boot()
    {
        var manager = Make("GameManager").AddComponent<GameManager>();
        // There are 20 lines, numbered from 1, so index 0 holds the Level 1 text and index 19
        // holds the Level 20 text. This count matches the 20 start positions of the city.
        manager.IntroMessages = Enumerable.Range(1, 20).Select(level => "Level " + level + ": a thief is getting away. Ram his car until it stops!").ToArray();
        manager.GameUrl = "https://store.example/app?id=";
        manager.BundleId = "com.example.carchase";

        var music = Make("MainAudio");
        music.AddComponent<AudioSource>();
        music.AddComponent<MainAudio>();

        // Build activates this root after Boot returns, and LoadingScript's OnEnable then asks for
        // the garage, which is built at the end of the first frame; until then Host.Screen prints
        // this Canvas and its Loading... label.
        var loading = Make("LoadingScreen");
        loading.AddComponent<LoadingScript>();
        Label("Text", Make("Canvas", loading.transform).transform, "Loading...");
    }

    public static void Garage()
    {
        var camParent = Make("CameraRig").transform;
        var buttons = Make("GarageButtons").AddComponent<GarageButtons>();
        buttons.camParent = camParent;
        buttons.farCam = Make("FarCam", camParent, new Vector3(0, 3, -8)).transform;
        buttons.nearCam = Make("NearCam", camParent, new Vector3(0, 1.5f, -4)).transform;
        // The camera starts at FarCam's local position (0, 3, -8), not NearCam's.
        buttons.camTransform = Make("GarageCamera", camParent, buttons.farCam.localPosition).transform;
        buttons.camTransform.gameObject.AddComponent<Camera>();
        buttons.cars = new List<ViewCar>();
        // Each row belongs to one car and holds acceleration, top speed and handling in that
        // order; Police Car 3, for example, gets 0.8, 0.9 and 0.7. The names match the player cars
        // of the City scene.
        float[,] stats = { { 0.4f, 0.5f, 0.6f }, { 0.6f, 0.7f, 0.5f }, { 0.8f, 0.9f, 0.7f } };
        for (int i = 0; i < 3; i++)
        {
            var car = Make("Police Car " + (i + 1)).AddComponent<ViewCar>();
            car.acceleration = stats[i, 0];
            car.topSpeed = stats[i, 1];
            car.handling = stats[i, 2];
            buttons.cars.Add(car);
        }

        var canvas = Make("Canvas").transform;
        var ui = canvas.gameObject.AddComponent<GarageUIElements>();
        // Each panel's text lists the commands that work while it shows, and Host.Screen prints it
        // beside the panel's name; of these three views only LevelsView starts active.
        ui.lavelsView = Panel("LevelsView", canvas, true, "Pick a level: LevelButtons 1-20 | Settings");
        ui.carView = Panel("CarView", canvas, false, "ScrollCars -1 / ScrollCars 1 | Click Start | Click BackFromCars");
        ui.parameters = new CarParameters
        {
            acceleration = Fill("Acceleration", ui.carView.transform, 0),
            topSpeed = Fill("TopSpeed", ui.carView.transform, 0),
            handling = Fill("Handling", ui.carView.transform, 0),
        };
        // CarLock sits inside CarView and starts hidden, so it can show only while both are
        // active.
        ui.carLock = Panel("CarLock", ui.carView.transform, false);
        ui.carLockText = Label("CarLockText", ui.carLock.transform, "");
        ui.settingsView = Panel("SettingsView", canvas, false, "Click Sounds | Click Control | Click BackFromSettings");
        // Each toggle starts out showing its on sprite.
        ui.soundsButton = Toggle("Sounds", ui.settingsView.transform, "Sound On", "Sound Off");
        ui.musicButton = Toggle("Music", ui.settingsView.transform, "Music On", "Music Off");
        ui.controlButton = Toggle("Control", ui.settingsView.transform, "Tilt", "Touch");
        MakePopUp(canvas);
    }

    static void MakePopUp(Transform canvas)
    {
        var popUp = Make("PopUp", canvas).AddComponent<PopUp>();
        // The PopUp object stays active, so its Awake sets PopUp.Instance. Its Window starts
        // hidden until Show activates it, and the hint closes it with the host's hide command.
        popUp.window = Panel("Window", popUp.transform, false, "hide Window");
        popUp.titleText = Label("Title", popUp.window.transform, "");
        popUp.messageText = Label("Message", popUp.window.transform, "");
    }

    public static void City()
    {
        // The ground is 400 wide and 2400 long and centred at z = 1000, so it spans z = -200 to
        // 2200, with its top face at y = 0.
        Box("Ground", new Vector3(0, -0.5f, 1000), new Vector3(400, 1, 2400));
        // Walls at x = ±6.5, each 1 wide, leave a road 12 wide between their inner faces at x =
        // ±6.
        Box("Left Wall", new Vector3(-6.5f, 1, 1000), new Vector3(1, 2, 2400)).layer = WallsLayer;
        Box("Right Wall", new Vector3(6.5f, 1, 1000), new Vector3(1, 2, 2400)).layer = WallsLayer;
        // A trigger box as wide as the road lies across it at z = 400, tagged RotateRight and
        // carrying AiRotationTriggers.
        var turn = Box("RotateRight", new Vector3(0, 1, 400), new Vector3(12, 2, 2));
        turn.tag = "RotateRight";
        turn.GetComponent<BoxCollider>().isTrigger = true;
        turn.AddComponent<AiRotationTriggers>();

        var holder = Make("Prefabs");
        // The holder is deactivated before the cars are made under it, so every car is inactive in
        // the hierarchy and Build gives none of them Awake or OnEnable.
        holder.SetActive(false);
        var race = Make("RaceManager").AddComponent<RaceManager>();
        race.trafficPaths = new[] { TrafficPath("Traffic Path 1", 100), TrafficPath("Traffic Path 2", 600) };
        race.indexesForFirstPath = new[] { 0, 3 };
        race.indexesForSecondsPath = new[] { 1, 4 };
        // Each list holds 20 points at x = 0, y = 0.5. Every thief start is at z = 40 and every
        // player start at z = 0, so the thief begins 40 ahead.
        race.thiefPositions = Positions("Thief Start", 40);
        race.playerPositions = Positions("Player Start", 0);
        race.playerCars = new List<GameObject>();
        for (int i = 0; i < 3; i++)
        {
            // Police Cars 1 to 3 get top speeds 30, 33 and 36 and torques 600, 700 and 800; Car
            // adds the shared body, wheels and tuning.
            var player = Car<PlayerCar>("Police Car " + (i + 1), holder.transform, 30 + i * 3, 600 + i * 100);
            player.insideCamera = Make("InsideCamera", player.transform, new Vector3(0, 1.1f, 0.3f)).transform;
            player.maxDistance = 120;
            player.hitDamage = 0.5f;
            race.playerCars.Add(player.gameObject);
        }
        race.thiefCars = new List<GameObject>();
        for (int i = 0; i < 3; i++)
        {
            // The three thief cars are identical, each with top speed 14 and torque 500.
            var thief = Car<AiCar>("Thief Car", holder.transform, 14, 500);
            thief.forwardSensorLength = 6;
            thief.sideSensorsLength = 3;
            thief.sideSensorDelta = 0.8f;
            thief.reverseFor = 1;
            race.thiefCars.Add(thief.gameObject);
        }
        var traffic = Car<TrafficCars>("Traffic Car", holder.transform, 8, 300);
        traffic.minDistance = 6;
        race.trafficCars = new List<GameObject> { traffic.gameObject };

        var camera = Make("Main Camera", null, new Vector3(0, 5, -10));
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        var follow = camera.AddComponent<SmoothFollow>();
        // SmoothFollow is added disabled, so the engine runs neither its Start nor its Update
        // until it is enabled; its Arrow child also starts inactive.
        follow.enabled = false;
        follow.distance = 8;
        follow.height = 3;
        follow.arrow = Make("Arrow", camera.transform, new Vector3(0, -1, 3));
        follow.arrow.AddComponent<SmoothLookAt>();
        follow.arrow.SetActive(false);

        var canvas = Make("Canvas").transform;
        race.intro = Panel("Intro", canvas, false, "HideIntro");
        race.introText = Label("IntroText", race.intro.transform, "");
        race.timerText = Label("Timer", canvas, "");
        race.timerText.gameObject.SetActive(false);
        var buttons = Make("GamePlay", canvas).AddComponent<GamePlayButtons>();
        var play = buttons.transform;
        buttons.gameUi = Panel("GameUi", play, true, "Click Gas/EndGas/Brake/EndBrake/Reset/Camera/Pause");
        buttons.distanceFill = Fill("Distance", buttons.gameUi.transform, 0);
        buttons.thiefLifeFill = Fill("ThiefLife", buttons.gameUi.transform, 1);
        buttons.steerControl = Panel("SteerControl", buttons.gameUi.transform, false, "Click Left/Right/NoSteer");
        buttons.pauseWindow = Panel("PauseWindow", play, false, "Click Resume/Sound/Control/Menu/Play Again/Restart/Rate");
        buttons.soundButton = Toggle("Sound", buttons.pauseWindow.transform, "Sound On", "Sound Off");
        buttons.musicButton = Toggle("Music", buttons.pauseWindow.transform, "Music On", "Music Off");
        buttons.controlButton = Toggle("Control", buttons.pauseWindow.transform, "Tilt", "Touch");
        // Window's third argument is the won flag, not whether the window is active; both windows
        // start hidden.
        buttons.gameoveeWindow = Window("GameOverWindow", play, false);
        buttons.wonWindow = Window("WonWindow", play, true);
        buttons.carUnlocked = Panel("CarUnlocked", play, false, "A new car is unlocked in the garage! hide CarUnlocked");
        buttons.selectControl = Panel("SelectControl", play, false, "Choose the control: SelectControl 0 (tilt) or 1 (touch), then hide SelectControl");
        buttons.tiltTutorial = Panel("TiltTutorial", play, false, "Tilt the device to steer: Click TiltTutorial, StartTheGame, hide TiltTutorial");
        buttons.touchTutorial = Panel("TouchTutorial", play, false, "Hold Left or Right to steer: Click TouchTutorial, StartTheGame, hide TouchTutorial");
        buttons.firstLevelIntroText = Panel("FirstLevelIntro", play, false, "Ram the thief until his life bar is empty: SetFirstLevelStart");
        // Each of these labels is also the display target of the script added to it.
        var fps = Label("FPS", canvas, "");
        fps.gameObject.AddComponent<FPSDisplay>().fpsLabel = fps;
        var tilt = Label("Tilt", canvas, "");
        tilt.gameObject.AddComponent<AccelerationTest>().accelerationText = tilt;
    }

    static GameObject Window(string name, Transform parent, bool won)
    {
        // The hint depends on won: the won window offers Next, Restart and Garage, and the lost
        // one offers Restart and Menu.
        var window = Panel(name, parent, false, won ? "Click Next/Restart/Garage" : "Click Restart/Menu");
        var setter = window.AddComponent<SetWindowImage>();
        setter.image = Make("Picture", window.transform).AddComponent<Image>();
        // Each window gets two placeholder sprites named after it.
        setter.sprites = new[] { new Sprite(name + " Picture 1"), new Sprite(name + " Picture 2") };
        setter.wonWindow = won;
        if (won)
        {
            // Only the won window gets the Won panel, active, and the LastLevel panel, hidden; the
            // lost window gets a fixed label instead.
            setter.won = Panel("Won", window.transform, true, "You caught the thief!");
            setter.lastLevel = Panel("LastLevel", window.transform, false, "You caught the last thief!");
        }
        else
        {
            Label("Lost", window.transform, "The thief got away.");
        }
        return window;
    }

    /// <summary>A root or child object at a local position.</summary>
    static GameObject Make(string name, Transform parent = null, Vector3 position = default)
    {
        var obj = new GameObject(name);
        if (parent != null) obj.transform.SetParent(parent);
        // The position is set after parenting, so it is local to the parent; a root object takes
        // it as its world position. The default is the origin.
        obj.transform.localPosition = position;
        return obj;
    }

    static Text Label(string name, Transform parent, string text)
    {
        var label = Make(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    static GameObject Panel(string name, Transform parent, bool active, string text = null)
    {
        var panel = Make(name, parent);
        // Without text, the panel prints as its name alone on the screen.
        if (text != null) panel.AddComponent<Text>().text = text;
        panel.SetActive(active);
        return panel;
    }

    static Image Fill(string name, Transform parent, float fill)
    {
        var image = Make(name, parent).AddComponent<Image>();
        // Fills have no sprite, so Host.Screen prints them as a percentage: a fill of 1 shows as
        // 100% and a fill of 0 as 0%.
        image.fillAmount = fill;
        return image;
    }

    static ImgButton Toggle(string name, Transform parent, string on, string off)
    {
        var obj = Make(name, parent);
        obj.AddComponent<Image>().sprite = new Sprite(on);
        var button = obj.AddComponent<ImgButton>();
        // onSprite is read back from the Image, so it is the same Sprite object the Image holds.
        // ImgButton.ChangeSprite() compares by that reference, so its first call switches to
        // offSprite.
        button.onSprite = obj.GetComponent<Image>().sprite;
        button.offSprite = new Sprite(off);
        return button;
    }

    static GameObject Box(string name, Vector3 position, Vector3 size)
    {
        var box = Make(name, null, position);
        box.AddComponent<BoxCollider>().size = size;
        return box;
    }

    static List<Transform> Positions(string name, float z) =>
        Enumerable.Range(1, 20).Select(level => Make(name + " " + level, null, new Vector3(0, 0.5f, z)).transform).ToList();

    /// <summary>A loop of six nodes: up the left lane, back down the right one.</summary>
    static Spline TrafficPath(string name, float z)
    {
        var spline = Make(name).AddComponent<Spline>();
        spline.path = new List<Transform>();
        // Each row is an x offset and a z offset: the path runs up the left lane at x = -3 for
        // 200, crosses over, then comes back down at x = 3. With z = 100, node 0 is at (-3, 0.5,
        // 100) and node 3 is at (3, 0.5, 300).
        float[,] nodes = { { -3, 0 }, { -3, 100 }, { -3, 200 }, { 3, 200 }, { 3, 100 }, { 3, 0 } };
        for (int i = 0; i < 6; i++)
        {
            spline.path.Add(Make(name + " Node " + i, spline.transform, new Vector3(nodes[i, 0], 0.5f, z + nodes[i, 1])).transform);
        }
        for (int i = 0; i < 6; i++)
        {
            // This runs only after all six nodes exist, since each node turns to face the next
            // one; (i + 1) % 6 makes node 5 face node 0, which closes the loop.
            spline.path[i].LookAt(spline.path[(i + 1) % 6]);
        }
        return spline;
    }

    /// <summary>A car body with four wheels (two front), its centre of mass and its tuning.</summary>
    static T Car<T>(string name, Transform holder, float topSpeed, float maxTorque) where T : Acar, new()
    {
        var root = Make(name, holder);
        root.AddComponent<Rigidbody>().mass = 1000;
        var box = root.AddComponent<BoxCollider>();
        // The box is 1.8 wide and spans y = 0.1 to 1.3 and z = -2 to 2 around the root.
        box.center = new Vector3(0, 0.7f, 0);
        box.size = new Vector3(1.8f, 1.2f, 4);
        root.AddComponent<AudioSource>();
        var car = root.AddComponent<T>();
        car.centerOfMass = Make("CenterOfMass", root.transform, new Vector3(0, 0.3f, 0)).transform;
        car.wheels = new List<Wheel>();
        foreach (var (wheel, x, z) in new[] { ("FL", -0.8f, 1.25f), ("FR", 0.8f, 1.25f), ("RL", -0.8f, -1.25f), ("RR", 0.8f, -1.25f) })
        {
            // Wheels sit at x = ±0.8 and z = ±1.25, at height 0.4 with radius 0.4, so the bottom
            // of each wheel reaches the root's y = 0.
            var collider = Make("WheelCollider " + wheel, root.transform, new Vector3(x, 0.4f, z)).AddComponent<WheelCollider>();
            collider.radius = 0.4f;
            collider.suspensionDistance = 0.2f;
            // A wheel is Front when its z is positive, so FL and FR are the front pair; its visual
            // transform starts at its collider's local position.
            car.wheels.Add(new Wheel
            {
                name = wheel,
                collider = collider,
                transform = Make("Wheel " + wheel, root.transform, collider.transform.localPosition).transform,
                type = z > 0 ? WheelType.Front : WheelType.Rear,
            });
        }
        car.topSpeed = topSpeed;
        car.maxTorque = maxTorque;
        car.brakeTorque = 300;
        car.coefEngineBraking = 10;
        car.maximumTurn = 30;
        car.minimumTurn = 10;
        car.slipFactor = 1;
        // Only bit 8 is set, giving 256, so the mask selects WallsLayer alone.
        car.wallsLayerMaks = 1 << WallsLayer;
        return car;
    }
}
