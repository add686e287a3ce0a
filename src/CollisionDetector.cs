/*
 * Passes this object's collision-enter events to the assigned Player, together with the object
 * that was hit.
 */
using UnityEngine;

public class CollisionDetector : MonoBehaviour
{
    public Player player;
    public void OnCollisionEnter(Collision collision)
    {
        player.CollisionDetected(collision, gameObject);
    }
}
