using UnityEngine;

/// <summary>
/// One of the two players: reads its own ability button and axes under its input id.
/// </summary>
public class Player : MonoBehaviour
{
    public bool abilityActive;
    [HideInInspector]
    public MovementManager controller;
    private PlayerHandler handler;
    private string id;

    public void Setup(PlayerHandler handler, string id)
    {
        this.handler = handler;
        this.id = id;
        controller = GetComponent<MovementManager>();
    }
    public PlayerHandler GetHandler()
    {
        return handler;
    }
    void Update()
    {
        abilityActive = Input.GetButton("Ability_" + id);

        // While immobilized the controller is off, so the velocity set for meet-up stays.
        controller.enabled = !handler.ImmobilizeState();
        controller.direction = new Vector2(Input.GetAxis("Horizontal_" + id), Input.GetAxis("Vertical_" + id));
    }
}
