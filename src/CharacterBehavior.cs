/*
 * Runs a side-scrolling player character: it reads keyboard, mouse and touch input, tests ground
 * contact, and applies jump and forward-run forces to its Rigidbody2D on each physics step. Update
 * only records mouse presses in a flag, which FixedUpdate consumes on its next step. Touching an
 * object tagged Enemy knocks the character away from it. Hitting the enemy's box collider kills
 * the enemy and adds score; any other enemy collider kills the character. Falling below y 0 stores
 * the best score in TerrainRenderBehavior's statics, zeroes the score and reloads the level.
 */
using System;
using UnityEngine;

public class CharacterBehavior : MonoBehaviour
{
	private Animator anim;
    /// <summary>
    /// clicked is set in Update and cleared in FixedUpdate, so a press that lands between two
    /// physics steps is not lost.
    /// </summary>
    private bool jump,grounded,isDead,clicked;
    private string _debugInfo = string.Empty;
	public Transform GroundCheck;
	public LayerMask WhatIsGround;
    private float groundRadius = 0.2f;

    public float Speed = 2;
    public float JumpForce = 50f;
    public float MoveForce = 20f;
    public float HurtForce = 100f;
    
    void Start()
    {
        anim = GetComponent<Animator>();
        anim.SetFloat("Speed", Speed);
        rigidbody2D.velocity = new Vector2(Speed, 0);		
    }

	void Awake() 
	{
	}
	
	void FixedUpdate()
	{
	    if (transform.position.y < 0) 
        {
            GameOver();
        }
	    // The fall check above still runs after death, so a dead character that drops below zero
	    // still restarts the level.
	    if (isDead) { return; }
	    // grounded here is the value from the previous physics step, because it is recomputed
	    // further down.
	    if (grounded && Input.GetKey(KeyCode.Space))
		{
			jump = true;			
		}
		
		Vector3? touchPosition = null;
		if (clicked)
		{
			clicked = false;
			touchPosition = Input.mousePosition;
		}
		
		// Only whether some position exists matters, so a touch and a click both lead to the same
		// jump.
		if(Input.touches.Length > 0)
		{
			touchPosition = Input.GetTouch(0).position;
		}
		
		if(touchPosition.HasValue && grounded)
		{
			jump = true;			
		}

	    // grounded is true when any collider on the WhatIsGround layers lies within 0.2 units of
	    // GroundCheck.
	    grounded = Physics2D.OverlapCircle(GroundCheck.position, groundRadius, WhatIsGround);
	    anim.SetBool("Ground", grounded);

	    if (jump)
		{
            jump = false;
            rigidbody2D.AddForce(Vector2.up * JumpForce);
		}

	    if (grounded)
	    {
	        if (rigidbody2D.velocity.x < Speed)
	        {
	            // With default values, a character slower than 0.5 gets a push of 60 instead of
	            // 20. Pushes stop once velocity.x reaches Speed.
	            float scaleFactor = (rigidbody2D.velocity.x < 0.5) ? 3 : 1;
                rigidbody2D.AddForce(Vector2.right * MoveForce * scaleFactor);                
            }
	    }
	}


	void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			HandleBackbutton();			
		}
		clicked |= Input.GetMouseButtonDown(0);
	}

    void OnCollisionEnter2D(Collision2D col)
    {
        if (col.gameObject.tag != "Enemy") { return; }
        // The knockback points away from the enemy and one unit up. An enemy at x 1 and the
        // character at x 3, at the same height, give (2,1,0), which becomes (200,100) with
        // HurtForce 100.
        Vector3 force = transform.position - col.gameObject.transform.position + Vector3.up;       
        rigidbody2D.AddForce(force * HurtForce);

        if (col.collider is BoxCollider2D)
        {
            EnemyDie(col.gameObject);
            TerrainRenderBehavior.userScore += 5;

            GameObject bonus = GameObject.Find("bonus_01");
            // The copy spawns at height 3 and is tagged Terrain, so the terrain cleanup destroys
            // it once it is off-screen to the left.
            GameObject copy = (GameObject)Instantiate(bonus, new Vector3(transform.position.x, 3, 0), transform.rotation);
            copy.tag = "Terrain";
            copy.rigidbody2D.AddForce((Vector2.up + Vector2.right * -1) * 100);
        }
        else
        {
            Die();
        }        
    }
	
	void HandleBackbutton()
	{
		Application.Quit();
	}

    void OnGUI()
    {
        GUI.Label(new Rect(10, 10, 500, 20), _debugInfo);
    }

    void WriteDebug(string format, params object[] objs)
    {
        // A null objs array makes the format string itself the message.
        var text = (objs != null) ? string.Format(format, objs) : format;
        Debug.Log(string.Format("{0}: {1}", DateTime.Now, text));
        _debugInfo = text;
    }

    void EnemyDie(GameObject enemy)
    {
        // Activate physics
        enemy.rigidbody2D.isKinematic = false;

        var colliders = enemy.GetComponents<Collider2D>();
        foreach (var c in colliders)
        {
            c.isTrigger = true;
        }
    }

    void Die()
    {
        isDead = true;
        anim.SetBool("Die", true);
        var colliders = GetComponents<Collider2D>();
        foreach (var c in colliders)
        {
            c.isTrigger = true;
        }
    }

    void GameOver()
    {
        if (TerrainRenderBehavior.userScore > TerrainRenderBehavior.userMaxScore)
        {
            TerrainRenderBehavior.userMaxScore = TerrainRenderBehavior.userScore;
        }
        TerrainRenderBehavior.userScore = 0;
        // Reloading resets instance fields, but static fields keep their values, so the best score
        // survives.
        Application.LoadLevel(Application.loadedLevelName);
    }
}
