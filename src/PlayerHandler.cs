/*
 * Runs a pair of linked players that share one EntityHandler for health. Each frame it counts down
 * the game clock, advances powerup states, and decides from fire power, cooldown and both players'
 * abilityActive flags whether the line between them is drawn. It then rotates the players to face
 * each other and either drains fire power or regenerates it. While the line is drawn, a raycast
 * along it damages the shared entity for each damage projectile it crosses. Start must run first,
 * since it sets the input suffixes, full fire power, the bounds and the entity reference.
 */
using UnityEngine;

[RequireComponent(typeof(EntityHandler))]
public class PlayerHandler : MonoBehaviour
{
    /// <summary>
    /// Seconds left in the round; once it reaches zero, Update does nothing.
    /// </summary>
    public float gameTime = 120;

    [Space(10)]
    public Player playerA;
    public Player playerB;
    [Space(10)]
    public float maxFirePower = 100;
    public float fireUsage = 20;
    public float firePowerRegen = 30;
    /// <summary>
    /// Fraction of maxFirePower that fire power must regain before cooldown clears; with max 100
    /// and 0.5, cooldown ends at 50.
    /// </summary>
    [Range(0f,1f)] public float cooldownRequirement = 1f;
    [Range(0.05f,1f)] public float speedPenalty = 0.5f;
    /// <summary>
    /// none is 0, so powerupDuration is indexed by (int)state - 1: absorb uses index 0, meetUp 1,
    /// heal 2 and wipeArea 3.
    /// </summary>
    public enum State
    {
        none,
        absorb,
        meetUp,
        heal,
        wipeArea
    };

    [Space(10)]
    public State state;
    public State powerup;
    private bool specialStateActive;
    /// <summary>
    /// A positive entry makes a timed state. Zero or less can only be activated if the state is
    /// listed in instantStates. The default length of 1 covers only absorb.
    /// </summary>
    public float[] powerupDuration = new float[1];
    public State[] immobilizedStates = new State[0];
    public State[] invincibleStates = new State[0];
    public State[] instantStates = new State[0];

    [Header("Special State: Meet-up")]
    public float meetSpeed = 40f;
    public float meetThresholdDistance = 0.2f;
    private Vector3 meetDir;
    /// <summary>
    /// Captured once when a meet-up starts: both start positions and their midpoint.
    /// </summary>
    private Vector3 p1, p2, c;

    [Header("Special State: Healing")]
    [Range(0.1f, 1f)] public float healingPercent = 0.25f;

    [Header("Special State: Wipe Area")]
    public float wipeRadius = 0.5f;

    public bool alignWithCamSize;
    [Header("Dimensions")]
    public float width = 1f;
    public float height = 1f;
    /// <summary>
    /// Set in Start from width and height, spanning z from -1 to 1; Projectile reads these bounds.
    /// </summary>
    [HideInInspector] public Vector3 minPos;
    [HideInInspector] public Vector3 maxPos;

    [Space(10)]
    public bool doRotatePlayers = true;
    public bool drawLine = true;

    public Material defaultMat;
    public Material disabledMat;
    public Material damageMat;

    public bool useOneController;

    [Header("Read-only Variables")]
    public float firePower;
    public bool cooldown;
    [HideInInspector]
    public EntityHandler entity;

    /// <summary>
    /// Seconds left in a timed state; instant states get a value of zero or less.
    /// </summary>
    public float powerupCounter;
    // Use this for initialization
    void Start()
    {
        // Use one controller?
        if (GameObject.Find("LevelSettings") != null)
        {
            // Settings from a LevelSettings object, when present, override the inspector value.
            LevelSettings levelSettings = GameObject.Find("LevelSettings").GetComponent<LevelSettings>();
            if (levelSettings != null)
            {
                useOneController = levelSettings.useOneController;
            }
        }

        // Setup players
        playerA.Setup(this, "A");
        // With one controller, player B is set up with the "A2" suffix instead of "B".
        playerB.Setup(this, useOneController ? "A2" : "B");

        // Currnt firepower
        firePower = maxFirePower;

        // Align with cam size
        if (alignWithCamSize)
        {
            // Width and height both take the orthographic size, so the bounds form a square
            // matching the view's half-height.
            float x = Camera.main.orthographicSize;
            width = x;
            height = x;
        }

        // Update min/max pos
        minPos = new Vector3(-width, -height, -1);
        maxPos = new Vector3(width, height, 1);

        // Entity
        entity = GetComponent<EntityHandler>();
    }

