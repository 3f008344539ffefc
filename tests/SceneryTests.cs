/*
 * Checks that scenery, effect and level-object components, each driven only by StandInHost frames
 * and timed runs, produce the expected positions, renderer settings, spawned objects and
 * self-removal. Put builds each object inside StandInHost.Build, so a component's private fields
 * are already filled, through Field.Set, when the host takes the object in. NestedEnum supplies
 * values for enum fields of private nested types. A typical test starts with TestGame.Fresh, adds
 * TestGame.Level when ground or a player is needed, advances time, asserts, and finishes with
 * AssertNoExceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Live2D.Cubism.Core;
using Live2D.Cubism.Rendering;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

/// <summary>Scenery, effects and level objects that need nothing from the player's controls.</summary>
public class SceneryTests
{
    /// <summary>Builds an object (as a scene file would) with a component of type T that fill sets up.</summary>
    private static T Put<T>(Vector3 position, Action<T> fill = null) where T : Component
    {
        // The TextureTiler test asserts straight after Put without running a frame, so whatever a
        // component does on creation has already happened by the time Build returns.
        return StandInHost.Build(() =>
        {
            GameObject go = new GameObject(typeof(T).Name);
            go.transform.position = position;
            T component = go.AddComponent<T>();
            fill?.Invoke(component);
            return component;
        });
    }

    /// <summary>
    /// GetNestedType with NonPublic finds a private enum by name, and Enum.ToObject turns the raw
    /// number into that enum; a wrong name gives a null type, and ToObject then throws.
    /// </summary>
    private static object NestedEnum(Type owner, string name, int value) =>
        Enum.ToObject(owner.GetNestedType(name, BindingFlags.NonPublic), value);

    /// <summary>
    /// The SpriteRenderer lets the generator tests read the sorting order and tiled size placed on
    /// each copy.
    /// </summary>
    private static GameObject SpritePrefab(string name) => Scenes.MakePrefab(name, go => go.AddComponent<SpriteRenderer>());

    [Fact]
    public void BreakableBackgroundObject_GetBroken_DropsCollider_ShowsBrokenSprite_SpawnsEffect()
    {
        TestGame.Fresh();
        Sprite broken = new Sprite { name = "Broken" };
        GameObject effect = Scenes.MakePrefab("BreakEffect");
        // The collider sits on the root and the whole sprite on a child, so breaking must remove
        // the root's collider and swap the child's sprite for brokenSprite's only entry.
        BreakableBackgroundObjectMovement vase = Put<BreakableBackgroundObjectMovement>(new Vector3(3f, 1f, 0f), b =>
        {
            b.gameObject.AddComponent<BoxCollider2D>();
            GameObject art = new GameObject("Art");
            art.transform.SetParent(b.transform, false);
            art.AddComponent<SpriteRenderer>().sprite = new Sprite { name = "Whole" };
            Field.Set(b, "brokenSprite", new[] { broken });
            Field.Set(b, "breakEffect", effect);
        });
        // A first frame lets the vase start before GetBroken is called.
        StandInHost.Frame();

        vase.GetBroken();
        // This frame lets the removal requested inside GetBroken take effect before GetComponent
        // looks for the collider.
        StandInHost.Frame();

        Assert.Null(vase.GetComponent<Collider2D>());
        Assert.Same(broken, vase.GetComponentInChildren<SpriteRenderer>().sprite);
        GameObject spawned = Assert.Single(TestGame.Named("BreakEffect"));
        // The effect is expected at the vase's own position (3, 1, 0), not at the origin.
        Assert.Equal(new Vector3(3f, 1f, 0f), spawned.transform.position);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void Money_FallsAndStopsOnGround_FollowsPlayer_ThenIsObtainedOnce()
    {
        TestGame.Fresh();
        PlayerMovement player = TestGame.Level();
        // The game's Money prefab is loaded through Addressables, so its own settings decide how
        // it falls and follows.
        GameObject prefab = Addressables.LoadAssetAsync<GameObject>("Assets/Prefabs/Money.prefab").WaitForCompletion();
        MoneyMovement coin = UnityEngine.Object.Instantiate(prefab, new Vector3(20f, 3f, 0f), Quaternion.identity).GetComponent<MoneyMovement>();
        coin.SetValue(10);

        // Eight seconds is enough to land. A further half second with an unchanged position shows
        // the coin has stopped, not merely slowed, and its resting y is expected between -1 and
        // 0.1.
        StandInHost.Seconds(8f);
        Vector3 rest = coin.transform.position;
        StandInHost.Seconds(0.5f);
        Assert.Equal(rest, coin.transform.position);
        Assert.InRange(rest.y, -1f, 0.1f);
        // A resting coin is not obtainable until Follow is called.
        Assert.False(coin.IsObtainable());

        coin.Follow(player);
        Assert.True(coin.IsObtainable());
        float before = Vector3.Distance(rest, player.transform.position);
        StandInHost.Seconds(0.3f);
        // Within 0.3 s the coin must cut more than one unit off its starting distance to the
        // player.
        Assert.True(Vector3.Distance(coin.transform.position, player.transform.position) < before - 1f);

        // After reaching the player the coin keeps its value of 10, hides its sprite, stops its
        // trail and moves to layer 1, then is destroyed within a further 1.1 s.
        Assert.Equal(10, coin.GetValue());
        Assert.False(coin.GetComponent<SpriteRenderer>().enabled);
        Assert.False(coin.GetComponentInChildren<TrailRenderer>().emitting);
        Assert.Equal(1, coin.gameObject.layer);
        StandInHost.Seconds(1.1f);
        // Unity's overloaded equality makes a destroyed object compare equal to null even though
        // the reference is still held.
        Assert.True(coin == null);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void Money_ACoinDroppedFromAHeightBouncesUpBeforeItRests()
    {
        TestGame.Fresh();
        TestGame.Level();
        GameObject prefab = Addressables.LoadAssetAsync<GameObject>("Assets/Prefabs/Money.prefab").WaitForCompletion();
        List<MoneyMovement> coins = new List<MoneyMovement>();
        // Four coins start at x 0, 3, 6 and 9 and heights 2, 2.5, 3 and 3.5.
        for (int i = 0; i < 4; i++) coins.Add(UnityEngine.Object.Instantiate(prefab, new Vector3(3f * i, 2f + 0.5f * i, 0f), Quaternion.identity).GetComponent<MoneyMovement>());
        StandInHost.Frame();
        // After one frame the velocity field is zeroed, so each coin drops from rest whatever it
        // was given on start.
        foreach (MoneyMovement coin in coins) Field.Set(coin, "velocity", Vector2.zero);

        // Once down at the ground, each rises half a unit or more again.
        float[] peak = new float[4];
        for (int frame = 0; frame < 120; frame++)
        {
            StandInHost.Frame();
            for (int i = 0; i < 4; i++)
            {
                float y = coins[i].transform.position.y;
                // peak stays 0 until a coin first dips under 0.2; only from then on is its highest
                // y recorded, so the starting height never counts as a bounce. A coin that never
                // goes that low keeps a peak of 0 and fails the check.
                if (y < 0.2f || peak[i] > 0f) peak[i] = Mathf.Max(peak[i], y);
            }
        }
        Assert.All(peak, p => Assert.True(p > 0.5f));
    }

    [Fact]
    public void Money_FollowedAtOnce_IsNotObtainableBeforeHalfASecond()
    {
        TestGame.Fresh();
        PlayerMovement player = TestGame.Level();
        GameObject prefab = Addressables.LoadAssetAsync<GameObject>("Assets/Prefabs/Money.prefab").WaitForCompletion();
        MoneyMovement coin = UnityEngine.Object.Instantiate(prefab, new Vector3(6f, 3f, 0f), Quaternion.identity).GetComponent<MoneyMovement>();
        coin.Follow(player);

        // Follow is called at spawn, so the delay is measured from time zero. The coin is still
        // not obtainable at 0.5 s and must become obtainable within 0.6 s more, which puts the
        // delay between 0.5 and 1.1 s.
        StandInHost.Seconds(0.5f);
        Assert.False(coin.IsObtainable());
        Assert.True(TestGame.RunUntil(coin.IsObtainable, 0.6f));
    }

    private static EnemyKnockedMovement Knocked(Vector3 position, Vector2 velocity, bool falloff)
    {
        // The 1 by 2 collider and the falloff flag are set inside the build; the launch velocity
        // is given afterwards, to the built component.
        EnemyKnockedMovement body = Put<EnemyKnockedMovement>(position, k =>
        {
            k.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(1f, 2f);
            Field.Set(k, "falloff", falloff);
        });
        body.SetVelocity(velocity);
        return body;
    }

    [Fact]
    public void EnemyKnocked_FallsSlidesAndStopsAtWall()
    {
        TestGame.Fresh();
        TestGame.Level();
        // The wall's left face is at x 4: its centre of 4.5 minus half its width of 1.
        GameObject wall = new GameObject("Wall") { layer = 3 };
        wall.transform.position = new Vector3(4.5f, 2f, 0f);
        wall.AddComponent<BoxCollider2D>().size = new Vector2(1f, 4f);
        // The body is launched rightward at 8 units per second from (0, 3) without falloff, so it
        // must land and slide.
        EnemyKnockedMovement body = Knocked(new Vector3(0f, 3f, 0f), new Vector2(8f, 0f), false);

        StandInHost.Seconds(3f);

        Vector3 p = body.transform.position;
        // With a collider 1 wide, x at most 3.5 keeps its right edge at or short of the wall face
        // at 4. y near 1 is half the collider's height of 2, which puts its bottom near 0.
        Assert.InRange(p.x, 2f, 3.5f);
        Assert.InRange(p.y, 0.97f, 1.01f);
        Assert.Equal(Vector2.zero, Field.Get<Vector2>(body, "velocity"));
        // A scale x of 1 means the sprite is not flipped for this rightward launch; the leftward
        // launch in the next test expects -1.
        Assert.Equal(1f, body.transform.localScale.x);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void EnemyKnocked_WithFalloff_SpinsThroughGround_AndIsRemovedAfterFiveSeconds()
    {
        TestGame.Fresh();
        TestGame.Level();
        // The body is launched up and left from y 1 with falloff on, so it must pass through the
        // ground instead of landing: below -1 after a second, rotated, and flipped to -1.
        EnemyKnockedMovement body = Knocked(new Vector3(0f, 1f, 0f), new Vector2(-2f, 3f), true);

        StandInHost.Seconds(1f);
        Assert.True(body.transform.position.y < -1f);
        Assert.NotEqual(0f, body.transform.eulerAngles.z);
        Assert.Equal(-1f, body.transform.localScale.x);
        // Together with the first second this makes 5.1 s, just past the five-second removal.
        StandInHost.Seconds(4.1f);
        Assert.True(body == null);
    }

    [Fact]
    public void EnvironmentGenerator_SameDecorationEveryLoad_OnFloorsAndCeilings_WithOutlineWalls()
    {
        TestGame.Fresh();
        GameObject floor3D = SpritePrefab("Floor3D");
        GameObject[] small = { SpritePrefab("StalagmiteSmall") }, big = { SpritePrefab("Stalagmite") };
        // The scene is registered as a factory, so each LoadScene builds it again; exactly one
        // Tilemap exists after the second load.
        StandInHost.RegisterScene("Cave", () =>
        {
            GameObject grid = new GameObject("Tilemap") { layer = 3 };
            grid.AddComponent<Rigidbody2D>();
            CompositeCollider2D tilemap = grid.AddComponent<CompositeCollider2D>();
            // Two 20 by 2 boxes centred at y -1 and 7 make slabs spanning -2 to 0 and 6 to 8.
            // Their tops at 0 and 8 are floors, and their undersides at -2 and 6 are ceilings.
            foreach (float y in new[] { -1f, 7f })
            {
                GameObject box = new GameObject("Tiles") { layer = 3 };
                box.transform.SetParent(grid.transform, false);
                box.transform.localPosition = new Vector3(0f, y, 0f);
                box.AddComponent<BoxCollider2D>().size = new Vector2(20f, 2f);
            }
            // The exclusion spans x 3 to 6 and y 0.5 to 1 on layer 6, just above the lower floor,
            // to keep floor decoration away from x 4.5.
            GameObject exclusion = new GameObject("NoDecoration") { layer = 6 };
            exclusion.transform.position = new Vector3(4.5f, 0.75f, 0f);
            exclusion.AddComponent<BoxCollider2D>().size = new Vector2(3f, 0.5f);
            EnvironmentGenerator generator = new GameObject("Environment").AddComponent<EnvironmentGenerator>();
            Field.Set(generator, "environmentType", NestedEnum(typeof(EnvironmentGenerator), "EnvironmentType", 2)); // Hollow
            Field.Set(generator, "tilemapCollider", tilemap);
            // Each mask sets just the layer bit given to the matching objects above: 3 for the
            // tiles and 6 for the exclusion.
            Field.Set(generator, "gridLayerMask", (LayerMask)(1 << 3));
            Field.Set(generator, "exclusionLayerMask", (LayerMask)(1 << 6));
            Field.Set(generator, "floor3D", floor3D);
            Field.Set(generator, "StalagmitesSmall", small);
            Field.Set(generator, "Stalagmites", big);
            Field.Set(generator, "additionalCollidersFor3D", new BoxCollider2D[0]);
        });
        List<string> Load()
        {
            StandInHost.LoadScene("Cave");
            StandInHost.Frame();
            // Printing to four decimals lets two loads compare as plain strings.
            return TestGame.Named("Stalagmite").Select(g => $"{g.name} {g.transform.position.x:F4} {g.transform.position.y:F4} {g.transform.position.z:F4} {g.transform.localScale.x:F4} {g.transform.localScale.y:F4}").ToList();
        }

        List<string> first = Load();
        // Drawing from UnityEngine.Random between the loads moves its shared state, so equal lists
        // show that placement does not follow that state.
        UnityEngine.Random.Range(0f, 1f);
        Assert.Equal(first, Load());

        List<Transform> items = TestGame.Named("Stalagmite").Select(g => g.transform).ToList();
        // The sign of scale y separates upright floor items from flipped ceiling items. Rounding
        // to two places and adding 0f turns -0 into 0, so Distinct and Contains treat them as one
        // value.
        float[] floors = items.Where(t => t.localScale.y > 0f).Select(t => (float)Math.Round(t.position.y, 2) + 0f).ToArray();
        float[] ceilings = items.Where(t => t.localScale.y < 0f).Select(t => (float)Math.Round(t.position.y, 2) + 0f).ToArray();
        Assert.Equal(new[] { 0f, 8f }, floors.Distinct().OrderBy(y => y));
        Assert.Contains(6f, ceilings);
        // Assert.Subset checks that every ceiling height is -2 or 6.
        Assert.Subset(new HashSet<float> { -2f, 6f }, ceilings.ToHashSet());
        // No upright item may stand at y 0 within 2.2 of x 4.5, which covers the exclusion's
        // half-width of 1.5 plus a margin.
        Assert.DoesNotContain(items, t => t.localScale.y > 0f && Math.Abs(t.position.y) < 0.01f && Math.Abs(t.position.x - 4.5f) < 2.2f);

        GameObject grid = Assert.Single(TestGame.Named("Tilemap"));
        List<GameObject> walls = TestGame.Named("Floor3D");
        // Every Floor3D outline is a child of the tilemap object and sits at z 50.
        Assert.All(walls, w => Assert.Same(grid.transform, w.transform.parent));
        Assert.All(walls, w => Assert.Equal(50f, w.transform.position.z, 3));
        // Each slab gets four walls. Take the lower slab, x -10 to 10 and y -2 to 0: its bottom
        // wall is at (0, -2), its top wall at (0, -0.1), 0.1 under the surface, and its side walls
        // at x ±10, y (-2 + -0.1) / 2 = -1.05. The upper slab repeats this 8 units higher.
        string[] expected = { "(0.00, -2.00)", "(10.00, -1.05)", "(0.00, -0.10)", "(-10.00, -1.05)", "(0.00, 6.00)", "(10.00, 6.95)", "(0.00, 7.90)", "(-10.00, 6.95)" };
        Assert.Equal(expected.OrderBy(s => s), walls.Select(w => ((Vector2)w.transform.position).ToString()).OrderBy(s => s));
        // At least one outline is 20 long, matching the slab, and 50 tall.
        Assert.Contains(walls, w => w.GetComponent<SpriteRenderer>().size == new Vector2(20f, 50f));
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void MiscBackgroundGenerator_Pillars_ScatteredAround_SortedByDepth()
    {
        TestGame.Fresh();
        GameObject pillar = SpritePrefab("Pillar");
        // The generator stands at (10, 5) and has a single prefab to scatter.
        Put<MiscBackgroundGenerator>(new Vector3(10f, 5f, 0f), m => Field.Set(m, "objs", new[] { pillar }));
        StandInHost.Frame();

        List<GameObject> pillars = TestGame.Named("Pillar");
        // Twenty pillars lie within ±20 of 10 in x (-10 to 30), within ±10 of 5 in y (-5 to 15),
        // and at z 1 to 15. Pillars beyond z 10 sort at -4 and nearer ones at -2.
        Assert.Equal(20, pillars.Count);
        foreach (GameObject p in pillars)
        {
            Vector3 at = p.transform.position;
            Assert.InRange(at.x, -10f, 30f);
            Assert.InRange(at.y, -5f, 15f);
            Assert.InRange(at.z, 1f, 15f);
            Assert.Equal(at.z > 10f ? -4 : -2, p.GetComponent<SpriteRenderer>().sortingOrder);
        }
    }

    [Fact]
    public void BackgroundSpriteDuplicator_TenCopiesBehind_WithSameSpriteSizeAndMaterial()
    {
        TestGame.Fresh();
        Sprite sprite = new Sprite { name = "Wall" };
        SpriteRenderer original = Put<SpriteRenderer>(new Vector3(1f, 2f, 0f), r =>
        {
            r.sprite = sprite;
            r.drawMode = SpriteDrawMode.Tiled;
            r.size = new Vector2(3f, 2f);
            r.sharedMaterial = new Material { name = "Lit" };
            r.gameObject.AddComponent<BackgroundSpriteDuplicator>();
        });
        StandInHost.Frame();

        // Every SpriteRenderer other than the original is a copy. Copies keep x 1 and y 2 and step
        // back by 1.5 in z: 0, 1.5, and so on up to 13.5 for i = 9.
        List<SpriteRenderer> copies = TestGame.ObjectsOf<SpriteRenderer>().Where(r => r != original).ToList();
        Assert.Equal(10, copies.Count);
        for (int i = 0; i < 10; i++)
        {
            Assert.Contains(copies, c => c.transform.position == new Vector3(1f, 2f, i * 1.5f));
        }
        Assert.All(copies, c =>
        {
            Assert.Same(sprite, c.sprite);
            // Each copy takes the original's sprite, draw mode, tiled size 3 by 2 and material,
            // but sorts on the Character layer at -100.
            Assert.Equal(("Character", -100), (c.sortingLayerName, c.sortingOrder));
            Assert.Equal((SpriteDrawMode.Tiled, new Vector2(3f, 2f)), (c.drawMode, c.size));
            Assert.Equal("Lit", c.sharedMaterial.name);
        });
    }

    [Fact]
    public void ObjectDistributer_SpreadsCopiesWithinSizeAndAngle_ThenRemovesItself()
    {
        TestGame.Fresh();
        GameObject rock = Scenes.MakePrefab("Rock");
        ObjectDistributer distributer = Put<ObjectDistributer>(new Vector3(0f, 10f, 0f), d =>
        {
            Field.Set(d, "gameObjectDistributed", rock);
            Field.Set(d, "count", 6);
            // With the distributer at (0, 10) and size (2, 1), the asserted bounds are the centre
            // ±2 in x and ±1 in y, with z rotation within ±30 degrees.
            Field.Set(d, "size", new Vector3(2f, 1f, 0f));
            Field.Set(d, "angle", 30f);
        });
        StandInHost.Frame();

        List<GameObject> rocks = TestGame.Named("Rock");
        Assert.Equal(6, rocks.Count);
        Assert.All(rocks, r =>
        {
            Assert.InRange(r.transform.position.x, -2f, 2f);
            Assert.InRange(r.transform.position.y, 9f, 11f);
            float z = r.transform.eulerAngles.z;
            // eulerAngles.z is reported from 0 to 360, so a tilt of -30 to 0 appears as 330 to
            // 360; the 0.01 leaves room for float rounding.
            Assert.True(z <= 30.01f || z >= 329.99f);
        });
        // Once its copies are placed, the distributer is destroyed.
        Assert.True(distributer == null);
    }

    [Fact]
    public void SpriteToMeshConverter_ReplacesSpriteWithMeshOfSameShapeTextureAndTint()
    {
        TestGame.Fresh();
        Texture2D texture = new Texture2D(64, 32) { name = "Leaf" };
        Sprite sprite = new Sprite { name = "Leaf", texture = texture };
        Material material = new Material { name = "Unlit" };
        Transform parent = StandInHost.Build(() => new GameObject("Decor").transform);
        // The sprite is placed at (2, 3, 4) under a parent, scaled (2, 2, 1) and tinted, so each
        // of these must carry over to the mesh.
        SpriteRenderer spriteRenderer = Put<SpriteRenderer>(new Vector3(2f, 3f, 4f), r =>
        {
            r.transform.SetParent(parent);
            r.transform.localScale = new Vector3(2f, 2f, 1f);
            r.sprite = sprite;
            r.color = new Color(1f, 0.5f, 0.25f, 1f);
            Field.Set(r.gameObject.AddComponent<SpriteToMeshConverter>(), "material", material);
        });
        StandInHost.Frame();

        // The sprite renderer is gone and a single MeshRenderer has taken its place, under the
        // same parent with the same position and scale.
        Assert.True(spriteRenderer == null);
        MeshRenderer meshRenderer = Assert.Single(TestGame.ObjectsOf<MeshRenderer>());
        Assert.Same(parent, meshRenderer.transform.parent);
        Assert.Equal((new Vector3(2f, 3f, 4f), new Vector3(2f, 2f, 1f)), (meshRenderer.transform.position, meshRenderer.transform.localScale));
        Mesh mesh = meshRenderer.GetComponent<MeshFilter>().mesh;
        // Sprite vertices are 2D and its triangle indices are ushort, so both are widened to
        // Vector3 and int before comparing them with the mesh.
        Assert.Equal(sprite.vertices.Select(v => (Vector3)v), mesh.vertices);
        Assert.Equal(sprite.triangles.Select(i => (int)i), mesh.triangles);
        Assert.Equal(sprite.uv, mesh.uv);
        Assert.Same(material, meshRenderer.sharedMaterial);
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        meshRenderer.GetPropertyBlock(block);
        // The shared material is left as given; the sprite's texture and tint are passed through a
        // property block under _BaseMap and _BaseColor.
        Assert.Same(texture, block.GetTexture("_BaseMap"));
        Assert.Equal(new Color(1f, 0.5f, 0.25f, 1f), block.GetColor("_BaseColor"));
    }

    [Fact]
    public void TextureTiler_TilesOwnMaterialByWorldScaleOverPatternSize()
    {
        TestGame.Fresh();
        Material shared = new Material { name = "Floor" };
        Transform parent = StandInHost.Build(() => new GameObject("Parent").transform);
        parent.localScale = new Vector3(2f, 1f, 2f);
        MeshRenderer renderer = Put<MeshRenderer>(Vector3.zero, r =>
        {
            r.transform.SetParent(parent, false);
            r.transform.localScale = new Vector3(2f, 1f, 3f);
            r.sharedMaterial = shared;
            r.gameObject.AddComponent<TextureTiler>().patternSize = new Vector2(2f, 3f);
        });

        // World scale is the parent's (2, 1, 2) times the local (2, 1, 3), giving 4 in x and 6 in
        // z. Divided by patternSize (2, 3), that gives tiling of (2, 2).
        Assert.Equal(new Vector2(2f, 2f), renderer.sharedMaterial.mainTextureScale);
        // The renderer gets its own material, so the shared one keeps its scale of (1, 1).
        Assert.NotSame(shared, renderer.sharedMaterial);
        Assert.Equal(Vector2.one, shared.mainTextureScale);
    }

    [Fact]
    public void SwayingObject_WindMovesAngle_TouchableOneKickedByMovingPlayer()
    {
        TestGame.Fresh();
        PlayerMovement player = TestGame.Level();
        SwayingObject still = Put<SwayingObject>(new Vector3(0.5f, 1f, 0f));
        // Both objects share one spot, and only the second is touchable. Wind alone must give them
        // the same angle until the player moves.
        SwayingObject touchable = Put<SwayingObject>(new Vector3(0.5f, 1f, 0f), s => Field.Set(s, "touchable", true));

        StandInHost.Frames(30);
        float wind = Field.Get<float>(still, "angle");
        Assert.NotEqual(0f, wind);
        Assert.Equal(wind, Field.Get<float>(touchable, "angle"));
        // eulerAngles.z runs from 0 to 360; subtracting 360 above 180 gives the signed angle that
        // is compared with the field.
        Assert.Equal(wind, still.transform.eulerAngles.z > 180f ? still.transform.eulerAngles.z - 360f : still.transform.eulerAngles.z, 3);

        for (int i = 0; i < 10; i++)
        {
            // The player moves right 0.05 per frame for 10 frames, 0.5 units in all. The touchable
            // object must end more than 3 degrees below the still one.
            player.transform.position += new Vector3(0.05f, 0f, 0f);
            StandInHost.Frame();
        }
        Assert.True(Field.Get<float>(touchable, "angle") < Field.Get<float>(still, "angle") - 3f);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void SortingOrderChanger_OrdersEveryModelRenderer_AndSetMainOrderReorders()
    {
        TestGame.Fresh();
        SortingOrderChanger changer = Put<SortingOrderChanger>(Vector3.zero, s =>
        {
            Field.Set(s, "mainOrder", 1);
            Field.Set(s, "layerName", "");
            for (int i = 0; i < 2; i++)
            {
                // Two Cubism render controllers are added as children, so the changer has two
                // drawables to order.
                new GameObject("Drawable" + i).AddComponent<CubismRenderController>().transform.SetParent(s.transform);
            }
        });
        // value is static and shared by all changers, so it is read before the first frame and the
        // expected orders are built relative to it.
        int value = SortingOrderChanger.value;
        StandInHost.Frame();

        CubismRenderController[] renderers = changer.GetComponentsInChildren<CubismRenderController>();
        // With mainOrder 1, the orders are value + 5000 and value + 5100, a step of 100 per child,
        // on the Character layer drawn back to front.
        Assert.Equal(new[] { value + 5000, value + 5100 }, renderers.Select(r => r.SortingOrder));
        Assert.All(renderers, r => Assert.Equal(("Character", CubismSortingMode.BackToFrontOrder), (r.SortingLayer, r.SortingMode)));

        changer.SetMainOrder(3);
        // mainOrder 3 gives value + 15200 and + 15300 relative to the value read earlier, and the
        // shared value itself has risen by 400 over the test.
        Assert.Equal(new[] { value + 15200, value + 15300 }, renderers.Select(r => r.SortingOrder));
        Assert.Equal(value + 400, SortingOrderChanger.value);
    }

    [Fact]
    public void SlashEffect_ScalesByType_AndRemovesItself()
    {
        TestGame.Fresh();
        SlashEffect slash = Put<SlashEffect>(Vector3.zero);
        // The default type and type 4 are expected to behave differently: the default shrinks to
        // 0.875 by 0.75 in 3 frames and is gone within 7, while type 4 shrinks and then grows
        // again.
        SlashEffect ring = Put<SlashEffect>(Vector3.zero, s => Field.Set(s, "effectType", 4));

        StandInHost.Frames(3);
        Assert.Equal(0.875f, slash.transform.localScale.x, 3);
        Assert.Equal(0.75f, slash.transform.localScale.y, 3);
        float shrinking = ring.transform.localScale.x;
        // 2.5 + (1 − 21/60) × 2 = 2.5 + 0.65 × 2 = 3.8.
        Assert.Equal(2.5f + (1f - 21f / 60f) * 2f, shrinking, 3);
        StandInHost.Frames(4);
        Assert.True(slash == null);
        float smallest = ring.transform.localScale.x;
        Assert.True(smallest < shrinking);
        StandInHost.Frames(7);
        Assert.True(ring.transform.localScale.x > smallest);
        // After growing again, the ring must be removed within a further 0.2 s.
        Assert.True(TestGame.RunUntil(() => ring == null, 0.2f));
    }

    [Fact]
    public void DistortionEffect_FadesOpacityWithDecay_TiltsAndRemovesItself()
    {
        TestGame.Fresh();
        DistortionEffect effect = Put<DistortionEffect>(Vector3.zero, d =>
        {
            d.gameObject.AddComponent<SpriteRenderer>();
            d.SetStrength(0.5f);
            d.SetDecay(2f);
            Field.Set(d, "tilt", 15f);
        });
        // SetDirection is called after the build and before the first frame.
        effect.SetDirection(new Vector2(1f, 0f));
        StandInHost.Frame();

        SpriteRenderer renderer = effect.GetComponent<SpriteRenderer>();
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        renderer.GetPropertyBlock(block);
        // After one frame, opacity equals the strength of 0.5 and density is 1; the direction (1,
        // 0) arrives as a 4-vector with zero z and w.
        Assert.Equal((0.5f, 1f), (block.GetFloat("_Opacity"), block.GetFloat("_Density")));
        Assert.Equal(new Vector4(1f, 0f, 0f, 0f), block.GetVector("_Direction"));
        Assert.Equal(15f, effect.transform.eulerAngles.z, 3);

        StandInHost.Frames(14);
        renderer.GetPropertyBlock(block);
        // After 15 frames in all, _TimeElapsed is expected to be 0.5 and opacity 0.5 × (1 − 14/30)
        // ≈ 0.267.
        Assert.Equal(0.5f * (1f - 14f / 30f), block.GetFloat("_Opacity"), 3);
        Assert.Equal(0.5f, block.GetFloat("_TimeElapsed"), 3);
        Assert.True(TestGame.RunUntil(() => effect == null, 0.3f));
    }

    [Fact]
    public void WetSoundController_VolumeFollowsMotion_OneSlapPerSwing()
    {
        TestGame.Fresh();
        AudioSource pitched = null, wet = null;
        CubismModel model = null;
        WetSoundController controller = Put<WetSoundController>(Vector3.zero, w =>
        {
            model = w.gameObject.AddComponent<CubismModel>();
            // The single model parameter is read back below as motion, which drives both the
            // volume and the slaps.
            model.AddParameters(1);
            pitched = w.gameObject.AddComponent<AudioSource>();
            wet = new GameObject("Wet").AddComponent<AudioSource>();
            Field.Set(w, "model", model);
            Field.Set(w, "audioSourceRandomPitch", pitched);
            Field.Set(w, "audioSourceWetSound", wet);
            Field.Set(w, "wetImpactSounds", new[] { new AudioClip("Slap") });
        });
        CubismParameter motion = model.Parameters[0];

        StandInHost.Frame();
        motion.Value = 0.02f;
        StandInHost.Frame();
        // A small motion value of 0.02 already sets the wet volume to 0.6.
        Assert.Equal(0.6f, wet.volume, 3);
        // The values stay high across three frames, drop to 0.5, then rise again. Exactly two
        // slaps are expected, one for each rise, not one for each high frame.
        foreach (float v in new[] { 0.96f, 0.92f, 0.97f, 0.5f, 0.96f })
        {
            motion.Value = v;
            StandInHost.Frame();
        }
        Assert.Equal(1f, wet.volume);
        Assert.Equal(new[] { "Slap", "Slap" }, pitched.played.Select(c => c.name));
        Assert.InRange(pitched.pitch, 0.9f, 1.1f);

        // After Deactivate, with motion back at 0, the volume falls to 0 and no third slap is
        // played.
        controller.Deactivate();
        motion.Value = 0f;
        StandInHost.Frame();
        Assert.Equal(0f, wet.volume);
        Assert.Equal(2, pitched.played.Count);
    }

    [Fact]
    public void PitchRandomizer_SetsPitchBetween09And11()
    {
        TestGame.Fresh();
        AudioSource source = Put<AudioSource>(Vector3.zero, a => a.gameObject.AddComponent<PitchRandomizer>());
        StandInHost.Frame();

        Assert.InRange(source.pitch, 0.9f, 1.1f);
        // The pitch must have moved away from 1 after the first frame.
        Assert.NotEqual(1f, source.pitch);
    }
}
