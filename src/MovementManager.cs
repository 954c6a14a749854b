using UnityEngine;

/// <summary>
/// Moves its body along direction at speed units a second.
/// </summary>
public class MovementManager : MonoBehaviour
{
    public Vector2 direction;
    public float speed = 1f;
    [HideInInspector]
    public Rigidbody2D rb;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
    }
    void Update()
    {
        rb.velocity = direction * speed;
    }
}
