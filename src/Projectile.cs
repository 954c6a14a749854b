/*
 * Damage projectile that marks itself for destruction when its decay timer runs out, when it
 * leaves the handler's bounds, or when GetDamage is called with destroyOnHit set. Its own Update
 * performs the removal.
 */
using UnityEngine;

public class Projectile : MonoBehaviour
{
    private PlayerHandler handler;

    public float damage = 5f;
    public bool doDecay;
    public float decayTime = 4f;
    public bool destroyOnHit = true;

    private bool doDestroy;
    private float decayCounter;
    // Use this for initialization
    void Start ()
    {
        decayCounter = decayTime;
	}
    /// <summary>
    /// Bounds are checked only once Setup supplies a handler; until then, decay or a hit are the
    /// only ways the projectile is removed.
    /// </summary>
    public void Setup(PlayerHandler handler)
    {
        this.handler = handler;
    }
	// Update is called once per frame
	void Update ()
    {
		if(doDecay)
        {
            decayCounter -= Time.deltaTime;
            if(decayCounter <= 0)
            {
                doDestroy = true;
            }
        }

        // Destruct if out of bounds
        if(handler != null)
        {
            Vector3 p = transform.position;
            if (p.x < handler.minPos.x || p.y < handler.minPos.y || p.x > handler.maxPos.x || p.y > handler.maxPos.y)
            {
                doDestroy = true;
            }
        }

        if(doDestroy)
        {
            Destroy(gameObject);
        }

    }
    public float GetDamage()
    {
        if(destroyOnHit)
        {
            doDestroy = true;
        }
        // The damage is still returned even though destruction is deferred, so every raycast hit
        // in that frame counts.
        return damage;
    }
}
