/*
 * Drives the game from a console: it builds each scene's objects in code, steps frames on the
 * engine's game clock, and turns typed commands into pointer moves, presses and button clicks.
 * Main calls Start, which resets the engine, registers one builder per scene in build order, loads
 * the menu and settles. Each later line goes to Run, which acts, settles and returns a text
 * picture of the screen. The static confirm and next buttons are set when the game scene is built
 * and are read by Show only while that scene is loaded. Drag and Show find cards and dice through
 * Hand and SelectionDice, so both use the same index order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Scripts;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Does the engine's part: builds the scenes as they would hold their objects, runs the frame loop
/// and turns typed commands into the player's clicks and drags.
/// </summary>
public static class Host
{
    /// <summary>
    /// Layers for the dice, the hand's drag surface and the cards; the masks below shift 1 by these
    /// numbers (layer 8 gives mask 256), and the render-texture raycaster only hits the cards
    /// layer.
    /// </summary>
    const int DiceLayer = 6, HandLayer = 7, CardsLayer = 8;
    /// <summary>
    /// Indexed by Engine.scene, so the names must stay in the order in which Start registers the
    /// scene builders.
    /// </summary>
    static readonly string[] sceneNames = { "menu", "game", "lose", "win" };
    /// <summary>
    /// Replaced each time the game scene is built; read by Show and by their own click handlers,
    /// which hide the button they belong to.
    /// </summary>
    static GameObject confirm, next;

    public static void Main()
    {
        Start();
        Console.WriteLine(Show());
        // Stops at the end of input or once Engine.quit is set; each command's report is printed
        // whole.
        for (string line; !Engine.quit && (line = Console.ReadLine()) != null;)
            Console.WriteLine(Run(line));
    }

    public static void Start()
    {
        Engine.Reset();
        (Input.mousePosition, Input.mouseHeld) = (new Vector3(Screen.width / 2f, Screen.height / 2f), false);
        Engine.scenes.Clear();
        // Each builder's list index is its build index: 0 menu, 1 game, 2 lose, 3 win, matching
        // sceneNames; the three menus share Menu and differ only in title.
        Engine.scenes.AddRange(new Action[] { () => Menu("Dice and cards"), Game, () => Menu("You lost: no candle is left."), () => Menu("You won: the debt is paid.") });
        SceneManager.LoadScene(0);
        // Scenes are switched only inside Engine.Frame, so frames must run before the first Show
        // can see the menu.
        Settle();
    }

    public static string Run(string line)
    {
        // Repeated spaces leave no empty words; an empty line has no first word and reaches the
        // default case.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Each word after the command becomes a number, or null if it is not an integer: "drag 0
        // x" gives [0, null], numeric is false, and the command is reported as unknown.
        var numbers = words.Skip(1).Select(w => int.TryParse(w, out var n) ? n : (int?)null).ToArray();
        bool numeric = numbers.All(n => n != null);
        switch (words.FirstOrDefault())
        {
            // The guard covers all four words, so "play 3" falls through to the default case.
            case "play" or "quit" or "confirm" or "next" when words.Length == 1:
                // Maps the command to the button object's name, which Click looks up.
                Click(words[0] switch { "play" => "Play", "quit" => "Quit", "confirm" => "Confirm", _ => "Next round" });
                break;
            case "point" when numbers.Length == 2 && numeric:
                Input.mousePosition = new Vector3(numbers[0].Value, numbers[1].Value);
                break;
            // Two numbers mean a hand card and a selection die, three mean a hand card and a
            // screen point; any other count, or a word that is not a number, is unknown.
            case "drag" when numbers.Length is 2 or 3 && numeric:
                // An index out of range returns at once, with no frames run and no screen shown.
                if (!Drag(numbers.Select(n => n.Value).ToArray())) return "No such card or die.";
                break;
            default:
                return $"Unknown command: {line}. Commands: play, quit, point X Y, drag CARD DIE, drag CARD X Y, confirm, next.";
        }
        // Screens that Settle captured at outcomes come first, then the screen once everything has
        // settled.
        return Settle() + Show();
    }

    /// <summary>
    /// Runs frames until nothing has moved or waited for 1.5 s of game time. What the screen shows
    /// when a round's outcome is triggered, with the thrown dice still on the table, is kept.
    /// </summary>
    public static string Settle()
    {
        var outcomes = "";
        // Stops after 1.5 s of game time with nothing busy, after 300 s in all, or on quit; both
        // counts add Time.deltaTime, the same step Engine.Frame adds to its clock.
        for (float idle = 0, time = 0; idle < 1.5f && time < 300 && !Engine.quit; time += Time.deltaTime)
        {
            Engine.Frame();
            // Any busy frame (timers, tweens, moving bodies) resets the idle count to 0.
            idle = Engine.Busy ? 0 : idle + Time.deltaTime;
            // Show clears the triggers it reports, so each batch of animator triggers fired while
            // thrown dice exist yields one captured screen.
            if (Engine.All<Dice>().Count > 0 && Engine.All<Animator>().Any(a => a.triggers.Count > 0)) outcomes += Show() + "\n";
        }
        return outcomes;
    }

    /// <summary>A shown, interactable button is clicked; any other click does nothing.</summary>
    static void Click(string name)
    {
        // Engine.All returns only objects active in the hierarchy, so a hidden button is not
        // found; if two active buttons share a name, the first one wins.
        var button = Engine.All<Button>().FirstOrDefault(b => b.gameObject.name == name);
        if (button != null && button.interactable) button.onClick.Invoke();
    }

    /// <summary>Presses on a hand card, drags to a selection die or a screen point, releases there.</summary>
    static bool Drag(int[] args)
    {
        var cards = Hand();
        var dice = SelectionDice();
        // && binds tighter than ||: the card index is always checked, the die index only in the
        // two-number form, and screen X and Y are never checked.
        if (args[0] < 0 || args[0] >= cards.Count || args.Length == 2 && (args[1] < 0 || args[1] >= dice.Count)) return false;
        Vector3 from = OnScreen(cards[args[0]].transform.position);
        Vector3 to = args.Length == 2 ? OnScreen(dice[args[1]].transform.position) : new Vector3(args[1], args[2]);
        // One frame with the pointer on the card before pressing, then one holding it, so the
        // press starts over the card.
        Input.mousePosition = from;
        Engine.Frame();
        Input.mouseHeld = true;
        Engine.Frame();
        // Ten frames move the pointer a tenth of the way each; from (100, 50) to (300, 50), the
        // fifth frame puts it at (200, 50).
        for (int i = 1; i <= 10; i++)
        {
            Input.mousePosition = from + (to - from) * (i / 10f);
            Engine.Frame();
        }
        // Released at the target for one frame; the rest of the drop plays out in the frames that
        // Run's Settle runs next.
        Input.mouseHeld = false;
        Engine.Frame();
        // True once the indices pass, whether or not a card was picked up or placed.
        return true;
    }

    public static Vector3 OnScreen(Vector3 world)
    {
        // Depth is dropped and x and y are rounded, giving numbers that can be typed back as point
        // or drag coordinates.
        var p = Camera.main.WorldToScreenPoint(world);
        return new Vector3(MathF.Round(p.x), MathF.Round(p.y));
    }

    /// <summary>
    /// Only cards that their hand lists, ordered by that list; the position is the card index that
    /// drag takes and Show prints.
    /// </summary>
    public static List<CardView> Hand() => Engine.All<CardView>().Where(c => c.Hand != null && c.Hand.IndexOf(c) >= 0).OrderBy(c => c.Hand.IndexOf(c)).ToList();

    /// <summary>
    /// Player dice come first, since OrderBy puts false before true, then each side runs left to
    /// right by world x; drag's die index and Show's numbering both follow this order.
    /// </summary>
    public static List<SelectorDice> SelectionDice() => Engine.All<SelectorDice>().OrderBy(d => !d.IsPlayer).ThenBy(d => d.transform.position.x).ToList();

    /// <summary>What the screen shows; sounds and animator triggers since the last call.</summary>
    public static string Show()
    {
        // The scene name comes first, then every active TextMeshPro label as "name: text".
        var lines = new List<string> { $"== {sceneNames[Engine.scene]} ==" };
        lines.AddRange(Engine.All<TextMeshProUGUI>().Select(t => $"{t.gameObject.name}: {t.text}"));
        // Outside the game scene, only the button names follow.
        if (Engine.scene != 1)
        {
            lines.Add("buttons: " + string.Join(", ", Engine.All<Button>().Select(b => b.gameObject.name)));
            return string.Join("\n", lines);
        }
        string Side(bool isPlayer) => isPlayer ? "player" : "enemy";
        // The view is the virtual camera with the highest priority; OrderByDescending is stable,
        // so on a tie the first one built wins.
        lines.Add("view: " + Engine.All<CinemachineVirtualCamera>().OrderByDescending(c => c.Priority).First().gameObject.name);
        lines.Add("hand: " + string.Join(", ", Hand().Select((c, i) => $"{i} {c.cardType}{(c.IsHovered ? " (lifted)" : "")}")));
        // A selection die with no card shows "none".
        lines.Add("selection dice: " + string.Join(", ", SelectionDice().Select((d, i) =>
            $"{i} {Side(d.IsPlayer)} {d.gameObject.name} card {d.currentCardEffect?.GetType().Name ?? "none"}")));
        // Shown means active in the hierarchy and enabled means interactable; the two are reported
        // separately.
        var button = confirm.GetComponent<Button>();
        lines.Add($"confirm: {(confirm.activeInHierarchy ? "shown" : "hidden")}, {(button.interactable ? "enabled" : "disabled")}");
        // Each thrown die gives its side, type, card effect class, material names and face:
        // "rolling" while its linear speed is above 0, otherwise the value of its side lowest in
        // world y, so spin alone does not count as rolling.
        lines.Add("thrown dice: " + string.Join(", ", Engine.All<Dice>().Select(d => $"{Side(d.isPlayers)} {d.data.type} " +
            $"{d.data.cardEffect.GetType().Name} [{string.Join(" ", d.body.sharedMaterials.Select(m => m.name))}] face " +
            (d.GetComponent<Rigidbody>().linearVelocity.magnitude > 0 ? "rolling" : d.diceSides.OrderBy(s => s.transform.position.y).First().value))));
        lines.Add($"candles lit: {RoundManager.instance.health.candleFires.Count(f => f.activeSelf)}");
        lines.Add($"next round: {(next.activeInHierarchy ? "shown" : "hidden")}");
        lines.Add("sounds: " + string.Join(", ", AudioManager.instance.source.played.Select(c => c.name)));
        lines.Add("triggers: " + string.Join(", ", Engine.All<Animator>().SelectMany(a => a.triggers)));
        // Cleared after listing, so the next call reports only later sounds and triggers.
        AudioManager.instance.source.played.Clear();
        Engine.All<Animator>().ForEach(a => a.triggers.Clear());
        return string.Join("\n", lines);
    }

    static void Menu(string title)
    {
        // MainMenu supplies both click handlers; the button names are what Run's play and quit
        // commands click.
        var menu = Make("Menu").Add<MainMenu>();
        Make("title").Add<TextMeshProUGUI>(new { text = title });
        MakeButton("Play", menu.Play);
        MakeButton("Quit", menu.Quit);
    }

    /// <summary>
    /// Builds the game scene and fills component fields directly; Engine wakes root objects only
    /// after this builder returns, so every reference is set before any Awake assigns a static
    /// instance.
    /// </summary>
    static void Game()
    {
        // Inactive, so the templates under it stay out of Engine.All, frame updates and waking.
        var prefabs = Make("Prefabs");
        prefabs.SetActive(false);
        var playerMaterial = new Material("player");
        var enemyMaterial = new Material("enemy");
        // Each per-card-type array below is built in this enum order.
        var cardTypes = Enum.GetValues<CardType>();

        var camera = Make("Main Camera").Add<Camera>();
        var canvas = Make("Canvas").Add<Canvas>();
        var canvasAnimator = canvas.gameObject.Add<Animator>();
        // A full-screen rect centred on the screen's middle under the canvas; its RawImage is the
        // raycaster's display.
        var view = Make("View", new Vector3(Screen.width / 2f, Screen.height / 2f), canvas.transform);
        view.Add<RectTransform>(new { rect = new Rect(-Screen.width / 2f, -Screen.height / 2f, Screen.width, Screen.height) });
        var rtRaycaster = camera.gameObject.Add<RenderTexturePhysicsRaycaster>(
            new { eventMask = (LayerMask)(1 << CardsLayer), renderCamera = camera, display = view.Add<RawImage>() });
        Make("EventSystem").Add<EventSystem>();

        // Only the default view gets a priority here; Show reports whichever view has the highest.
        var defaultCamera = Make("default view", new Vector3(0, 0, -10)).Add<CinemachineVirtualCamera>(new { Priority = 10 });
        defaultCamera.gameObject.Add<CameraMovement>(new { maxAngle = 5f });
        // The dice view sits at x 50, tilted down 40 degrees toward the table, which is also
        // centred at x 50.
        var diceCamera = Make("dice view", new Vector3(50, 10, -12), euler: new Vector3(40, 0, 0)).Add<CinemachineVirtualCamera>();
        var candle = Make("candle view", new Vector3(-8, 3, -4)).Add<CinemachineVirtualCamera>();
        // The anonymous property names must equal CameraManager's field names, because Add sets
        // fields by name.
        Make("CameraManager").Add<CameraManager>(new { defaultCamera, diceCamera, candle, blendTime = 0.5f });
        var boat = Make("Boat");
        boat.Add<Boat>(new { animator = boat.Add<Animator>() });

        // Labels appear in Show as "name: text"; scores and coins start at "0", round and debt
        // start empty.
        var currentRound = Label("round");
        var playerScoreText = Label("player score", "0");
        var enemyScoreText = Label("enemy score", "0");
        var currentCoins = Label("coins", "0");
        var neededCoins = Label("debt");
        // A legacy Text that is moved under the confirm button and also passed to
        // DiceSelectionManager as ConfirmButtonText.
        var ConfirmButtonText = Make("Confirm label").Add<Text>(new { text = "Confirm" });
        // Both buttons start hidden, and each click hides its own button after acting, so the
        // button must be shown again before a second click.
        confirm = MakeButton("Confirm", () => { DiceSelectionManager.instance.ConfirmSelectedDices(); confirm.SetActive(false); }, false);
        ConfirmButtonText.transform.SetParent(confirm.transform);
        next = MakeButton("Next round", () => { GameManager.instance.StartNewRound(); next.SetActive(false); }, false);

        var source = Make("Audio").Add<AudioSource>();
        Make("AudioManager").Add<AudioManager>(new { source });

        // The card template is on the cards layer, the only layer the raycaster hits.
        var card = Make("Card", parent: prefabs.transform, layer: CardsLayer);
        card.Add<BoxCollider>(new { size = new Vector3(1, 1.4f, 0.05f) });
        var visual = Make("Visual", parent: card.transform);
        // cardMaterial and discription have one entry per CardType, in enum order.
        card.Add<CardView>(new
        {
            visual = visual.transform, visualRenderer = visual.Add<MeshRenderer>(),
            cardMaterial = cardTypes.Select(t => new Material($"{t} card")).ToArray(),
            takeCardSound = Sound("card take"), cardHoverSound = Sound("card hover"), cardApplySound = Sound("card apply"),
            discription = cardTypes.Select(t => Make($"{t} description", parent: prefabs.transform)).ToArray(),
            diceMask = (LayerMask)(1 << DiceLayer), handMask = (LayerMask)(1 << HandLayer),
        });
        // The hand row is at y -3.5, with the deck 8 units to its right.
        var hand = Make("Hand", new Vector3(0, -3.5f, 0)).Add<CardHand>(new { rtRaycaster, cardTakeSound = Sound("card to hand") });
        // A thin 40 by 30 trigger on the hand layer, 0.6 in front of the cards toward negative z.
        Make("Drag surface", new Vector3(0, 0, -0.6f), layer: HandLayer).Add<BoxCollider>(new { size = new Vector3(40, 30, 0.01f), isTrigger = true });
        var dealer = Make("CardDealer").Add<CardDealer>(new
        {
            hand, cardPrefab = card.GetComponent<CardView>(), deckPoint = Make("Deck", new Vector3(8, -3.5f, 0)).transform, ConfirmButtom = confirm,
        });
        Make("CardManager").Add<CardManager>(new { dealer, hand });

        // One selection-die template per DiceType, in enum order, on the dice layer.
        var dicePrefabs = Enum.GetValues<DiceType>().Select(type =>
        {
            var die = Make(type.ToString(), parent: prefabs.transform, layer: DiceLayer);
            die.Add<BoxCollider>();
            die.Add<SelectorDice>(new { body = die.Add<MeshRenderer>(), playerMaterial, enemyMaterial });
            return die;
        }).ToArray();
        Make("DiceSelectionManager").Add<DiceSelectionManager>(new
        {
            dicePrefabs, playerDicePoint = Make("Player dice", new Vector3(0, 0.5f, 0)).transform, enemyDicePoint = Make("Enemy dice", new Vector3(0, 2.5f, 0)).transform,
            diceSpaceBetween = 1.5f, diceAppearTime = 0.3f, diceRotateTime = 0.4f, diceRotateForce = 180f, diceQueueDeley = 0.2f,
            ConfirmButton = confirm.GetComponent<Button>(), ConfirmButtonText, diceAppear = Sound("dice appear"),
        });

        // Centred at y -0.5 with height 1, so the table's top is at y 0, below both throw points.
        Make("Table", new Vector3(50, -0.5f, 0)).Add<BoxCollider>(new { size = new Vector3(30, 1, 30) });
        // One edge material per CardType in enum order, given to the thrown dice as
        // cardEffectMaterial.
        var edges = cardTypes.Select(t => new Material($"{t} edge")).ToArray();
        var thrownPrefabs = Enum.GetValues<DiceType>().Select(type =>
        {
            // Thrown templates in DiceType order, since ThrowDiceManager picks them by (int)type;
            // no layer is given, so they stay on layer 0.
            var die = Make(type.ToString(), parent: prefabs.transform);
            die.Add<Rigidbody>();
            die.Add<BoxCollider>();
            // Face count comes from the type name: "D20"[1..] is "20", giving 20 faces.
            int faces = int.Parse(type.ToString()[1..]);
            var diceSides = Enumerable.Range(0, faces).Select(i =>
            {
                // Faces spread evenly over the die's sphere.
                float y = 1 - 2 * (i + 0.5f) / faces, r = MathF.Sqrt(1 - y * y), turn = i * 2.39996f;
                // Scaled by 0.5, so the faces lie on a sphere of radius 0.5 around the die's
                // centre.
                var side = Make($"side {i + 1}", new Vector3(MathF.Cos(turn) * r, y, MathF.Sin(turn) * r) * 0.5f, die.transform);
                side.Add<BoxCollider>(new { size = Vector3.one * 0.2f });
                return side.Add<DiceSide>(new
                {
                    visualCount = Make("count", parent: side.transform).transform, value = i + 1, appearTime = 0.15f, extandScale = 1.5f, jumpheight = 0.3f,
                });
            }).ToArray();
            return die.Add<Dice>(new
            {
                diceSides, body = die.Add<MeshRenderer>(new { sharedMaterials = new[] { new Material("plain"), new Material("plain edge") } }),
                playerMaterial, enemyMaterial, cardEffectMaterial = edges, diceHitingSound = new[] { Sound("dice hit 1"), Sound("dice hit 2") },
            });
        }).ToArray();
        // Both throw points sit over the table at x 50; the enemy's is turned 180 degrees, so both
        // sides throw toward z 0.
        Make("ThrowDiceManager").Add<ThrowDiceManager>(new
        {
            dicePrefabs = thrownPrefabs, playerThrowPoint = Make("Player throw", new Vector3(50, 2, -5)).transform,
            enemyThrowPoint = Make("Enemy throw", new Vector3(50, 2, 5), euler: new Vector3(0, 180, 0)).transform,
            diceSpaceBetween = 1.5f, throwForce = 5f, maxSpin = 10f,
        });
        Make("ScoreCountManager").Add<ScoreCountManager>(new { countDelay = 0.5f, playerScoreText, enemyScoreText });

        var coin = Make("Coin", parent: prefabs.transform);
        coin.Add<Rigidbody>();
        coin.Add<BoxCollider>(new { size = new Vector3(0.5f, 0.1f, 0.5f) });
        var scales = Make("Scales", new Vector3(-20, 0, 0)).transform;
        var scale = Make("Scale", parent: scales);
        scale.Add<BoxCollider>(new { center = new Vector3(0, -0.4f, 0), size = new Vector3(3, 1, 3) });
        // The coin spawn is a root object at (-20, 3, 0), 3 units above Scales; the scale min and
        // max sit at local y 0 and -1, and the measure min and max at y 0 and 2.
        var coins = Make("PlayerCoins").Add<PlayerCoins>(new
        {
            debt = 60, coin, scale = scale.transform, measurement = Make("Measure", new Vector3(2, 0, 0), scales).transform,
            minScalePoint = Make("Scale min", parent: scales).transform, maxScalePoint = Make("Scale max", new Vector3(0, -1, 0), scales).transform,
            minMeasure = Make("Measure min", new Vector3(2, 0, 0), scales).transform, maxMeasure = Make("Measure max", new Vector3(2, 2, 0), scales).transform,
            coinSpawnPoint = Make("Coin spawn", new Vector3(-20, 3, 0)).transform, currentCoins, neededCoins, coinPerPoint = 5, coinHit = Sound("coin hit"),
        });
        var explode = Make("Explosion", parent: prefabs.transform).Add<ParticleSystem>();
        // Three candle flames at x -8, -7 and -6, y 3, matching maxHealth 3; the candle view looks
        // at them from z -4.
        var health = Make("PlayerHealth").Add<PlayerHealth>(new
        {
            maxHealth = 3, candleFires = Enumerable.Range(0, 3).Select(i => Make($"candle fire {i}", new Vector3(-8 + i, 3, 0))).ToArray(),
            explodePreparation = 0.5f, shakePower = 0.2f, explode, explodeSound = Sound("explosion"),
        });

        Make("GameManager").Add<GameManager>(new { newRoundDelay = 1f, cardShowDeley = 0.5f, canvasAnimator, currentRound, newRoundAudio = Sound("new round") });
        Make("RoundManager").Add<RoundManager>(new
        {
            roundEndDeley = 1.5f, canvasAnim = canvasAnimator, coins, health, playerWin = Sound("player wins"), enemyWin = Sound("enemy wins"), nextRoundButton = next,
        });
    }

    static GameObject Make(string name, Vector3 position = default, Transform parent = null, int layer = 0, Vector3 euler = default)
    {
        // SetParent with false keeps local values, so position and euler are relative to the
        // parent, or to the world at the root; the defaults give the origin, no rotation and layer
        // 0.
        var g = new GameObject(name) { layer = layer };
        g.transform.SetParent(parent, false);
        g.transform.localPosition = position;
        g.transform.localRotation = Quaternion.Euler(euler);
        return g;
    }

    /// <summary>Adds a component and sets its fields, public or serialized, from the values' properties.</summary>
    static T Add<T>(this GameObject g, object values = null) where T : Component, new()
    {
        // Anonymous-object properties are matched to fields only, and each name must match a field
        // of T or of one of its base types.
        var component = g.AddComponent<T>();
        // A null values object adds the component with its default field values.
        foreach (var p in values?.GetType().GetProperties() ?? [])
            Field(typeof(T), p.Name).SetValue(component, p.GetValue(values));
        return component;
    }

    /// <summary>
    /// Walks up the base types until it finds a field of that name, private fields included.
    /// </summary>
    static FieldInfo Field(Type type, string name) =>
        type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) ?? Field(type.BaseType, name);

    static GameObject MakeButton(string name, Action click, bool shown = true)
    {
        var g = Make(name);
        g.Add<Button>().onClick.AddListener(click);
        g.SetActive(shown);
        return g;
    }

    static TextMeshProUGUI Label(string name, string text = "") => Make(name).Add<TextMeshProUGUI>(new { text });

    /// <summary>
    /// Each sound is a new clip named after the sound, and Show lists played clips by these names.
    /// </summary>
    static AudioData Sound(string name) => new() { clip = new AudioClip(name) };
}
