/*
 * Builds every playable scene in code and publishes the pieces that the watcher and the inputs
 * reach. Register creates the two gamepads once, clears the static references and gives EngineHost
 * one builder per scene name, which runs when that scene loads. Each boss builder starts from
 * Arena. Arena lays out walls, both players, the countdown text and a boss body, sets Players and
 * Boss, and returns the controller so the builder can fill its inspector fields. Prefabs are built
 * as ordinary objects and then taken out of the scene with MakePrefab.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// The host's part of each scene: built in code in its plainest working form, with the objects and
/// inspector fields its scripts take. Sprites are blank placeholders.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Pads[0] feeds player 1 and Pads[1] player 2. They outlive scene swaps, so inputs reach
    /// whichever scene's PlayerInput is bound to them.
    /// </summary>
    public static Gamepad[] Pads;
    public static MainMenuController Menu;
    public static CharacterSelectManager Select;
    public static PlayerMovements[] Players;
    public static MonoBehaviour Boss;

    public static void Register()
    {
        Pads = new[] { new Gamepad(), new Gamepad() };
        // These are set only when their scene is built, so each run starts with them empty; the
        // watcher treats a null Players or Boss as none.
        Menu = null;
        Select = null;
        Players = null;
        Boss = null;
        EngineHost.RegisterScene("MainMenu", () => Menu = new GameObject("Main Menu").AddComponent<MainMenuController>());
        EngineHost.RegisterScene("CharacterSelect", BuildCharacterSelect);
        EngineHost.RegisterScene("Boss1", BuildBoss1);
        EngineHost.RegisterScene("Boss2", BuildBoss2);
        EngineHost.RegisterScene("Boss3", BuildBoss3);
        EngineHost.RegisterScene("Boss4", BuildBoss4);
    }

    static void BuildCharacterSelect()
    {
        Select = new GameObject("Character Select").AddComponent<CharacterSelectManager>();
        Select.slotPositions = new RectTransform[3];
        Select.slotImages = new Image[3];
        Select.normalSprites = Sprites("normal");
        Select.hoverSprites = Sprites("hover");
        Select.readySprites = Sprites("ready");
        for (int i = 0; i < 3; i++)
        {
            var slot = new GameObject("Slot " + (i + 1), typeof(RectTransform));
            // For i = 0, 1, 2 the slots sit at x = -200, 0 and 200.
            slot.transform.position = new Vector3(-200 + 200 * i, 0, 0);
            Select.slotPositions[i] = (RectTransform)slot.transform;
            Select.slotImages[i] = slot.AddComponent<Image>();
        }
        Select.cursorP1 = (RectTransform)new GameObject("Cursor P1", typeof(RectTransform)).transform;
        Select.cursorP2 = (RectTransform)new GameObject("Cursor P2", typeof(RectTransform)).transform;
        Select.player1 = Input(new GameObject("Player 1 Input"), 0);
        Select.player2 = Input(new GameObject("Player 2 Input"), 1);
    }

    static Sprite[] Sprites(string kind)
    {
        // Sprite i pairs with slot i, so Sprites("hover")[0] is named "slot 1 hover".
        return Enumerable.Range(1, 3).Select(i => new Sprite { name = $"slot {i} {kind}" }).ToArray();
    }

    /// <summary>
    /// Gives owner a PlayerInput whose device is the pad at that index, with a "Move" action read
    /// from its left stick. It serves both the selection cursors and the arena players.
    /// </summary>
    static PlayerInput Input(GameObject owner, int pad)
    {
        var input = owner.AddComponent<PlayerInput>();
        input.devices.Add(Pads[pad]);
        input.actions.AddAction("Move", Pads[pad].leftStick);
        return input;
    }

    static void BuildBoss1()
    {
        var boss = Arena<BossController>(new Vector3(0, 1.1f, 6), out TextMeshProUGUI countdown);
        boss.countdownTexts = new[] { countdown };
        boss.bulletPrefab = BulletPrefab("Bullet");
        boss.firePoint = Child(boss.gameObject, "FirePoint", Vector3.zero, 0).transform;
        // The trap is a trigger box in the south-west corner, away from where the players start at
        // z = -6.
        var trap = Box("Trap", new Vector3(-10, 0.5f, -10), new Vector3(2, 1, 2));
        trap.isTrigger = true;
        trap.gameObject.AddComponent<DamageTrap>();
    }

    static void BuildBoss2()
    {
        var boss = Arena<Boss2Controller>(new Vector3(0, 1, 6), out TextMeshProUGUI countdown);
        boss.countdownTexts = new[] { countdown };
        // Built by hand rather than with BulletPrefab because it carries Boss2Bullet instead of
        // BossBullet. MakePrefab runs only after that component is on it.
        var bullet = Ball("Boss2Bullet", 0.25f);
        bullet.AddComponent<Boss2Bullet>();
        EngineHost.MakePrefab(bullet);
        boss.bulletPrefab = bullet;
        boss.mainFirePoint = Child(boss.gameObject, "MainFirePoint", new Vector3(0, 0, 1.5f), 0).transform;
        boss.spinFirePoints = FirePoints(boss.gameObject, "SpinFirePoint");
        boss.burrowIndicator = Child(boss.gameObject, "BurrowIndicator", new Vector3(0, -1, 0), 0);
        // A shield stands in the arena, and player 2 carries an active one.
        Box("Shield", new Vector3(-8, 1, 0), new Vector3(1, 2, 4)).gameObject.tag = "Shield";
        // Arena has just assigned Players, so index 1 is this scene's second player.
        Players[1].isShieldActive = true;
    }

    static void BuildBoss3()
    {
        var boss = Arena<Boss3Controller>(new Vector3(0, 1, 3), out TextMeshProUGUI countdown);
        boss.countdownTexts = new[] { countdown };
        // The minion is built at the origin and becomes a prefab only at the end, because
        // MakePrefab removes from the scene only the objects in its hierarchy at that moment.
        var minion = Box("Minion", Vector3.zero, new Vector3(1, 1, 1)).gameObject;
        minion.tag = "Minion";
        var controller = minion.AddComponent<MinionController>();
        controller.firePoint = Child(minion, "FirePoint", new Vector3(0, 0, 1), 0).transform;
        controller.laserObject = Child(minion, "Laser", Vector3.zero, 0);
        var beam = controller.laserObject.AddComponent<SphereCollider>();
        // The trigger sphere is centred 3 units in front of the laser object with radius 2.5, so
        // along that axis it covers 0.5 to 5.5.
        beam.center = new Vector3(0, 0, 3);
        beam.radius = 2.5f;
        beam.isTrigger = true;
        controller.laserObject.AddComponent<LaserDamage>();
        controller.rocketPrefab = BulletPrefab("Rocket");
        EngineHost.MakePrefab(minion);
        boss.minionPrefab = minion;
    }

    static void BuildBoss4()
    {
        var boss = Arena<Boss4Controller>(new Vector3(0, 1, 6), out TextMeshProUGUI countdown);
        boss.countdownTexts = new[] { countdown };
        boss.bulletPrefab = BulletPrefab("Bullet");
        boss.mainFirePoint = Child(boss.gameObject, "MainFirePoint", new Vector3(0, 0, 1.5f), 0).transform;
        boss.stormFirePoints = FirePoints(boss.gameObject, "StormFirePoint");
    }

    // Ground, four walls thick enough for the fastest bullet, two players with their hearts, the
    // countdown text and the boss with its animated model.
    static T Arena<T>(Vector3 bossPosition, out TextMeshProUGUI countdown) where T : MonoBehaviour
    {
        new GameObject("Ground").AddComponent<MeshCollider>();
        // Wall centres at ±16 with thickness 2 put the inner faces at ±15, and the 34-unit length
        // runs from -17 to 17, so the corners close.
        Box("Wall North", new Vector3(0, 2, 16), new Vector3(34, 4, 2));
        Box("Wall South", new Vector3(0, 2, -16), new Vector3(34, 4, 2));
        Box("Wall East", new Vector3(16, 2, 0), new Vector3(2, 4, 34));
        Box("Wall West", new Vector3(-16, 2, 0), new Vector3(2, 4, 34));
        Players = new[] { Player(0, new Vector3(-4, 1, -6)), Player(1, new Vector3(4, 1, -6)) };
        countdown = new GameObject("Countdown").AddComponent<TextMeshProUGUI>();

        var boss = Box("Boss", bossPosition, new Vector3(2, 2, 2)).gameObject;
        boss.tag = "BossLumpur";
        // The controller is added last, to an object that already carries the box, the Rigidbody
        // and the Model child with its Animator and ChoppyAnimation.
        boss.AddComponent<Rigidbody>();
        var model = Child(boss, "Model", Vector3.zero, 0);
        model.AddComponent<Renderer>();
        model.AddComponent<Animator>();
        model.AddComponent<ChoppyAnimation>();
        var controller = boss.AddComponent<T>();
        Boss = controller;
        return controller;
    }

    static PlayerMovements Player(int index, Vector3 position)
    {
        // P1 and P2 are 1×2×1 boxes tagged "Player", each with its own PlayerInput on the matching
        // pad.
        var body = Box("P" + (index + 1), position, new Vector3(1, 2, 1)).gameObject;
        body.tag = "Player";
        Input(body, index);
        var player = body.AddComponent<PlayerMovements>();
        // The hearts sit on a separate object, not under the body; its three Image children are
        // named "P1 Heart 1" to "P1 Heart 3".
        player.healthUI = new GameObject($"P{index + 1} Hearts").AddComponent<HealthUI>();
        player.healthUI.heartIcons = Enumerable.Range(1, 3)
            .Select(i => Child(player.healthUI.gameObject, $"P{index + 1} Heart {i}", Vector3.zero, 0).AddComponent<Image>())
            .ToArray();
        return player;
    }

    static BoxCollider Box(string name, Vector3 position, Vector3 size)
    {
        var box = new GameObject(name).AddComponent<BoxCollider>();
        box.transform.position = position;
        box.size = size;
        return box;
    }

    static GameObject Ball(string name, float radius)
    {
        var ball = new GameObject(name) { tag = "Bullet" };
        ball.AddComponent<SphereCollider>().radius = radius;
        return ball;
    }

    static GameObject BulletPrefab(string name)
    {
        var bullet = Ball(name, 0.25f);
        bullet.AddComponent<BossBullet>();
        EngineHost.MakePrefab(bullet);
        return bullet;
    }

    static GameObject Child(GameObject parent, string name, Vector3 localPosition, float yaw)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        // The position is local to the parent and yaw turns about Y, so a child at (0, 0, 1.5)
        // sits 1.5 in front of its parent.
        child.transform.localPosition = localPosition;
        child.transform.localRotation = Quaternion.Euler(0, yaw, 0);
        return child;
    }

    // Four points around the boss, each facing outwards.
    static Transform[] FirePoints(GameObject boss, string name)
    {
        // For i = 0..3 the yaw is 0, 90, 180 and 270, and the same rotation moves (0, 0, 1.5)
        // round the boss, so point 2 sits at (1.5, 0, 0) facing +X.
        return Enumerable.Range(0, 4)
            .Select(i => Child(boss, $"{name} {i + 1}", Quaternion.Euler(0, 90 * i, 0) * new Vector3(0, 0, 1.5f), 90 * i).transform)
            .ToArray();
    }
}