    // Update is called once per frame
    void Update()
    {
        if (gameTime > 0)
        {
            // The clock runs down only while positive, so all gameplay below stops at zero.
            gameTime -= Time.deltaTime;

            // Powerup updates
            UpdatePowerup();

            // Shooting
            drawLine = firePower <= 0 || cooldown || !playerA.abilityActive || !playerB.abilityActive;

            // Player and Line Updates
            UpdateLines();

            // Rotate Players
            if (doRotatePlayers)
            {
                RotatePlayers();
            }

            // A false drawLine means fire power is available, cooldown is off and both abilities
            // are active.
            if (!drawLine)
            {
                // With 100 power and usage 20, firing lasts 5 seconds before cooldown starts.
                firePower -= fireUsage * Time.deltaTime;
                if (firePower <= 0)
                {
                    cooldown = true;
                }
            }
            else
            {
                // Update firepower
                firePower += firePowerRegen * Time.deltaTime;
                // The clamp also lifts any negative value left by the drain, so -0.3 becomes 0.
                firePower = Mathf.Clamp(firePower, 0, maxFirePower);
                // Cooldown only clears in this branch, after regeneration reaches the required
                // fraction.
                if (cooldown && firePower / maxFirePower >= cooldownRequirement)
                {
                    // End cooldown
                    cooldown = false;
                }

                // Handle projectiles only if actively fired
                HandleProjectiles();
            }

            // Line Material
            UpdateLineMat();

            // Check if dead
            if (entity.health <= 0)
            {
                Restart();
            }
        }
    }
    void UpdatePowerup()
    {
        // Update the powerup actives
        if (state != State.none)
        {
            // Positive powerup duration (not a press once powerup)
            if (powerupCounter > 0)
            {
                powerupCounter -= Time.deltaTime;
                if (powerupCounter <= 0)
                {
                    state = State.none;
                }
            }
            // Negative powerup duration (press once powerup)
            else
            {
                // An instant state repeats UpdateSpecialPowerups each frame until it is ended
                // there. A timed state whose counter is already zero or less is cleared.
                if (InstantState())
                {
                    UpdateSpecialPowerups();
                }
                else
                {
                    state = State.none;
                }
            }
        }

        // Update powerup?
        if (powerup != State.none && state == State.none)
        {
            if (Input.GetButtonDown("UsePowerup"))
            {
                // A press is ignored, and the powerup kept, when its duration is not positive and
                // it is not instant.
                if (powerupDuration[(int)powerup - 1] > 0 || InstantPowerup())
                {
                    state = powerup;
                    powerup = State.none;
                    // An instant state gets a counter of zero or less, which sends it to the
                    // instant branch on the next frame.
                    powerupCounter = powerupDuration[(int)state - 1];
                }
            }
        }
    }
    void UpdateSpecialPowerups()
    {
        // Special states
        if (state == State.meetUp)
        {
            // The flag makes the start positions and midpoint be captured only on the first frame,
            // so c stays fixed.
            if (!specialStateActive)
            {
                p1 = playerA.transform.position;
                p2 = playerB.transform.position;
                c = p1 + (p2 - p1) / 2;

                specialStateActive = true;
            }

            // Player B gets the negated velocity of player A, and both are scaled by meetSpeed and
            // deltaTime.
            playerA.controller.rb.velocity = (c - p1).normalized * meetSpeed * Time.deltaTime;
            playerB.controller.rb.velocity = (c - p1).normalized * -meetSpeed * Time.deltaTime;

            // The meet-up lasts until the players are within meetThresholdDistance of each other.
            if (Vector3.Distance(playerA.transform.position, playerB.transform.position) <= meetThresholdDistance)
            {
                EndSpecialPowerup();
            }
        }
        else if (state == State.heal)
        {
            // With maxHealth 100 and healingPercent 0.25, this heals 25 in a single frame.
            Heal(entity.maxHealth * healingPercent);
            EndSpecialPowerup();
        }
        else if (state == State.wipeArea)
        {
            // Destroys each projectile tagged DmgProjectile within wipeRadius of either player, in
            // one pass, then ends the state.
            GameObject[] allDamageProjectiles = GameObject.FindGameObjectsWithTag("DmgProjectile");
            for (int i = 0; i < allDamageProjectiles.Length; i++)
            {
                Vector3 p = allDamageProjectiles[i].transform.position;
                Vector3 p1 = playerA.transform.position;
                Vector3 p2 = playerB.transform.position;

                if (Vector3.Distance(p1, p) <= wipeRadius || Vector3.Distance(p2, p) <= wipeRadius)
                {
                    // Destroy the projectile
                    Destroy(allDamageProjectiles[i]);
                }
            }
            EndSpecialPowerup();
        }
        else
        {
            // Any other state listed as instant, such as absorb, ends at once.
            EndSpecialPowerup();
        }
    }
    
