/*
 * Builds endless terrain ahead of the main orthographic camera and removes it behind. Start
 * measures the camera's half-width and records the ground template at index 0 and the water
 * template at index 1. It also records each template's Child1 piece and derives playerGroundLevel
 * from the ground piece's height. Each FixedUpdate appends chunks until endOfTerrain passes the
 * right edge plus a margin, randomly adding clouds and enemies and scoring one point per chunk
 * beyond the first view. It then destroys Terrain- and Enemy-tagged objects that are invisible and
 * left of the camera. Its static fields share score and ground levels with the other behaviours.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TerrainRenderBehavior : MonoBehaviour
{
    public static float userScore = 0;
    public static float userMaxScore = 0;
    public static float playerGroundLevel = 0;
    public static float terrainGroundLevel = 0;
    /// <summary>
    /// x position where the next chunk is placed; it starts at the camera's left edge.
    /// </summary>
    private float endOfTerrain;

    private float vertCameraExtent;
    private float horzCameraExtent;
    private float rightExtra;
    private float initialRight;
    /// <summary>
    /// Number of water chunks placed in a row.
    /// </summary>
    private int liquidTemplateCount = 0;

    private System.Random random = new System.Random(Environment.TickCount);
    private List<GameObject> arrayOfTemplates = new List<GameObject>();
    private List<GameObject> arrayOfTemplateChildren = new List<GameObject>();

    void Start()
    {
        vertCameraExtent = Camera.main.camera.orthographicSize;
        // Half-width is orthographicSize times aspect: size 5 on an 800×480 screen gives about
        // 8.33.
        horzCameraExtent = vertCameraExtent * Screen.width / Screen.height;
        float left = -horzCameraExtent + Camera.main.camera.transform.position.x;
        float right = horzCameraExtent + Camera.main.camera.transform.position.x;
        endOfTerrain = left;
        initialRight = right;
        // Look-ahead of a quarter screen width, about 4.17 for that 16.67-wide view.
        rightExtra = (right - left) * 0.25f;

        GameObject template = GameObject.Find("TerrainContainer_01");
        GameObject templateChild = FindChild("TerrainContainer_01", "Child1");

        GameObject templateWater = GameObject.Find("WaterTerrainContainer_01");
        GameObject templateWaterChild = FindChild("WaterTerrainContainer_01", "Child1");

        arrayOfTemplates.Add(template);
        arrayOfTemplateChildren.Add(templateChild);

        arrayOfTemplates.Add(templateWater);
        arrayOfTemplateChildren.Add(templateWaterChild);

        if (templateChild.collider2D != null && templateChild.collider2D.renderer != null)
        {
            // The top surface of a ground chunk: the base level plus the piece's rendered height.
            playerGroundLevel = terrainGroundLevel + templateChild.collider2D.renderer.bounds.size.y;
        }
    }

    void FixedUpdate()
    {
        float left = -horzCameraExtent + Camera.main.camera.transform.position.x;
        float right = horzCameraExtent + Camera.main.camera.transform.position.x;

        int currType = 0;
        while (endOfTerrain <= right + rightExtra)
        {
            double typeOfChunk = random.NextDouble();
            currType = 0;
            // Water has roughly a one-in-five chance, and only past the first view. After two
            // water chunks the test fails and the else branch resets the counter, so a ground
            // chunk follows.
            if (endOfTerrain > initialRight && (typeOfChunk >= 0.0 && typeOfChunk <= 0.2) && liquidTemplateCount < 2)
            {
                currType = 1;
                liquidTemplateCount++;
            }
            else
            {
                liquidTemplateCount = 0;
            }

            // Next(1, 20) returns 1 to 19, so ids 1 to 3 spawn a cloud on 3 of 19 chunks.
            var cloudId = random.Next(1, 20);
            if (cloudId >= 1 && cloudId <= 3)
            {
                var go = GameObject.Find(String.Format("cloud_0{0}", cloudId));
                var cloud = (GameObject)Instantiate(
                    go, new Vector3(endOfTerrain,
                    random.Next(2, 6), 0), transform.rotation);
                // Clouds drift left at a speed below 1.
                cloud.rigidbody2D.velocity = new Vector2(-(float)random.NextDouble(), 0);
                cloud.tag = "Terrain";
            }


            GameObject template = arrayOfTemplates[currType];
            GameObject templateChild = arrayOfTemplateChildren[currType];
            GameObject chunk = (GameObject)Instantiate(template,
                new Vector3(endOfTerrain, terrainGroundLevel, 0), transform.rotation);
            chunk.tag = "Terrain";

            // Next(1, 100) returns 1 to 99, so an enemy appears on 10 of 99 chunks.
            var enemyGeneratorProbabilityFactor = random.Next(1, 100);
            if (enemyGeneratorProbabilityFactor >= 1 && enemyGeneratorProbabilityFactor <= 10)
            {
                var enemyPrefabName = "enemyFly_01";
                var generateAtHeight = playerGroundLevel;
                // Ground chunks get a snail or a slime at even odds, placed at player ground
                // level. Water chunks get the fly at a height from 2 to 5.
                if (currType == 0)
                {
                    enemyPrefabName = (random.Next(0, 2) > 0) ? "enemySnail_01" : "enemySlime_01";
                }
                else
                {
                    generateAtHeight = random.Next(2, 6);
                }
                var enemyPrefab = GameObject.Find(enemyPrefabName);
                var enemy = (GameObject)Instantiate(enemyPrefab,
                    new Vector3(endOfTerrain, generateAtHeight, 0),
                    transform.rotation);

                var cachedMoveBehaviour = enemy.GetComponent<EnemyMoveBehavior>();
                var speed = (float)random.NextDouble();
                // A movable enemy takes the random value as its speed cap; others just get a
                // one-off leftward velocity.
                if (cachedMoveBehaviour != null)
                {
                    cachedMoveBehaviour.Speed = speed;
                }
                else
                {
                    enemy.rigidbody2D.velocity = new Vector2(-1 * speed, 0);
                }

                enemy.tag = "Enemy";
            }

            if (endOfTerrain > initialRight)
            {
                userScore += 1;
            }

            // Steps by the width of the template's Child1 renderer, so the next chunk starts where
            // this piece ends.
            endOfTerrain += templateChild.renderer.bounds.size.x;
        }

        var objects = GameObject.FindGameObjectsWithTag("Terrain");
        foreach (var r in objects)
        {
            // Objects without a Child1, such as clouds and bonuses, are judged by their own
            // renderer.
            var cachedChild1 = FindChild(r, "Child1");
            if (cachedChild1 == null)
            {
                cachedChild1 = r;
            }

            // Removal needs both conditions, so unseen chunks still ahead of the camera are kept.
            if (!cachedChild1.renderer.isVisible)
            {
                if (cachedChild1.transform.position.x < left)
                {
                    Destroy(r);
                }
            }
        }

        var enemies = GameObject.FindGameObjectsWithTag("Enemy");
        foreach (var enemy in enemies)
        {
            if (!enemy.renderer.isVisible)
            {
                // Enemies are also removed when they fall below the terrain base.
                if (enemy.transform.position.x < left || enemy.transform.position.y < terrainGroundLevel)
                {
                    Destroy(enemy);
                }
            }
        }
    }

    void Update()
    {
    }

    void OnGUI()
    {
    }

    /// <summary>
    /// Searches only direct children of the named object and returns the first name match, or null.
    /// </summary>
    GameObject FindChild(string pRoot, string pName)
    {
        foreach (Transform child in GameObject.Find(pRoot).GetComponent<Transform>())
        {
            if (child.gameObject.name == pName)
            {
                return child.gameObject;
            }
        }
        return null;
    }

    GameObject FindChild(GameObject root, string pName)
    {
        foreach (Transform child in root.GetComponent<Transform>())
        {
            if (child.gameObject.name == pName)
            {
                return child.gameObject;
            }
        }
        return null;
    }
}
