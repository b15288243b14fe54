/*
 * Builds a robot-vacuum level entirely in code and plays it as a scripted session read from
 * standard input. Main opens the scene, runs one frame and prints a status block. It then reads
 * each non-blank, non-# line, echoes it, executes it through Run and prints the status again; an
 * exception is reported as an error without ending the loop. Run turns a line into simulated
 * input, either keys held or a mouse delta applied over a whole number of 1/60 s frames, or into a
 * reflection call on a named component. Status reads back the texts and states of the level's
 * components after each command.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Старт вместо сцены Unity: строит уровень в коде и играет его по командам со стандартного ввода.
/// </summary>
public static class Example
{
    /// <summary>
    /// Fixed step used for every simulated frame. Play turns a duration into a frame count with it,
    /// so 0.5 s becomes 30 frames.
    /// </summary>
    public const float FrameSeconds = 1f / 60f;
    /// <summary>
    /// Layer numbers are turned into masks with 1 &lt;&lt; layer, so ObstacleLayer 8 gives mask
    /// 256. A mask and the layer of the objects it should hit must use the same constant.
    /// </summary>
    public const int ObstacleLayer = 8, RobotLayer = 9, DirtLayer = 10;

    /// <summary>
    /// Every number is parsed and formatted with the invariant culture, so "0.5" reads and prints
    /// the same under any system locale.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static void Main()
    {
        Open("Level", BuildLevel);
        Console.WriteLine(Status());

        string line;
        // The loop runs until ReadLine returns null at the end of input, so a piped command file
        // is played through to its last line.
        while ((line = Console.ReadLine()) != null)
        {
            // Blank lines and lines whose first non-space character is # are skipped with no echo
            // and no status, which lets a command file carry comments.
            if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith("#")) continue;
            Console.WriteLine("> " + line.Trim());
            // A bad command (unknown key, object, component or member, an unparsable number, a
            // missing word) is printed as an error and the loop continues. The status after it is
            // still printed.
            try { Run(line); }
            catch (Exception e) { Console.WriteLine("Ошибка: " + e.Message); }
            Console.WriteLine(Status());
        }
    }

    /// <summary>Запуск: сцена с индексом 0, клавиатура и мышь, первый кадр.</summary>
    public static void Open(string scene, Action build)
    {
        SceneManager.AddScene(scene, build);
        // Devices are added before the first frame, so Keyboard.current and Mouse.current are set
        // before any Start or Update runs. Run also relies on them when it presses keys or sets
        // the mouse delta.
        InputSystem.AddDevice<Keyboard>();
        InputSystem.AddDevice<Mouse>();
        SceneManager.LoadScene(0);
        // Running one frame right away lets the opened scene's behaviours go through Start, which
        // Engine.Frame calls for behaviours not yet started. This happens before Main prints the
        // first status.
        Engine.Frame(FrameSeconds);
    }

    // ------------------------------------------------------------ Уровень

    /// <summary>Сцена «Level»: всё, что в Unity лежало бы в файле сцены.</summary>
    public static void BuildLevel()
    {
        var floor = new GameObject("Floor");
        floor.transform.position = new Vector3(0f, -0.05f, 0f);
        // A collider 0.1 tall centred at y = -0.05 puts the floor's top face exactly at y = 0, the
        // height at which the robot and the dirt spots stand.
        floor.AddComponent<BoxCollider>().size = new Vector3(20f, 0.1f, 20f);

        // --- Робот
        var robot = new GameObject("Robot") { layer = RobotLayer };
        robot.AddComponent<CharacterController>();
        var stats = robot.AddComponent<VacuumStats>();
        robot.AddComponent<Battery>();
        robot.AddComponent<RobotController>().stats = stats;
        var fit = robot.AddComponent<AutoFitController>();
        robot.AddComponent<MotorSound>().motorClip = Clip("Motor", 1f);
        // Both this mask and the X-ray mask select only ObstacleLayer. Of the objects built here,
        // only the Table (layer 8) is on that layer.
        robot.AddComponent<PlayerObstructionDetector>().obstructionMask = 1 << ObstacleLayer;
        robot.AddComponent<RobotXRay>().obstacleMask = 1 << ObstacleLayer;

        var model = Child(robot, "Model", Vector3.zero);
        // Bounds centred 0.045 up with height 0.09 span y from 0 to 0.09, giving a 0.34 by 0.34
        // body that rests on the floor.
        model.AddComponent<Renderer>().localBounds = new Bounds(new Vector3(0f, 0.045f, 0f), new Vector3(0.34f, 0.09f, 0.34f));
        fit.visualRoot = model.transform;
        var xray = Child(robot, "XRayVisual", Vector3.zero);
        xray.AddComponent<Renderer>().sharedMaterial = FadeMaterial("_FadeAmount");
        // The brush sits 0.12 ahead of the robot's centre along local +Z. Its mask selects only
        // DirtLayer, the layer each dirt spot is given below.
        Child(robot, "Brush", new Vector3(0f, 0f, 0.12f)).AddComponent<BrushCleaner>().dirtLayer = 1 << DirtLayer;
        var chargeLabel = Child(robot, "ChargeLabel", new Vector3(0f, 0.4f, 0f));
        var chargeText = chargeLabel.AddComponent<TextMeshPro>();
        chargeLabel.AddComponent<BillboardToCamera>();

        // --- Камера
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.transform.position = new Vector3(0f, 3f, -5f);
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraFollow>().target = robot.transform;

        // --- Грязь
        var dirt = new GameObject("Dirt") { tag = "DirtRoot" };
        // Four spots lie in a row straight ahead of the robot's start along +Z, 0.8 apart from z =
        // 1 to z = 3.4. The fifth is off to the side at x = 1.5.
        Vector3[] spots =
        {
            new Vector3(0f, 0f, 1f), new Vector3(0f, 0f, 1.8f), new Vector3(0f, 0f, 2.6f),
            new Vector3(0f, 0f, 3.4f), new Vector3(1.5f, 0f, 2.5f)
        };
        for (int i = 0; i < spots.Length; i++)
        {
            // Names run from DirtSpot1 to DirtSpot5, 1-based. These are the names that call and
            // menu commands must use, since Component finds objects by name.
            var spot = Child(dirt, "DirtSpot" + (i + 1), spots[i]);
            // The layer is set after Child because Child copies the parent's layer, and the Dirt
            // root is given no layer here.
            spot.layer = DirtLayer;
            spot.AddComponent<DirtSpot>();
            var r = spot.AddComponent<Renderer>();
            // Each spot gets its own Material from FadeMaterial, with _Alpha starting at 1,
            // instead of all spots sharing one.
            r.sharedMaterial = FadeMaterial("_Alpha");
            r.localBounds = new Bounds(Vector3.zero, new Vector3(0.3f, 0.02f, 0.3f));
            spot.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.02f, 0.3f);
        }

        // --- Зарядная станция
        var dock = new GameObject("ChargingStation");
        dock.transform.position = new Vector3(-1.5f, 0f, 0f);
        var dockBox = dock.AddComponent<BoxCollider>();
        dockBox.size = new Vector3(0.6f, 0.4f, 0.6f);
        // The dock is a trigger rather than a solid box, so contact with it comes through trigger
        // messages, which Engine.Frame dispatches each frame before Update.
        dockBox.isTrigger = true;
        var station = dock.AddComponent<ChargingStation>();
        station.stationLight = dock.AddComponent<Light>();
        station.chargeFx = dock.AddComponent<ParticleSystem>();
        station.chargeSound = dock.AddComponent<AudioSource>();
        station.chargeSound.clip = Clip("Charge", 2f);
        station.chargeSound.loop = true;

        // --- Стол между камерой и роботом
        var table = new GameObject("Table") { layer = ObstacleLayer };
        // The table lies on the sight line from the camera at (0, 3, -5) to the robot at the
        // origin. That line passes y = 1.4 at z ≈ -2.33, which is inside the table's z span of
        // -3.2 to -2.0 and its 0.1 thickness.
        table.transform.position = new Vector3(0f, 1.4f, -2.6f);
        table.AddComponent<BoxCollider>().size = new Vector3(2f, 0.1f, 1.2f);
        var tableRenderer = table.AddComponent<Renderer>();
        tableRenderer.sharedMaterial = FadeMaterial("_FadeAmount");
        tableRenderer.localBounds = new Bounds(Vector3.zero, new Vector3(2f, 0.1f, 1.2f));
        table.AddComponent<FadeObstacle>();

        // --- Интерфейс уровня
        var level = new GameObject("LevelManager").AddComponent<LevelManager>();
        // Text with a null parent leaves the label at the root. The time, speed, distance and
        // recharge texts below are children of WinPanel, so they are shown and hidden with it.
        level.progressLabel = Text("ProgressLabel", null);
        level.slider = new GameObject("ProgressSlider").AddComponent<Slider>();
        level.winPanel = new GameObject("WinPanel");
        level.timeText = Text("TimeText", level.winPanel);
        level.avgSpeedText = Text("AvgSpeedText", level.winPanel);
        level.distanceText = Text("DistanceText", level.winPanel);
        level.rechargesText = Text("RechargesText", level.winPanel);
        level.losePanel = new GameObject("LosePanel");
        level.winSound = Clip("Win", 2f);
        level.loseSound = Clip("Lose", 2f);

        new GameObject("GameTimer").AddComponent<GameTimer>().timerLabel = Text("TimerLabel", null);

        var hud = new GameObject("VacuumHUD").AddComponent<VacuumHUD>();
        hud.battery = robot.GetComponent<Battery>();
        hud.robot = robot.GetComponent<RobotController>();
        hud.chargeLabel = Text("BatteryLabel", null);
        hud.speedLabel = Text("SpeedLabel", null);
        // chargeModel is the world-space TextMeshPro floating above the robot, while chargeLabel
        // is a separate UI text. Status prints both.
        hud.chargeModel = chargeText;

        // --- Миникарта
        var minimapCamera = new GameObject("MinimapCamera");
        minimapCamera.AddComponent<Camera>().aspect = 1f;
        var mc = minimapCamera.AddComponent<MinimapCamera>();
        mc.orthoSize = 5f;
        mc.fixedCenter = new Vector3(0f, 0f, 2f);
        mc.target = robot.transform;

        var prefabs = new GameObject("Prefabs");
        // The marker templates sit under an inactive parent so the templates themselves stay
        // hidden. Status later looks for "RobotMarker(Clone)", the name Engine.Clone gives a copy
        // of such a template.
        prefabs.SetActive(false);
        var minimapObject = new GameObject("Minimap", typeof(RectTransform));
        ((RectTransform)minimapObject.transform).sizeDelta = new Vector2(200f, 200f);
        var minimap = minimapObject.AddComponent<Minimap>();
        minimap.minimapCamera = mc;
        minimap.robotMarkerPrefab = Marker("RobotMarker", prefabs);
        minimap.stationMarkerPrefab = Marker("StationMarker", prefabs);
        minimap.dirtMarkerPrefab = Marker("DirtMarker", prefabs);

        // --- Музыка и пример выпадающих списков
        var music = new GameObject("MusicPlayer").AddComponent<MusicPlayer>();
        music.tracks = new[] { Clip("Track1", 20f), Clip("Track2", 25f), Clip("Track3", 30f) };

        var sample = new GameObject("DropdownSample").AddComponent<DropdownSample>();
        // These dropdown fields are private, so they are filled by name through SetSerialized
        // rather than by assignment.
        SetSerialized(sample, "text", Text("DropdownText", null));
        SetSerialized(sample, "dropdownWithoutPlaceholder", new GameObject("DropdownWithoutPlaceholder").AddComponent<TMP_Dropdown>());
        var withPlaceholder = new GameObject("DropdownWithPlaceholder").AddComponent<TMP_Dropdown>();
        withPlaceholder.value = -1;
        SetSerialized(sample, "dropdownWithPlaceholder", withPlaceholder);
    }

    /// <summary>
    /// The child takes the parent's layer, so every robot part ends up on RobotLayer. SetParent
    /// with worldPositionStays false makes localPosition an offset from the parent.
    /// </summary>
    static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        var go = new GameObject(name) { layer = parent.layer };
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    /// <summary>
    /// The text gets its own RectTransform object and stays at the root when parent is null.
    /// </summary>
    static TMP_Text Text(string name, GameObject parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go.AddComponent<TextMeshProUGUI>();
    }

    /// <summary>
    /// Creates a 10 by 10 UI square parented under the given object.
    /// </summary>
    static GameObject Marker(string name, GameObject parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        ((RectTransform)go.transform).sizeDelta = new Vector2(10f, 10f);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static Material FadeMaterial(string property)
    {
        // Each call creates a new Material on the Custom/Fade shader, with the named float
        // starting at 1.
        var m = new Material(Shader.Find("Custom/Fade"));
        m.SetFloat(property, 1f);
        return m;
    }

    /// <summary>
    /// The sample count is seconds × 44100, truncated, in mono. Clip("Win", 2f) holds 88200
    /// samples, which reads back as a 2 s length.
    /// </summary>
    static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

    /// <summary>Приватное [SerializeField]-поле — так его заполняет загрузчик сцены Unity.</summary>
    static void SetSerialized(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    // ------------------------------------------------------------ Команды

    /// <summary>Одна команда: «KEY... SECONDS», «wait SECONDS», «mouse DX SECONDS», «call …», «menu …».</summary>
    public static void Run(string line)
    {
        // Null separators split on any whitespace, and empty pieces are dropped, so extra spaces
        // or tabs between words don't matter.
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        // Only the first word picks the command, in any case. Anything other than call, menu or
        // mouse is treated as a key list followed by a duration.
        switch (words[0].ToLowerInvariant())
        {
            case "call":
                // The form is call OBJECT COMPONENT MEMBER [ARG]. Words past the fifth are
                // ignored, so an argument cannot contain spaces.
                Call(Component(words[1], words[2]), words[3], words.Length > 4 ? words[4] : null);
                return;
            case "menu":
                // The form is menu OBJECT COMPONENT ITEM…, and the rest of the line is rejoined
                // with single spaces. Multi-word items work, but runs of spaces inside an item
                // collapse to one.
                Menu(Component(words[1], words[2]), string.Join(" ", words.Skip(3)));
                return;
            case "mouse":
                // The form is mouse DX SECONDS. The horizontal delta stays set for every frame
                // played and is then reset to zero, so "mouse 5 0.5" applies x = 5 on each of 30
                // frames.
                Mouse.current.delta.Set(new Vector2(float.Parse(words[1], Inv), 0f));
                Play(float.Parse(words[2], Inv));
                Mouse.current.delta.Set(Vector2.zero);
                return;
        }

        // The last word is always the duration. For example, "W LeftShift 1.5" holds both keys for
        // 90 frames, and "wait 2" holds nothing for 120 frames.
        float seconds = float.Parse(words[^1], Inv);
        var keys = words.Take(words.Length - 1)
            .Where(w => !w.Equals("wait", StringComparison.OrdinalIgnoreCase))
            .Select(w => Keyboard.current[(Key)Enum.Parse(typeof(Key), w, true)]).ToArray();
        foreach (var k in keys) k.Press();
        Play(seconds);
        foreach (var k in keys) k.Release();
    }

    static void Play(float seconds)
    {
        // The duration is rounded to the nearest whole frame, with at least one frame. 0.01 s
        // gives 1 frame, and a zero or negative duration also plays 1 frame.
        int frames = Math.Max(1, (int)Math.Round(seconds / FrameSeconds));
        for (int i = 0; i < frames; i++) Engine.Frame(FrameSeconds);
    }

    static Component Component(string objectName, string componentName)
    {
        var go = GameObject.Find(objectName) ?? throw new ArgumentException($"нет объекта {objectName}");
        // GetComponentsInChildren also returns components of children; the gameObject check keeps
        // only those on the named object itself. Type names compare exactly and case-sensitively,
        // and the first match wins.
        return go.GetComponentsInChildren<Component>().FirstOrDefault(c => c.gameObject == go && c.GetType().Name == componentName)
            ?? throw new ArgumentException($"нет компонента {componentName} на {objectName}");
    }

    /// <summary>Что делает событие UI: публичный метод (не больше одного аргумента) или установка свойства/поля.</summary>
    static void Call(Component target, string member, string arg)
    {
        Type type = target.GetType();
        // Picks the first public method with this name whose parameters fit. With no argument, the
        // method needs zero required parameters; with one, it needs at least one parameter and at
        // most one required. When several overloads fit, the one taken depends on reflection
        // order.
        var method = type.GetMethods().FirstOrDefault(m => m.Name == member
            && m.GetParameters().Count(p => !p.IsOptional) <= (arg == null ? 0 : 1)
            && m.GetParameters().Length >= (arg == null ? 0 : 1));
        if (method != null)
        {
            var ps = method.GetParameters();
            // The argument goes to the first parameter, converted to its type, and every other
            // parameter gets its default. For example, M(float v, bool b = true) called with "2"
            // receives (2f, true).
            var args = ps.Select((p, i) => i == 0 && arg != null ? Convert(arg, p.ParameterType) : p.DefaultValue).ToArray();
            method.Invoke(target, args);
            return;
        }
        var property = type.GetProperty(member);
        // When no method fits, the member is set instead: first a writable public property, then a
        // public field. With no argument, null is converted, which gives null for reference types
        // and throws for value types.
        if (property != null && property.CanWrite) { property.SetValue(target, Convert(arg, property.PropertyType)); return; }
        var field = type.GetField(member) ?? throw new ArgumentException($"нет члена {member} у {type.Name}");
        field.SetValue(target, Convert(arg, field.FieldType));
    }

    static object Convert(string value, Type type) =>
        type.IsEnum ? Enum.Parse(type, value, true) : System.Convert.ChangeType(value, type, Inv);

    /// <summary>Контекстное меню редактора: метод с [ContextMenu(ITEM)].</summary>
    static void Menu(Component target, string item)
    {
        // Non-public methods count too, and the attribute text must equal the item exactly. Invoke
        // with null arguments requires a method that takes no parameters.
        var method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .FirstOrDefault(m => m.GetCustomAttributes<ContextMenu>().Any(a => a.menuItem == item))
            ?? throw new ArgumentException($"нет пункта меню «{item}»");
        method.Invoke(target, null);
    }

    // ------------------------------------------------------------ Состояние

    /// <summary>Что видит игрок после команды.</summary>
    public static string Status()
    {
        var s = new StringBuilder();
        s.AppendLine(F("Время {0:F2} с, кадр {1}", Time.time, Time.frameCount));

        // Each section is printed only when its object exists, so Status also works on a scene
        // that lacks some of them.
        var robot = Object.FindFirstObjectByType<RobotController>();
        if (robot != null)
            s.AppendLine(F("Робот: позиция {0}, курс {1:F0}°, скорость {2:F0} см/с, пройдено {3:F2} м",
                robot.transform.position, robot.transform.eulerAngles.y, robot.CurrentSpeedCmPerSec, robot.TotalDistance));

        var hud = Object.FindFirstObjectByType<VacuumHUD>();
        if (hud != null)
            s.AppendLine($"HUD: {hud.chargeLabel.text} | {hud.speedLabel.text} | на роботе {hud.chargeModel.text} {hud.chargeModel.color}");

        var level = Object.FindFirstObjectByType<LevelManager>();
        var timer = Object.FindFirstObjectByType<GameTimer>();
        if (level != null)
            s.AppendLine(F("{0} (полоса {1:F2}) | таймер {2}", level.progressLabel.text, level.slider.value, timer != null ? timer.timerLabel.text : "-"));

        var station = Object.FindFirstObjectByType<ChargingStation>();
        if (station != null)
            s.AppendLine(F("Док: {0}, свет {1:F1}", station.IsCharging ? "заряжает" : "ожидает", station.stationLight.intensity));

        if (level != null)
        {
            // The panels are reported only while active, so a running level prints neither.
            if (level.winPanel.activeSelf)
                s.AppendLine($"Панель победы: {level.timeText.text} | {level.avgSpeedText.text} | {level.distanceText.text} | {level.rechargesText.text}");
            if (level.losePanel.activeSelf)
                s.AppendLine("Панель поражения: батарея 0%, F — заново");
        }

        var minimap = Object.FindFirstObjectByType<Minimap>();
        if (minimap != null && minimap.markerContainer != null)
        {
            // The marker position is read from the robot marker's clone by name, with "-" when no
            // clone is found.
            var marker = minimap.markerContainer.Find("RobotMarker(Clone)") as RectTransform;
            s.AppendLine($"Миникарта: маркеров {minimap.markerContainer.childCount}, робот {(marker != null ? marker.anchoredPosition.ToString() : "-")}");
        }

        var table = Object.FindFirstObjectByType<FadeObstacle>();
        var xray = Object.FindFirstObjectByType<RobotXRay>();
        if (table != null && xray != null)
            s.AppendLine(F("Стол: непрозрачность {0:F2}; рентген: {1}", Fade(table.GetComponent<Renderer>(), "_FadeAmount"),
                xray.xrayRenderers[0].enabled ? Fade(xray.xrayRenderers[0], "_FadeAmount").ToString("F2", Inv) : "скрыт"));

        var billboard = Object.FindFirstObjectByType<BillboardToCamera>();
        if (billboard != null)
            s.AppendLine(F("Подпись на роботе: курс {0:F0}°", billboard.transform.eulerAngles.y));

        var motor = Object.FindFirstObjectByType<MotorSound>();
        var music = MusicPlayer.GetInstance();
        if (motor != null)
        {
            var a = motor.GetComponent<AudioSource>();
            // Append rather than AppendLine keeps the motor and music on one line. The AppendLine
            // below ends that line even when neither object exists.
            s.Append(F("Мотор: {0} (громкость {1:F2}, тон {2:F2})", a.isPlaying ? "играет" : "молчит", a.volume, a.pitch));
        }
        if (music != null)
            s.Append(F("; музыка: {0}, трек «{1}»", music.IsPlaying ? "играет" : "молчит", music.CurrentIndex >= 0 ? music.tracks[music.CurrentIndex].name : "-"));
        s.AppendLine();

        var dropdownText = GameObject.Find("DropdownText");
        if (dropdownText != null)
            s.Append("Выпадающие списки: ").AppendLine(dropdownText.GetComponent<TMP_Text>().text.Replace("\n", " "));
        return s.ToString();
    }

    public static float Fade(Renderer r, string property)
    {
        // The value is read from the renderer's property block, not from its material, so it
        // reflects per-renderer overrides.
        var block = new MaterialPropertyBlock();
        r.GetPropertyBlock(block);
        return block.GetFloat(Shader.PropertyToID(property));
    }

    /// <summary>
    /// string.Format with the invariant culture, so {0:F2} always prints a dot as the decimal
    /// separator.
    /// </summary>
    static string F(string format, params object[] args) => string.Format(Inv, format, args);
}
