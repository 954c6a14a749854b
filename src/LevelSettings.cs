/*
 * Carries the one-controller choice the level is built with, and a death count.
 */
using UnityEngine;

public class LevelSettings : MonoBehaviour
{
    public bool useOneController;
    public int deaths;
}
