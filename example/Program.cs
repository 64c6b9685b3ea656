// The start: does Unity's part for this game. It builds the two scenes as saved scenes would (art is blank),
// runs the frame loop, and reads commands for the keyboard, the mouse and the screen from standard input.
using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    /// <summary>
    /// Kept from BuildUpgrades so that "click evolve" can check whether the button is on show
    /// before calling TierUp; each rebuild of the Upgrades scene replaces it with the new scene's
    /// button.
    /// </summary>
    static GameObject evolveButton;

    /// <summary>
    /// Reads commands until standard input ends and ReadLine gives null. A line that fails to parse
    /// prints "? " and the line, and the loop goes on: "move 1" lacks words
    /// (IndexOutOfRangeException), "press Tab" names no KeyCode (ArgumentException), "wait x" is no
    /// number (FormatException).
    /// </summary>
    public static void Main()
    {
        Start();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            try { Command(line); }
            catch (Exception e) when (e is FormatException or ArgumentException or IndexOutOfRangeException) { Console.WriteLine($"? {line}"); }
        }
    }

    // CreeperBeh reads UpgradeManager.upgradeList, which UpgradeManager.Start fills, so "Upgrades" comes first.
    public static void Start()
    {
        SceneManager.builders["Upgrades"] = BuildUpgrades;
        SceneManager.builders["Level"] = BuildLevel;
        SceneManager.LoadScene("Upgrades");
        // LoadScene only records the name. The first frame builds the scene at its end, and the
        // second runs the new behaviours' Start, so the screen is ready when Start returns.
        // Calling Start again, as the tests do, makes that first frame remove the old game's root
        // objects before building.
        Engine.Frame();
        Engine.Frame();
    }

    public static void Command(string line)
    {
        // RemoveEmptyEntries lets several spaces separate words. A blank line has no first word,
        // so FirstOrDefault gives null and the null case does nothing.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case "press":
                // The key is down for exactly one frame: GetKeyDown sees it during this Frame, and
                // the set is emptied after it.
                Input.keysDown.Add(Enum.Parse<KeyCode>(words[1]));
                Engine.Frame();
                Input.keysDown.Clear();
                break;
            case "move":
                // The axes keep these values for every frame of the wait and go back to 0 after
                // it; "move 1 0 1" holds Horizontal at 1 for 1 / 0.02 = 50 frames.
                Input.axes["Horizontal"] = Number(words[1]);
                Input.axes["Vertical"] = Number(words[2]);
                Wait(Number(words[3]));
                Input.axes["Horizontal"] = Input.axes["Vertical"] = 0;
                break;
            case "wait":
                Wait(Number(words[1]));
                break;
            case "click":
                // Only the Upgrades scene has an UpgradeManager, so in the Level scene Find gives
                // null and the click is ignored.
                var manager = Find<UpgradeManager>();
                if (manager == null) break;
                if (words[1] == "evolve")
                {
                    // The manager's method runs between frames, as a UI event would; Engine.Safe
                    // logs what it throws instead of ending the host.
                    if (evolveButton.activeInHierarchy) Engine.Safe(manager.TierUp);
                }
                else if (Find<UpgradeButton>(b => b.button_id == int.Parse(words[1])) is UpgradeButton button)
                    Engine.Safe(() => manager.DoUpgrade(button));
                break;
            case "show":
                // Every active label is printed first, then the world position of each active root
                // object, with at most two decimals and invariant culture, as in "Creeper (0, 0,
                // 0)". Children such as the HUD's labels get no position line.
                foreach (var go in Engine.scene.Where(g => g.activeInHierarchy))
                    if (go.GetComponent<TMP_Text>() is TMP_Text label) Console.WriteLine($"{go.name}: {label.text}");
                foreach (var go in Engine.scene.Where(g => g.activeInHierarchy && g.transform.parent == null))
                    Console.WriteLine(FormattableString.Invariant($"{go.name} ({go.transform.position.x:0.##}, {go.transform.position.y:0.##}, {go.transform.position.z:0.##})"));
                break;
            case null:
                break;
            default:
                Console.WriteLine("commands: press Space|Escape|Return, move H V SECONDS, wait SECONDS, click N|evolve, show");
                break;
        }
    }

    /// <summary>
    /// The invariant culture makes "0.1" parse the same under any system locale.
    /// </summary>
    static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    static void Wait(float seconds)
    {
        // Seconds are rounded to whole 0.02 s frames, so 1.1 runs 55 frames, and a zero or
        // negative time runs none.
        for (int i = (int)MathF.Round(seconds / Engine.step); i > 0; i--) Engine.Frame();
    }

    // The first component of that type on an active object of the scene.
    public static T Find<T>(Func<T, bool> match = null) where T : Component =>
        Engine.scene.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null && (match == null || match(c)));

    /// <summary>
    /// Builds three tiers of five UpgradeButtons. Each button is named like "Tier1 Button0" and has
    /// three child labels ending in " name", " progress" and " price". button_id is 0 to 4 within
    /// each tier, and upgrade_tier is 1 to 3. The balance label is a root object.
    /// </summary>
    static void BuildUpgrades()
    {
        var balance = Label("Balance", null);
        var tiers = new GameObject[3];
        for (int t = 0; t < 3; t++)
        {
            tiers[t] = new GameObject($"Tier{t + 1}");
            for (int id = 0; id < 5; id++)
            {
                var button = Make($"Tier{t + 1} Button{id}", id, 0, tiers[t]);
                Set(button.AddComponent<UpgradeButton>(), ("button_id", id), ("upgrade_tier", t + 1),
                    ("upg_name", Label(button.name + " name", button)), ("progress", Label(button.name + " progress", button)),
                    ("price", Label(button.name + " price", button)));
            }
        }
        evolveButton = new GameObject("EvolveButton");
        evolveButton.SetActive(false);
        // The manager is made last, so every object handed to it already exists; its Start runs
        // only in the next frame.
        Set(new GameObject("UpgradeManager").AddComponent<UpgradeManager>(), ("balance_text", balance), ("tiers", tiers), ("evolveButton", evolveButton));
    }

    static void BuildLevel()
    {
        var creeper = Make("Creeper", 0, 0);
        creeper.AddComponent<Rigidbody>();
        creeper.AddComponent<Collider>();
        // The blast sphere is a child at the creeper's centre, so it moves with the creeper, and
        // it starts inactive.
        var sphere = Make("BoomSphere", 0, 0, creeper, "boomsphere");
        sphere.AddComponent<Collider>();
        sphere.SetActive(false);
        var model = Make("Model", 0, 0, creeper);
        model.AddComponent<Animator>();
        // The same Material object is set on the renderer and passed as mat_default, so the
        // default look can be put back or compared by reference.
        var look = new Material { name = "default" };
        var renderer = model.AddComponent<SkinnedMeshRenderer>();
        renderer.material = look;
        var creeperBeh = Set(creeper.AddComponent<CreeperBeh>(), ("boomSphere", sphere), ("_meshRenderer", renderer), ("mat_default", look),
            ("mat_beforeBoom", new Material { name = "before boom" }), ("mat_black", new Material { name = "black" }));

        var hud = Make("HUD", 0, 0);
        Set(hud.AddComponent<UI_CreeperController>(), ("hp", Label("HP", hud)), ("score", Label("Score", hud)), ("creeper", creeperBeh));
        Set(Make("GameManager", 0, 0).AddComponent<GameManager>(), ("_creeper", creeperBeh));

        var point = Make("ScorePoint", 0, 0, null, "scorepoint");
        point.AddComponent<PointscoreBeh>();
        point.AddComponent<BoxCollider>();
        point.AddComponent<Rigidbody>();
        Make("Powder", 0, 0, point);
        // The score point and its Powder child are first built in the scene. Prefab then takes
        // both out, so this original never runs and only Instantiate's copies appear.
        Engine.Prefab(point);
        var present = Destructible("Present", 0, 0, "present", 25, 5, 5, point);
        // spawnObj points at the present prefab itself. CopyTo copies fields memberwise, so each
        // clone's spawnObj still points at this prefab.
        Set(present.GetComponent<DestructableBeh>(), ("spawnObj", present));
        Engine.Prefab(present);

        // The three destructibles stand 1.5 from the creeper. Two scale-1 colliders touch only
        // when closer than (1 + 1) / 2 = 1, but a blast sphere of scale 3.2 reaches (3.2 + 1) / 2
        // = 2.1.
        Destructible("Crate", 1.5f, 0, "Untagged", 10, 5, 5, point);
        // This scene present is a separate object, and its spawnObj is the prefab rather than
        // itself.
        Set(Destructible("Present", -1.5f, 0, "present", 25, 5, 5, point).GetComponent<DestructableBeh>(), ("spawnObj", present));
        Destructible("Block", 0, -1.5f, "Untagged", 50, 10, 5, point);
        Make("Pizza", 0, 5, null, "pizza").AddComponent<Collider>();
        Make("Flower", -5, 0, null, "regenflower").AddComponent<Collider>();

        var arrow = Make("Arrow", 0, 0, null, "arrow");
        arrow.AddComponent<Collider>();
        Engine.Prefab(arrow);
        Set(Make("Guardian", -3, -20).AddComponent<GuardianBeh>(), ("player", creeper.transform), ("arrow", arrow));

        var animal = Make("Animal", 20, 20);
        animal.AddComponent<Rigidbody>();
        Set(animal.AddComponent<AnimalBeh>(), ("speed", 2f));
        var villager = Make("Villager", -10, 10);
        villager.AddComponent<Rigidbody>();
        Make("Head", 0, 0, villager);
        Set(villager.AddComponent<VillageBeh>(), ("player", creeper.transform));
    }

    /// <summary>
    /// Makes a tagged object at (x, 0, z) and sets its DestructableBeh fields by name. For example,
    /// the crate gets health 10, threshold 5, gain 5, and the score-point prefab as scoreObj.
    /// </summary>
    static GameObject Destructible(string name, float x, float z, string tag, float health, int threshold, int gain, GameObject point)
    {
        var go = Make(name, x, z, null, tag);
        // The box collider starts disabled, so Physics ignores the object until something enables
        // the collider.
        go.AddComponent<BoxCollider>().enabled = false;
        go.AddComponent<Rigidbody>();
        Set(go.AddComponent<DestructableBeh>(), ("health", health), ("threshold", threshold), ("gain", gain), ("scoreObj", point));
        return go;
    }

    /// <summary>
    /// The object is made at the root and then parented. SetParent keeps the world position, so
    /// setting localPosition afterwards is what places a child at (x, 0, z) from its parent. A null
    /// parent leaves the object a root.
    /// </summary>
    static GameObject Make(string name, float x, float z, GameObject parent = null, string tag = "Untagged")
    {
        var go = new GameObject(name) { tag = tag };
        go.transform.SetParent(parent?.transform);
        go.transform.localPosition = new Vector3(x, 0, z);
        return go;
    }

    /// <summary>
    /// Each label is a child object of its own that carries only the TMP_Text.
    /// </summary>
    static TMP_Text Label(string name, GameObject parent) => Make(name, 0, 0, parent).AddComponent<TMP_Text>();

    // Sets the [SerializeField] fields, as a saved scene does.
    static T Set<T>(T component, params (string field, object value)[] fields) where T : Component
    {
        // Each field is looked up on T by its exact name, public or private, and the value must
        // fit the field's type, or SetValue throws.
        foreach (var (field, value) in fields)
            typeof(T).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                .SetValue(component, value);
        return component;
    }
}
