/*
 * Keeps the team's health: Start and Restart fill it to maxHealth, Heal adds but never past
 * maxHealth, and Damage subtracts with no floor, so health can go below zero.
 */
using UnityEngine;

/// <summary>
/// Holds the team's health.
/// </summary>
public class EntityHandler : MonoBehaviour
{
    public float maxHealth = 100;
    public float health;

    void Start()
    {
        Restart();
    }
    public void Damage(float amount)
    {
        health -= amount;
    }
    public void Heal(float amount)
    {
        health = Mathf.Min(health + amount, maxHealth);
    }
    public void Restart()
    {
        health = maxHealth;
    }
}
