/*
 * Keeps this object at the horizontal offset from the Player-tagged object measured in Awake,
 * leaving y and z unchanged.
 */
using UnityEngine;

public class FollowPlayerBehavior : MonoBehaviour
{
    private GameObject player;
    private float fixedDistance;

    void Awake()
    {
        player = GameObject.FindGameObjectWithTag("Player");
        fixedDistance = player.transform.position.x - transform.position.x;
    }

    void FixedUpdate()
    {
        Vector3 tmpPos = transform.position;
        tmpPos.x = player.transform.position.x - fixedDistance;
        transform.position = tmpPos;
    }
}
