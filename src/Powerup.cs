/*
 * Pickup that, when a Player-tagged collider enters its trigger, stores its state as that
 * handler's held powerup and destroys itself.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
[RequireComponent(typeof(MovementManager))]
public class Powerup : MonoBehaviour
{
    public PlayerHandler.State powerup;
    void OnTriggerEnter2D(Collider2D col)
    {
        if(col.tag == "Player")
        {
            col.GetComponent<Player>().GetHandler().powerup = powerup;
            Destroy(gameObject);
        }
    }
}