    void EndSpecialPowerup()
    {
        // Clearing the flag makes the next meet-up capture fresh positions.
        specialStateActive = false;
        state = State.none;
    }
    void UpdateLines()
    {
        // Update line position/rotation
        LineRenderer lrA = playerA.GetComponent<LineRenderer>();
        LineRenderer lrB = playerB.GetComponent<LineRenderer>();

        // Shooting
        if (lrA.enabled != drawLine)
        {
            lrA.enabled = drawLine;
        }
        if (lrB.enabled != drawLine)
        {
            lrB.enabled = drawLine;
        }

        if (drawLine)
        {
            //Make players stay in designated bounds
            Vector3 pA = ToolBox.ClampVector(playerA.transform.position, minPos, maxPos);
            Vector3 pB = ToolBox.ClampVector(playerB.transform.position, minPos, maxPos);

            // Health fraction of the shared entity, used to shorten player A's line.
            float interpolation = entity.health / entity.maxHealth;

            pA.z = 0;
            pB.z = 0;

            Vector3 offset = new Vector3(0, 0, -0.5f);

            // Centers A's line on the segment, scaled to health. With pA (0,0), pB (4,0) and half
            // health, the offset is (1,0) and the line runs from (1,0) to (3,0), pushed to z -0.5.
            Vector3 healthLineOffset = ((pB - pA) * (1 - interpolation));
            healthLineOffset /= 2;
            lrA.SetPositions(new Vector3[2] { pA + healthLineOffset + offset, ((pB - pA) * interpolation) + pA + healthLineOffset + offset });

            // Player B's line always spans the full clamped segment.
            lrB.SetPositions(new Vector3[2] { pA, pB });
        }
    }
    void UpdateLineMat()
    {
        // Cooldown takes priority over absorb, and the default material is used when neither
        // applies.
        Material mat = cooldown ? disabledMat : state == State.absorb ? damageMat : defaultMat;
        LineRenderer lrB = playerB.GetComponent<LineRenderer>();
        if (lrB.material != mat)
        {
            lrB.material = mat;
        }
    }
    /// <summary>
    /// Returns the full configured duration of the active state, not the time remaining.
    /// </summary>
    public float GetPowerupDuration()
    {
        if (state != State.none)
        {
            return powerupDuration[(int)state - 1];
        }
        return 0;
    }
    void RotatePlayers ()
    {
        Vector3 pos1 = playerA.transform.position;
        Vector3 pos2 = playerB.transform.position;
        float paraH = pos2.y - pos1.y; // height of the parallelogram
        float dist = Vector3.Distance(pos1, pos2); // distance between players
        // Asin of the height over the distance gives -90 to 90 degrees, shifted here to -180 to 0.
        // If B is directly right of A, the angle is -90; if directly above, it is 0.
        float angle = Mathf.Asin(paraH / dist) * Mathf.Rad2Deg - 90;
        angle %= 360;
        // Asin cannot tell left from right, so the angle is mirrored when B lies left of A.
        if (pos2.x < pos1.x)
        {
            angle = -angle;
        }
        Quaternion rot1 = Quaternion.Euler(0f, 0f, angle);
        // Player B is turned 180 degrees from A so that each faces the other.
        Quaternion rot2 = Quaternion.Euler(0f, 0f, angle + 180);

        playerA.transform.rotation = rot1;
        playerB.transform.rotation = rot2;
    }
    void HandleProjectiles ()
    {
        // Raycast
        Vector3 pos1 = playerA.transform.position;
        Vector3 pos2 = playerB.transform.position;
        Vector3 normal = new Vector3(pos2.x - pos1.x, pos2.y - pos1.y, pos2.z - pos1.z);
        normal = normal.normalized;
        float dist = Vector3.Distance(pos1, pos2);

        // Casts from A toward B over exactly their distance, so only projectiles between the
        // players are hit.
        RaycastHit2D[] hits = Physics2D.RaycastAll(pos1, normal, dist);
        Debug.DrawLine(pos1, pos2, Color.magenta);
        if (hits.Length > 0)
        {
            for (int i = 0; i < hits.Length; i++)
            {
                // Each hit calls GetDamage, which also marks a destroyOnHit projectile for removal
                // on its next Update.
                if (hits[i].transform.tag == "DmgProjectile")
                {
                    // Absorb Sound
                    if (state == State.absorb)
                    {
                        // The sound plays per absorbed projectile; damage is still applied unless
                        // absorb is listed as invincible.
                        GameObject.Find("Speaker").GetComponent<Speaker>().PlaySound("Absorb");
                    }

                    // Damage
                    Damage(hits[i].transform.GetComponent<Projectile>().GetDamage());
                }
            }
        }
    }
    public void Damage(float dmg)
    {
        // Damage is skipped entirely while the current state is listed in invincibleStates.
        if (!InvincibleState())
        {
            entity.Damage(dmg);
        }
    }
    public void Heal(float amount)
    {
        entity.Heal(amount);
    }
    public void Restart()
    {
        // If LevelSettings is missing, the lookup throws; the exception is logged and the entity
        // restart still runs.
        try
        {
            GameObject.Find("LevelSettings").GetComponent<LevelSettings>().deaths++;
        }
        catch(System.Exception)
        {
            Debug.LogError("LevelSettings not found");
        }
        entity.Restart();
    }
    public Transform GetOther(Player p)
    {
        // Any Player other than playerA, including one not in this pair, maps to playerA.
        if (playerA.Equals(p))
        {
            return playerB.transform;
        }
        return playerA.transform;
    }
    /// <summary>
    /// True when the active state is listed in immobilizedStates.
    /// </summary>
    public bool ImmobilizeState()
    {
        for (int i = 0; i < immobilizedStates.Length; i++)
        {
            if (immobilizedStates[i] == state)
            {
                return true;
            }
        }
        return false;
    }
    public bool InvincibleState()
    {
        for (int i = 0; i < invincibleStates.Length; i++)
        {
            if (invincibleStates[i] == state)
            {
                return true;
            }
        }
        return false;
    }
    public bool InstantState()
    {
        for (int i = 0; i < instantStates.Length; i++)
        {
            if (instantStates[i] == state)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Checks the held powerup rather than the active state, so activation can be tested before
    /// state changes.
    /// </summary>
    public bool InstantPowerup()
    {
        for (int i = 0; i < instantStates.Length; i++)
        {
            if (instantStates[i] == powerup)
            {
                return true;
            }
        }
        return false;
    }
    Vector2 GetAvgVect(Vector2 a, Vector2 b)
    {
        return new Vector2(GetAvg(a.x,b.x), GetAvg(a.y, b.y));
    }
    /// <summary>
    /// Zero is treated as missing: GetAvg(0, 4) is 4, and GetAvg(2, 4) is 3.
    /// </summary>
    float GetAvg(float a, float b)
    {
        if (a == 0)
        {
            return b;
        }
        if (b == 0)
        {
            return a;
        }
        return (a + b) / 2;
    }
}
