/*
 * Drives the example's level through Program.Load and Program.Step and checks the game rules from
 * outside: the hero's velocity and animator flags, the static scores, the objects found by tag,
 * and GUI.drawn. Each test first reloads, because the scene, the scores and the started set are
 * static and carry over between tests. Run destroys every Enemy-tagged object not listed before
 * each step, so random spawns cannot disturb a test. Place copies a template beside the hero. Fly
 * moves the hero far ahead each frame to make terrain appear, out of reach of what it spawns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The jobs and their rules through the example's level and frame step; Run removes enemies not kept.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Looked up on every use, because a reload replaces the hero object.
    /// </summary>
    private static GameObject Hero => GameObject.FindGameObjectWithTag("Player");

    /// <summary>
    /// 5 × 800 / 480 ≈ 8.33 world units, half the camera's view width.
    /// </summary>
    private static float HalfWidth => Camera.main.orthographicSize * Screen.width / Screen.height;

    /// <summary>
    /// Returns false for a parameter that was never set.
    /// </summary>
    private static bool Animated(string name) => Hero.GetComponent<Animator>().GetBool(name);

    private static void Run(int frames, params GameObject[] keep)
    {
        for (var i = 0; i < frames; i++)
        {
            GameObject.FindGameObjectsWithTag("Enemy").Except(keep).ToList().ForEach(Object.Destroy);
            Program.Step();
        }
    }

    /// <summary>
    /// The later tests expect the hero to be running on ground after these 40 frames.
    /// </summary>
    private static GameObject Begin()
    {
        Program.Load();
        Run(40);
        return Hero;
    }

    private static GameObject Place(string template, float dx, float y, string tag = "Enemy")
    {
        // Instantiate makes a deep copy with its velocity and force reset, placed dx ahead of the
        // hero at height y.
        var copy = (GameObject)Object.Instantiate(GameObject.Find(template), new Vector3(Hero.transform.position.x + dx, y, 0), default);
        copy.tag = tag;
        var walker = copy.GetComponent<EnemyMoveBehavior>();
        if (walker != null)
        {
            // A low walking speed keeps the enemy's expected speed within the 0.5 to 0.62 range
            // the tests check.
            walker.Speed = 0.5f;
        }
        return copy;
    }

    private static void RemoveGround(Func<float, bool> where)
    {
        GameObject.FindGameObjectsWithTag("Terrain").Where(t => where(t.transform.position.x)).ToList().ForEach(Object.Destroy);
    }

    /// <summary>
    /// Puts the hero 10 ahead, out of reach, each frame; returns the Terrain and Enemy objects made.
    /// </summary>
    private static List<GameObject> Fly(int frames)
    {
        var made = new List<GameObject>();
        for (var i = 0; i < frames; i++)
        {
            // At y 10 and 10 units further each frame, the hero stays clear of the chunks and
            // enemies that spawn.
            Hero.transform.position = new Vector3(Hero.transform.position.x + 10, 10, 0);
            Program.Step();
            // Except keeps each object in the list only once, in the order it was first seen.
            made.AddRange(GameObject.FindGameObjectsWithTag("Terrain").Concat(GameObject.FindGameObjectsWithTag("Enemy")).Except(made));
        }
        return made;
    }

    [Fact]
    public void HeroRunsAtSpeedAndIsPushedBackUpToItTripledBelowHalf()
    {
        var body = Begin().rigidbody2D;
        var x = Hero.transform.position.x;
        Assert.Equal(2, body.velocity.x);
        body.velocity = new Vector2(0, 0);
        Program.Step();
        // From 0 the first step adds 1.2, and from 1.2 the next adds 0.4: the push below half of
        // the speed 2 is three times the push above it.
        Assert.Equal(1.2, body.velocity.x, 3);
        Program.Step();
        Assert.Equal(1.6, body.velocity.x, 3);
        Run(5);
        Assert.True(body.velocity.x >= 2 && Hero.transform.position.x > x);
    }

    [Theory]
    [InlineData("space")]
    [InlineData("click")]
    [InlineData("touch")]
    public void InputJumpsOnlyWhileGrounded(string key)
    {
        var body = Begin().rigidbody2D;
        // The upward speed is checked one step after the input, and a second press in mid-air must
        // not raise it.
        Program.Step(key);
        Run(1);
        Assert.True(body.velocity.y > 4);
        Run(10);
        var falling = body.velocity.y;
        Program.Step(key);
        Run(1);
        Assert.True(body.velocity.y < falling);
        Run(40);
        // The flag is set after a Step and read by a direct Update on the hero alone, because the
        // next Step clears mouseButton before any script runs.
        Input.mouseButton = true;
        Hero.SendMessage("Update");
        Run(1);
        Assert.True(body.velocity.y > 4);
    }

    [Fact]
    public void GroundIsShownOnAChunkAndNotInTheAir()
    {
        Begin();
        Assert.True(Animated("Ground"));
        Program.Step("space");
        Run(10);
        Assert.False(Animated("Ground"));
    }

    [Fact]
    public void StompKillsTheEnemyScoresFiveAndDropsABonus()
    {
        var hero = Begin();
        var enemy = Place("enemyFly_01", 1, 1);
        // Raised by 2, the hero falls onto the kinematic fly 1 unit ahead; the loop waits until
        // the fly's stomp box has become a trigger, for at most 60 frames.
        hero.transform.position += new Vector3(0, 2, 0);
        var score = TerrainRenderBehavior.userScore;
        for (var i = 0; i < 60 && !enemy.GetComponent<BoxCollider2D>().isTrigger; i++)
        {
            Run(1, enemy);
        }
        // The range allows one extra point beyond the 5 for the stomp.
        Assert.InRange(TerrainRenderBehavior.userScore - score, 5, 6);
        var bonus = GameObject.Find("bonus_01(Clone)");
        Assert.Equal(("Terrain", 3f), (bonus.tag, bonus.transform.position.y));
        var falling = hero.rigidbody2D.velocity.y;
        Run(1, enemy);
        // A rise of more than 1 in vertical speed after the stomp shows the bounce.
        Assert.True(hero.rigidbody2D.velocity.y > falling + 1);
        Run(60, enemy);
        Assert.False(enemy);
    }

    [Fact]
    public void AnyOtherEnemyColliderKillsTheHeroWhoThenIgnoresInput()
    {
        var hero = Begin();
        Run(30, Place("enemySnail_01", 1.5f, 1));
        // Every hero collider has become a trigger, so Simulate no longer stops the hero on the
        // ground, and the next lines expect the hero to ignore space and fall below 0.
        Assert.True(Animated("Die") && hero.GetComponents<Collider2D>().All(c => c.isTrigger));
        var falling = hero.rigidbody2D.velocity.y;
        Program.Step("space");
        Assert.True(hero.rigidbody2D.velocity.y < falling);
        Run(30);
        Assert.True(hero.transform.position.y < 0);
    }

    [Fact]
    public void FallingBelowZeroKeepsOnlyABeatenBestAndReloads()
    {
        Begin();
        TerrainRenderBehavior.userMaxScore = 0;
        foreach (var (score, best) in new[] { (7f, 7f), (3f, 7f) })
        {
            var hero = Hero;
            RemoveGround(x => true);
            // A reload makes a new hero, which ends the loop; the score is set again on each frame
            // until then.
            for (var i = 0; i < 60 && Hero == hero; i++)
            {
                TerrainRenderBehavior.userScore = score;
                Run(1);
            }
            // A score of 7 beats the best of 0 and is kept; 3 does not beat 7, so the best stays
            // 7, and each reload resets the score to 0 and the hero to x 0.
            Assert.Equal((best, 0f, 0f), (TerrainRenderBehavior.userMaxScore, TerrainRenderBehavior.userScore, Hero.transform.position.x));
            // Lets the new hero land before the next round removes the ground again.
            Run(40);
        }
    }

    [Fact]
    public void EscapeQuits()
    {
        var quit = false;
        Action onQuit = () => quit = true;
        Application.quitting += onQuit;
        Program.Load();
        Program.Step("escape");
        // Unsubscribed because quitting is a static event that would otherwise stay attached for
        // the later tests.
        Application.quitting -= onQuit;
        Assert.True(quit);
    }

    [Fact]
    public void EnemiesWalkTheirWayUpToSpeed()
    {
        Begin();
        var left = Place("enemySnail_01", 6, 1);
        var right = Place("enemySlime_01", 8, 1);
        right.GetComponent<EnemyMoveBehavior>().ToTheRight = true;
        Run(50, left, right);
        Assert.InRange(left.rigidbody2D.velocity.x, -0.62, -0.5);
        Assert.InRange(right.rigidbody2D.velocity.x, 0.5, 0.62);
    }

    [Fact]
    public void AnEnemySunkBelowTheGroundIsNoLongerPushed()
    {
        Begin();
        var enemy = Place("enemySnail_01", 6, 1);
        Run(20, enemy);
        // Chunk children are centred at the chunk's x + 1, so this removes the chunks within 1.4
        // of the enemy's x and drops it.
        RemoveGround(x => Math.Abs(x + 1 - enemy.transform.position.x) < 1.4);
        Run(15, enemy);
        var velocity = enemy.rigidbody2D.velocity.x;
        Run(5, enemy);
        Assert.Equal((0f, velocity), (enemy.GetComponent<EnemyMoveBehavior>().Speed, enemy.rigidbody2D.velocity.x));
    }

    [Fact]
    public void CameraKeepsItsHorizontalOffsetOnly()
    {
        Program.Load();
        Run(1);
        var camera = Camera.main.transform;
        var start = camera.position;
        var offset = start.x - Hero.transform.position.x;
        Run(100);
        Assert.Equal(offset, camera.position.x - Hero.transform.position.x, 3);
        Assert.Equal((start.y, start.z), (camera.position.y, camera.position.z));
    }

    [Fact]
    public void TerrainIsMadeAheadByTheRules()
    {
        Program.Load();
        // About 5 + 8.33 = 13.33: the right edge of the first screen.
        var firstScreen = Camera.main.transform.position.x + HalfWidth;
        TerrainRenderBehavior.userScore = 0;
        var made = Fly(100);
        var chunks = made.Where(g => g.name.Contains("TerrainContainer")).Select(g => (g.transform.position.x, water: g.name.StartsWith("Water"))).ToList();
        Assert.DoesNotContain(chunks, c => c.water && c.x <= firstScreen);
        Assert.Contains(chunks, c => c.water);
        // Chunk i + 2 is compared with chunks i and i + 1, so no three water chunks may come in a
        // row.
        Assert.DoesNotContain(chunks.Skip(2).Where((c, i) => c.water && chunks[i].water && chunks[i + 1].water), c => true);
        Assert.Equal(chunks.Count(c => c.x > firstScreen), TerrainRenderBehavior.userScore);
        Assert.InRange(made.Count(g => g.name.StartsWith("cloud")), 1, chunks.Count / 3);
        var enemies = made.Where(g => g.tag == "Enemy").ToList();
        Assert.InRange(enemies.Count, 1, chunks.Count / 4);
        foreach (var enemy in enemies)
        {
            // Finds the chunk under the enemy by relying on chunks being listed in increasing x.
            var water = chunks.Last(c => c.x <= enemy.transform.position.x + 0.1f).water;
            Assert.Equal(water, enemy.GetComponent<EnemyMoveBehavior>() == null);
            // Enemies over water must be flies at heights 2 to 5; enemies over ground must be
            // walkers at height 1.
            Assert.InRange(enemy.transform.position.y, water ? 2 : 0.999, water ? 5 : 1.001);
        }
    }

    [Fact]
    public void WhatFallsBehindOrBelowIsCleanedUpAndWhatIsSeenKept()
    {
        Program.Load();
        Fly(60);
        var left = Camera.main.transform.position.x - HalfWidth;
        Assert.InRange(GameObject.FindGameObjectsWithTag("Terrain").Length, 10, 30);
        Assert.InRange(GameObject.FindGameObjectsWithTag("Enemy").Length, 0, 8);

        var x = left - Hero.transform.position.x;
        // x is the camera's left edge measured from the hero, so each pair is an offset from that
        // edge: the flies at (-2, 2) and (9, -3) lie outside the view, which spans y -1 to 9,
        // while the cloud at -0.3, 1 unit wide, still reaches 0.2 into it.
        var placed = new[] { (9, -0.5f), (9, -3), (-2, 2), (20, 2) }.Select(p => Place("enemyFly_01", x + p.Item1, p.Item2)).Append(Place("cloud_01", x - 0.3f, 5, "Terrain")).ToArray();
        Program.Step();
        Assert.Equal(new[] { true, false, false, true, true }, placed.Select(e => (bool)e));
    }

    [Fact]
    public void ScoreAndBestAreDrawnAsDigitTextures()
    {
        Begin();
        TerrainRenderBehavior.userScore = 123;
        TerrainRenderBehavior.userMaxScore = 45;
        Program.Step();
        // 123 becomes hud_1, hud_2, hud_3 drawn 40 pixels apart from Score's screen x of 64,
        // followed by hud_4 and hud_5 from BestScore's screen x of 544, all at y 50.
        var expected = new[] { ("Score", TerrainRenderBehavior.userScore), ("BestScore", 45f) }.SelectMany(s => s.Item2.ToString().Select((digit, i) =>
            ($"hud_{digit}", Camera.main.WorldToScreenPoint(GameObject.Find(s.Item1).transform.position).x + 40 * i, 50f)));
        Assert.Equal(expected, GUI.drawn.Where(d => d.what != "").Select(d => (d.what, d.where.x, d.where.y)));
    }
}
