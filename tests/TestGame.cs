using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Live2D.Cubism.Core;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// What the tests share: a fresh game with its own save folder, the host's scenes, key presses, and
/// enemies put beside the player with blank placeholders in their serialized fields.
/// </summary>
public static class TestGame
{
    /// <summary>A fresh engine, a save folder of its own, the game's statics back at their start, the host's scenes and assets registered.</summary>
    public static string Fresh()
    {
        string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dir);
        StandInHost.Reset();
        PlayerMovement.saveSlot = 0;
        PlayerMovement.movedArea = false;
        PlayerMovement.startPosition = Vector3.zero;
        PlayerMovement.areaLastBeen = AreaName.Forest;
        EnemyRoomSystem.currentlyPlayerIsInABossFight = false;
        answered.Clear();
        Scenes.RegisterAll();
        return dir;
    }

    /// <summary>Loads a level scene built by the host and runs its first frame; answers its player.</summary>
    public static PlayerMovement Level(string name = "LevelForest")
    {
        StandInHost.LoadScene(name);
        StandInHost.Frame();
        return Scenes.Player;
    }

    /// <summary>Presses a control for one frame, releases it and runs one more frame.</summary>
    public static void Press(string path)
    {
        StandInHost.SetControl(path, 1f);
        StandInHost.Frame();
        StandInHost.SetControl(path, 0f);
        StandInHost.Frame();
    }

    public static int Health(object character) => Field.Get<int>(character, "health");

    /// <summary>The animator the enemy keeps in the named field.</summary>
    public static Animator AnimatorOf(EnemyMovementBase enemy, string field = "animator") => Field.Get<Animator>(enemy, field);

    /// <summary>The player's UI element of type T with the given name.</summary>
    public static T UI<T>(PlayerMovement player, string name) where T : Component
    {
        foreach (T ui in player.GetComponentsInChildren<T>()) if (ui.name == name) return ui;
        return null;
    }

    /// <summary>The member of T's private SubState enum (the attack it runs next) with that name.</summary>
    public static object SubState<T>(string name) => Enum.Parse(typeof(T).GetNestedType("SubState", BindingFlags.NonPublic), name);

    /// <summary>The save data in slot 0.</summary>
    public static SaveData Saved() => SaveDataManager.Load(0);

    /// <summary>What all coins in the scene are worth together.</summary>
    public static int CoinValue() => ObjectsOf<MoneyMovement>().Sum(m => Field.Get<int>(m, "value"));

    /// <summary>Asserts no exception was reported since the reports were last taken.</summary>
    public static void AssertNoExceptions() => AssertNoExceptions(StandInHost.TakeReports());

    /// <summary>Asserts none of the reports is an exception.</summary>
    public static void AssertNoExceptions(List<string> reports) => Assert.DoesNotContain(reports, r => r.StartsWith("exception"));

    /// <summary>A prefab carrying T, its serialized fields filled with blank placeholders (see Fill), then set by configure.</summary>
    public static GameObject Prefab<T>(string name, Action<T> configure = null) where T : Component
    {
        return Scenes.MakePrefab(name, go =>
        {
            T component = go.AddComponent<T>();
            Fill(component);
            configure?.Invoke(component);
        });
    }

    /// <summary>The host's sound player asset (SfxAudioPlayer with an AudioSource).</summary>
    public static GameObject SfxPrefab() => Addressables.LoadAssetAsync<GameObject>("Assets/Prefabs/SfxPlayer.prefab").WaitForCompletion();

    /// <summary>An explosion prefab that plays its sound through the host's sound player.</summary>
    public static GameObject Explosion() => Prefab<ExplosionMovement>("Explosion", e => Field.Set(e, "sfxPlayer", SfxPrefab()));

    /// <summary>A bomb prefab that explodes into Explosion().</summary>
    public static GameObject Bomb() => Prefab<BombMovement>("Bomb", b => Field.Set(b, "explosion", Explosion()));

    // Per animator, how many of its triggers were already answered with a clip event.
    private static readonly Dictionary<Animator, int> answered = new Dictionary<Animator, int>();

    /// <summary>ClipEvent on the enemy's own animator.</summary>
    public static string ClipEvent(EnemyMovementBase enemy, params string[] triggers) => ClipEvent(enemy, AnimatorOf(enemy), triggers);

    /// <summary>
    /// Runs frames until the animator got one of the triggers (after those already answered), then sends the clip's
    /// animation event as the clip would and runs two frames; answers that trigger.
    /// </summary>
    public static string ClipEvent(EnemyMovementBase enemy, Animator animator, params string[] triggers)
    {
        int Found() => animator.triggers.FindIndex(answered.GetValueOrDefault(animator), t => Array.IndexOf(triggers, t) >= 0);
        Assert.True(RunUntil(() => Found() >= 0, 5f), "no trigger " + string.Join("/", triggers));
        answered[animator] = Found() + 1;
        enemy.SetTrigger();
        StandInHost.Frames(2);
        return animator.triggers[answered[animator] - 1];
    }

    /// <summary>
    /// Beats the enemy by GetHit: the beaten effect, its money in coins, and its knocked body in its place (when it has
    /// one: the body is given here as its knockedObject).
    /// </summary>
    public static void Beat(EnemyMovementBase enemy, bool knockedBody = true)
    {
        Field.Set(enemy, "knockedObject", Scenes.MakePrefab("Knocked", go =>
        {
            go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 2f);
            go.AddComponent<EnemyKnockedMovement>();
        }));
        int money = Field.Get<int>(enemy, "money");
        Assert.True(enemy.GetHit(99999, true, PlayerAttackType.NormalAttack));
        StandInHost.Frames(2);
        Assert.Single(Named("BeatenEffect(Clone)"));
        Assert.Equal(knockedBody, ObjectsOf<EnemyKnockedMovement>().Count == 1);
        if (knockedBody) Assert.True(enemy == null);
        Assert.InRange(CoinValue(), money, money + 2);
        AssertNoExceptions();
    }

    /// <summary>The player steps into the boss's room box (see BossInRoom), 4 left of it; the room activates it and the boss fight starts.</summary>
    public static void EnterBossRoom(EnemyMovementBase boss)
    {
        Assert.False(EnemyRoomSystem.currentlyPlayerIsInABossFight);
        Scenes.Player.transform.position = boss.transform.position + Vector3.left * 4f;
        StandInHost.Frame();
        Assert.True(EnemyRoomSystem.currentlyPlayerIsInABossFight);
    }

    /// <summary>Whether the boss bar shows the name and the health fill.</summary>
    public static bool BossBarShows(string name)
    {
        return UI<Text>(Scenes.Player, "BossName").enabled && UI<Text>(Scenes.Player, "BossName").text == name && UI<Image>(Scenes.Player, "BossHealthFill").enabled;
    }

    /// <summary>Asserts the boss bar is hidden and the boss fight over.</summary>
    public static void AssertBossFightOver()
    {
        Assert.False(UI<Text>(Scenes.Player, "BossName").enabled || UI<Image>(Scenes.Player, "BossHealthFill").enabled || UI<Image>(Scenes.Player, "BossHealthFrame").enabled);
        Assert.False(EnemyRoomSystem.currentlyPlayerIsInABossFight);
    }

    /// <summary>
    /// Puts an enemy of type T at the position, on layer 6 with a 1x2 box and a Live2D model child, its empty serialized fields
    /// filled with blank placeholders (see Fill), then lets configure set what the test needs.
    /// </summary>
    public static T Enemy<T>(Vector3 position, Action<T> configure = null) where T : MonoBehaviour
    {
        return StandInHost.Build(() =>
        {
            GameObject go = new GameObject(typeof(T).Name);
            go.layer = 6;
            go.transform.position = position;
            go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 2f);
            GameObject model = new GameObject("Model");
            model.transform.SetParent(go.transform, false);
            model.AddComponent<CubismModel>().AddParameters(64);
            T enemy = go.AddComponent<T>();
            Fill(enemy);
            configure?.Invoke(enemy);
            return enemy;
        });
    }

    /// <summary>
    /// A boss of type T at the position (see Enemy) in an EnemyRoomSystem of that name whose box (20 x 8) is centred on it;
    /// the player enters the room when its transform is moved into that box.
    /// </summary>
    public static T BossInRoom<T>(EnemyRoomName room, Vector3 position, Action<T> configure = null) where T : EnemyMovementBase
    {
        T boss = Enemy(position, configure);
        StandInHost.Build(() =>
        {
            GameObject go = new GameObject("EnemyRoomSystem");
            go.transform.position = position;
            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            box.size = new Vector2(20f, 8f);
            EnemyRoomSystem system = go.AddComponent<EnemyRoomSystem>();
            Field.Set(system, "enemyRoomName", room);
            Field.Set(system, "roomBox", box);
            Field.Set(system, "enemies", new List<EnemyMovementBase> { boss });
        });
        return boss;
    }

    /// <summary>
    /// Fills every empty serialized field as a scene file would, with blank placeholders: a prefab for a
    /// GameObject, a child object carrying the component for a component (a Transform is the child itself,
    /// a CubismModel gets 64 parameters), a named clip, material or sprite, arrays of two such.
    /// </summary>
    public static void Fill(Component owner)
    {
        for (Type t = owner.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                if (f.GetValue(owner) != null) continue;
                if (f.FieldType.IsArray)
                {
                    Type element = f.FieldType.GetElementType();
                    if (Blank(owner, element, f.Name + "0") == null) continue;
                    Array array = Array.CreateInstance(element, 2);
                    for (int i = 0; i < 2; i++) array.SetValue(Blank(owner, element, f.Name + i), i);
                    f.SetValue(owner, array);
                }
                else
                {
                    object value = Blank(owner, f.FieldType, f.Name);
                    if (value != null) f.SetValue(owner, value);
                }
            }
        }
    }

    private static object Blank(Component owner, Type type, string name)
    {
        if (type == typeof(GameObject)) return Scenes.MakePrefab(name);
        if (type == typeof(AudioClip)) return new AudioClip(name);
        if (type == typeof(Material)) return new Material { name = name };
        if (type == typeof(Sprite)) return new Sprite { name = name };
        if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract) return null;
        GameObject child = new GameObject(name);
        child.transform.SetParent(owner.transform, false);
        if (type == typeof(Transform)) return child.transform;
        Component component = child.AddComponent(type);
        if (component is CubismModel model) model.AddParameters(64);
        return component;
    }

    /// <summary>Runs frames until the condition holds, at most the given seconds; answers whether it held.</summary>
    public static bool RunUntil(Func<bool> condition, float seconds)
    {
        for (int i = 0; i < (int)(seconds * 60f); i++)
        {
            if (condition()) return true;
            StandInHost.Frame();
        }
        return condition();
    }

    /// <summary>Every live object in the scene whose name starts with the given text.</summary>
    public static List<GameObject> Named(string prefix)
    {
        List<GameObject> list = new List<GameObject>();
        foreach (Transform t in ObjectsOf<Transform>()) if (t.name.StartsWith(prefix)) list.Add(t.gameObject);
        return list;
    }

    /// <summary>Every live component of type T in the scene, through the engine stand-in's own list.</summary>
    public static List<T> ObjectsOf<T>() where T : Component
    {
        MethodInfo findAll = typeof(UnityEngine.Object).GetMethod("FindAll", BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(typeof(T));
        return new List<T>((IEnumerable<T>)findAll.Invoke(null, null));
    }
}
