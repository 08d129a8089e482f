/*
 * Pushes an enemy along its facing direction on each physics step, until its velocity in that
 * direction reaches Speed.
 */
using UnityEngine;

public class EnemyMoveBehavior : MonoBehaviour
{    
    public float Speed = 2f;
    public float MoveForce = 20f;
    public bool ToTheRight = false;

	void Start ()
	{
	    
	}


    void FixedUpdate()
    {
        if (TerrainRenderBehavior.playerGroundLevel > TerrainRenderBehavior.terrainGroundLevel)
        {
            if (transform.position.y < TerrainRenderBehavior.playerGroundLevel - 0.3f)
            {
                // Once the enemy sinks 0.3 below the player's ground level, Speed becomes 0 and it
                // no longer stays under the push threshold.
                Speed = 0;
            }
        }   
        
        var direction = ToTheRight ? 1 : -1;
        if (direction * rigidbody2D.velocity.x < Speed)
        {
            // Same tripled push below 0.5 as the hero, on the velocity along the enemy's own
            // direction.
            float scaleFactor = (direction * rigidbody2D.velocity.x < 0.5) ? 3 : 1;
            rigidbody2D.AddForce(direction * Vector2.right * MoveForce * scaleFactor);
        }
    }

	void Update()
	{
        
	}
}
