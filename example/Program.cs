/*
 * Runs the game headless: it builds the level from templates, steps frames in the engine's order
 * with input given as key@frame arguments, and prints the hero's state and what the HUD drew every
 * 50 frames. Load hands Build to Application as the level builder, so every LoadLevel, at start or
 * when a script reloads, first destroys the whole scene and then rebuilds it. Step resets Input
 * from the frame's key names, then sends messages in this order: Awake and Start to objects new
 * since the last step, FixedUpdate, the physics step, then Update and OnGUI. The started set
 * carries the new-object test from one step to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Does the engine's part: builds the level that the scripts look up, steps the frames in the
/// engine's order with the input given as key@frame arguments and prints what a player would see.
/// </summary>
public static class Program
{
    public const int GroundLayer = 8;
    /// <summary>
    /// Templates sit here, about a thousand units left of the camera, whose view spans roughly x 5
    /// ± 8.3, so they are never seen and never touch anything in play.
    /// </summary>
    private static readonly Vector3 OutOfPlay = new Vector3(-1000, 0, 0);
    /// <summary>
    /// Objects already given Awake and Start; HashSet.Add returns true only the first time an
    /// object is seen.
    /// </summary>
    private static readonly HashSet<GameObject> started = new HashSet<GameObject>();

    public static void Main(string[] args)
    {
        var frames = args.Length > 0 ? int.Parse(args[0]) : 1500;
        // "space@5" splits into ["space", "5"] and is filed under frame 5; a frame can hold
        // several keys, and an argument without '@' or with a non-numeric frame throws.
        var input = args.Skip(1).Select(a => a.Split('@')).ToLookup(a => int.Parse(a[1]), a => a[0]);
        var quit = false;
        // The handler only sets a flag; the loop finishes the current frame, prints it, and then
        // stops.
        Application.quitting += () => quit = true;
        Load();
        for (var frame = 1; frame <= frames && !quit; frame++)
        {
            Step(input[frame].ToArray());
            if (frame % 50 == 0 || frame == frames || quit)
            {
                var hero = GameObject.FindGameObjectWithTag("Player");
                var animator = hero.GetComponent<Animator>();
                Console.WriteLine($"frame {frame}: hero at {(Vector2)hero.transform.position} moving {hero.rigidbody2D.velocity}"
                    + $" Ground={animator.GetBool("Ground")} Die={animator.GetBool("Die")} score {TerrainRenderBehavior.userScore}"
                    + $" best {TerrainRenderBehavior.userMaxScore} terrain {GameObject.FindGameObjectsWithTag("Terrain").Length}"
                    + $" enemies {GameObject.FindGameObjectsWithTag("Enemy").Length} hud "
                    + string.Join(" ", GUI.drawn.Where(d => d.what != "").Select(d => $"{d.what}@{d.where.x:0}")));
            }
        }
        Console.WriteLine(quit ? "the game quit" : "end of the run");
    }

    public static void Load()
    {
        Application.levelBuilder = Build;
        Application.LoadLevel("Level");
    }

    public static void Step(params string[] keys)
    {
        Input.keys.Clear();
        // Each KeyCode name is lowercased before the match, so "space" and "escape" select keys
        // but "Space" selects nothing; "click" and "touch" are handled on the next lines.
        Input.keys.UnionWith(Enum.GetValues<KeyCode>().Where(k => keys.Contains(k.ToString().ToLower())));
        Input.mouseButton = keys.Contains("click");
        // A touch at the default position (0, 0).
        Input.touches = new Touch[keys.Contains("touch") ? 1 : 0];

        // The snapshot means objects created during this step get no messages until the next Step,
        // which also gives them Awake and Start.
        var objects = GameObject.scene.ToArray();
        var fresh = objects.Where(started.Add).ToArray();
        // Drops objects that are no longer in the scene, so after a reload the set holds only the
        // live objects.
        started.IntersectWith(objects);
        // Every new object receives Awake before any of them receives Start.
        foreach (var message in new[] { "Awake", "Start" })
        {
            foreach (var gameObject in fresh)
            {
                gameObject.SendMessage(message);
            }
        }
        // Where(g => g) is evaluated as the loop runs, so an object destroyed by an earlier
        // object's handler is skipped.
        foreach (var gameObject in objects.Where(g => g))
        {
            gameObject.SendMessage("FixedUpdate");
        }
        // FixedUpdate runs before this, so forces added there are applied in this same step; a
        // force added in Update waits for the next step.
        Physics2D.Simulate(Time.fixedDeltaTime);
        // GUI.drawn is cleared here so that after Step it holds only this frame's draws, which
        // Main prints.
        GUI.drawn.Clear();
        foreach (var gameObject in objects.Where(g => g))
        {
            // Each object runs its Update and then its OnGUI before the next object runs either.
            gameObject.SendMessage("Update");
            gameObject.SendMessage("OnGUI");
        }
    }

    private static void Build()
    {
        Console.WriteLine($"level {Application.loadedLevelName} loaded");
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        // With orthographicSize 5, the view is centred at y 4 and spans y -1 to 9.
        camera.transform.position = new Vector3(5, 4, -10);
        camera.AddComponent<Camera>();
        camera.AddComponent<FollowPlayerBehavior>();

        var hero = new GameObject("Hero") { tag = "Player" };
        hero.transform.position = new Vector3(0, 3, 0);
        hero.AddComponent<Animator>();
        hero.AddComponent<Rigidbody2D>();
        // A box 0.8 by 1 raised by 0.5 has its bottom at the hero's position: with the hero at y 3
        // it spans y 3 to 4.
        Collider(hero.AddComponent<BoxCollider2D>(), 0.8f, 1, 0.5f);
        var character = hero.AddComponent<CharacterBehavior>();
        // At local (0, 0) the ground check sits at the hero's feet.
        character.GroundCheck = Child("GroundCheck", hero, 0, 0).transform;
        // Bit 8 gives 256, which OverlapCircle matches against the chunk children placed on that
        // layer.
        character.WhatIsGround = new LayerMask { value = 1 << GroundLayer };
        character.JumpForce = 250;

        new GameObject("Terrain").AddComponent<TerrainRenderBehavior>();
        foreach (var best in new[] { false, true })
        {
            // Score sits at camera offset (-7, 4) and BestScore at (3, 4), so both move with the
            // camera.
            var score = Child(best ? "BestScore" : "Score", camera, best ? 3 : -7, 4).AddComponent<TexturedScoreBehavior>();
            score.IsCurrentScore = !best;
            score.IsBestScore = best;
        }

        // The templates that are copied: ground and water chunks 2 by 1, clouds, the bonus, enemies.
        foreach (var water in new[] { false, true })
        {
            var chunk = new GameObject(water ? "WaterTerrainContainer_01" : "TerrainContainer_01");
            chunk.transform.position = OutOfPlay;
            // The child at local (1, 0.5) with size 2 by 1 fills x 0 to 2 and y 0 to 1 relative to
            // the chunk's origin.
            var child = Child("Child1", chunk, 1, 0.5f);
            child.AddComponent<Renderer>().size = new Vector2(2, 1);
            if (!water)
            {
                child.layer = GroundLayer;
                // Only ground chunks get a collider and the ground layer; water has a renderer
                // alone, so bodies fall through it.
                Collider(child.AddComponent<BoxCollider2D>(), 2, 1, 0);
            }
        }
        foreach (var name in new[] { "cloud_01", "cloud_02", "cloud_03", "bonus_01" })
        {
            // Clouds are kinematic and ignore gravity; the bonus is dynamic, and none of the four
            // has a collider.
            Body(name, name != "bonus_01", 1);
        }
        // Walkers have a dynamic body, the fly a kinematic one; each has a body collider and, on
        // top, the box that is stomped.
        foreach (var name in new[] { "enemySnail_01", "enemySlime_01", "enemyFly_01" })
        {
            var enemy = Body(name, name == "enemyFly_01", 0.8f);
            if (name != "enemyFly_01")
            {
                enemy.AddComponent<EnemyMoveBehavior>().MoveForce = 2;
            }
            // The body circle, tested as a box, spans 0 to 0.6 above the enemy's position, and the
            // stomp box spans 0.6 to 0.8, directly on top of it.
            Collider(enemy.AddComponent<CircleCollider2D>(), 0.8f, 0.6f, 0.3f);
            Collider(enemy.AddComponent<BoxCollider2D>(), 0.8f, 0.2f, 0.7f);
        }
    }

    private static GameObject Child(string name, GameObject parent, float x, float y)
    {
        var child = new GameObject(name);
        // The local position is an offset from the parent, so the child moves whenever the parent
        // moves.
        child.transform.parent = parent.transform;
        child.transform.localPosition = new Vector3(x, y, 0);
        return child;
    }

    private static GameObject Body(string name, bool kinematic, float size)
    {
        var body = new GameObject(name);
        body.transform.position = OutOfPlay;
        body.AddComponent<Rigidbody2D>().isKinematic = kinematic;
        body.AddComponent<Renderer>().size = new Vector2(size, size);
        return body;
    }

    private static void Collider(Collider2D collider, float width, float height, float y)
    {
        collider.size = new Vector2(width, height);
        // Only a vertical offset is applied; every collider is centred on its object's x.
        collider.offset = new Vector2(0, y);
    }
}
