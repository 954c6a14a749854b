using UnityEngine;

public static class LevelManager
{
    // Toggles the pause and returns whether the game is paused now.
    public static bool PauseGame()
    {
        Time.timeScale = Time.timeScale == 0 ? 1 : 0;
        return Time.timeScale == 0;
    }
    public static void QuitApplication()
    {
        Application.Quit();
    }
}
