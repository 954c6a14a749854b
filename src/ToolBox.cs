using UnityEngine;

public static class ToolBox
{
    public static Vector3 ClampVector(Vector3 v, Vector3 min, Vector3 max)
    {
        return new Vector3(Mathf.Clamp(v.x, min.x, max.x), Mathf.Clamp(v.y, min.y, max.y), Mathf.Clamp(v.z, min.z, max.z));
    }
    // "meetUp" gives "MeetUp".
    public static string Capitalize(string s)
    {
        return char.ToUpper(s[0]) + s.Substring(1);
    }
    // Moves from toward to by speed per second.
    public static Vector3 LerpVector(Vector3 from, Vector3 to, float speed)
    {
        return Vector3.Lerp(from, to, speed * Time.deltaTime);
    }
}
