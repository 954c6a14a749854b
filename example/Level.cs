// The start: does the engine's part, building the level as its scene would hold it and playing
// it from typed commands, one a line on standard input.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using State = PlayerHandler.State;

public static class Level
{
    static void Main(string[] args)
    {
        // Switches the whole process to the invariant culture, so any number turned into text or
        // parsed without naming a culture uses a dot on every machine.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // The flag counts wherever it appears among the arguments; anything else on the command
        // line is ignored.
        Build(Array.IndexOf(args, "--one-controller") >= 0);
        string line;
        // Reading stops at the end of input, or once Engine.quit is set, which the stub's
        // Application.Quit does during a frame.
        while (!Engine.quit && (line = Console.ReadLine()) != null)
        {
            string reply = Command(line);
            // Only run and unknown commands answer; the others return null and print nothing.
            if (reply != null)
            {
                Console.WriteLine(reply);
            }
        }
    }

    // The level's only scene; loading scene 0 builds it anew.
    public static void Build(bool oneController)
    {
        // Registers this method as the scene loader, keeping oneController, so a
        // SceneManager.LoadScene call rebuilds the same level after Engine.Frame has cleared the
        // world; the index is ignored, so every index rebuilds this level.
        Engine.loadScene = index => Build(oneController);

        // The tag lets Camera.main find this camera.
        GameObject cam = new GameObject("Main Camera") { tag = "MainCamera" };
        cam.AddComponent<Camera>().orthographicSize = 5;
        cam.AddComponent<AudioListener>();
        new GameObject("LevelSettings").AddComponent<LevelSettings>().useOneController = oneController;

        GameObject players = new GameObject("Players Handler");
        PlayerHandler handler = players.AddComponent<PlayerHandler>();
        players.AddComponent<EntityHandler>();
        handler.alignWithCamSize = true;
        handler.powerupDuration = new float[] { 5, -1, -1, -1 };
        handler.instantStates = new State[] { State.meetUp, State.heal, State.wipeArea };
        handler.immobilizedStates = new State[] { State.meetUp };
        handler.invincibleStates = new State[] { State.absorb };
        handler.defaultMat = new Material { name = "default" };
        handler.disabledMat = new Material { name = "disabled" };
        handler.damageMat = new Material { name = "damage" };
        // The players start four units apart on the x axis, A at -2 and B at 2.
        handler.playerA = AddPlayer("Player A", -2);
        handler.playerB = AddPlayer("Player B", 2);

        // The AudioSource sits on a child named Audio_Absorb under the Speaker, and the tests
        // reach it by that name.
        Add<AudioSource>(new GameObject("Speaker").AddComponent<Speaker>().transform, "Audio_Absorb");

        GameObject canvas = new GameObject("Canvas");
        canvas.AddComponent<UIManager>().icons = new Sprite[] { new Sprite(), new Sprite(), new Sprite(), new Sprite(), new Sprite() };
        Transform hud = Add<Image>(canvas.transform, "Panel_HUD").transform;
        Add<Image>(Add<Image>(hud, "Image_FirePower").transform, "Image_CooldownIndicator");
        Add<Image>(hud, "Image_Powerup");
        Add<Image>(hud, "Image_Icon");
        Add<Text>(hud, "Text_GameTime");
        Add<Text>(hud, "Text_Ability");
        Transform menu = Add<Image>(canvas.transform, "Panel_Menu").transform;
        Add<Button>(menu, "Button_Resume");
        Add<Button>(menu, "Button_Exit");
        // The win screen starts at zero scale; Status reports a panel as shown only when its scale
        // is exactly one.
        Add<Image>(canvas.transform, "Panel_WinScreen").transform.localScale = Vector3.zero;
    }

    /// <summary>
    /// Creates a named object under parent and returns its new T; the parent link is what
    /// Transform.Find and GetComponentsInChildren follow.
    /// </summary>
    static T Add<T>(Transform parent, string name) where T : Component, new()
    {
        GameObject g = new GameObject(name);
        g.transform.parent = parent;
        return g.AddComponent<T>();
    }

    static Player AddPlayer(string name, float x)
    {
        GameObject g = new GameObject(name) { tag = "Player" };
        g.transform.position = new Vector3(x, 0, 0);
        Player player = g.AddComponent<Player>();
        g.AddComponent<MovementManager>().speed = 3;
        g.AddComponent<Rigidbody2D>();
        // A default 1 by 1 box that is not a trigger, so shots and power-ups, which are triggers,
        // raise OnTriggerEnter2D when they overlap a player.
        g.AddComponent<BoxCollider2D>();
        g.AddComponent<LineRenderer>();
        return player;
    }

    // A moving trigger box, as shots and power-ups are.
    static GameObject AddMover(string name, float x, float y, float size, float dx, float dy)
    {
        GameObject g = new GameObject(name);
        g.transform.position = new Vector3(x, y, 0);
        BoxCollider2D box = g.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.size = new Vector2(size, size);
        g.AddComponent<MovementManager>().direction = new Vector2(dx, dy);
        g.AddComponent<Rigidbody2D>();
        return g;
    }

    // Runs one typed command; run answers with a status line.
    public static string Command(string line)
    {
        // Runs of spaces collapse; an empty or blank line gives no words and falls to the default
        // case.
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A missing word counts as 0, so "shot 1 2" makes a shot at (1, 2) with direction (0, 0);
        // text that is not a number throws FormatException.
        float F(int i) => w.Length > i ? float.Parse(w[i], CultureInfo.InvariantCulture) : 0;
        switch (w.Length > 0 ? w[0] : "")
        {
            case "hold":
                // A hold with no name after it throws IndexOutOfRangeException, as do release,
                // press and axis.
                Input.Hold(w[1]);
                break;
            case "release":
                Input.Release(w[1]);
                break;
            case "press":
                Input.Press(w[1]);
                break;
            case "axis":
                Input.SetAxis(w[1], F(2));
                break;
            case "shot":
                GameObject shot = AddMover("Shot", F(1), F(2), 0.2f, F(3), F(4));
                shot.tag = "DmgProjectile";
                Projectile projectile = shot.AddComponent<Projectile>();
                projectile.doDecay = true;
                projectile.Setup(Get<PlayerHandler>("Players Handler"));
                break;
            case "powerup":
                // Enum.Parse throws on a name that is not a State member; "powerup absorb -2 0"
                // places an absorb power-up at (-2, 0).
                AddMover("Powerup", F(2), F(3), 0.5f, 0, 0).AddComponent<Powerup>().powerup = Enum.Parse<State>(w[1]);
                break;
            case "run":
                // Seconds become frames at 60 a second, rounded: "run 0.1" runs 6 frames and "run
                // 4.1" runs 246; a zero, negative or missing time runs none but still answers.
                for (int i = Mathf.RoundToInt(F(1) * 60); i > 0 && !Engine.quit; i--)
                {
                    Engine.Frame();
                }
                return Status();
            default:
                return "unknown command: " + line;
        }
        return null;
    }

    static T Get<T>(string name)
    {
        // Find gives null for a name that is not in the world, and the GetComponent call then
        // throws NullReferenceException.
        return GameObject.Find(name).GetComponent<T>();
    }

    public static string Status()
    {
        PlayerHandler h = Get<PlayerHandler>("Players Handler");
        Vector3 a = h.playerA.transform.position, b = h.playerB.transform.position;
        // The line state comes from A's LineRenderer and the material from B's; shots counts every
        // object tagged DmgProjectile.
        return FormattableString.Invariant($"t={Get<Text>("Text_GameTime").text} health={h.entity.health:0.00}/{h.entity.maxHealth:0.00} power={h.firePower:0.00} cooldown={h.cooldown} line={(h.playerA.GetComponent<LineRenderer>().enabled ? "on" : "off")} mat={h.playerB.GetComponent<LineRenderer>().material?.name} firebar={Get<Image>("Image_FirePower").fillAmount:0.00} powerbar={Get<Image>("Image_Powerup").fillAmount:0.00} held={Get<Text>("Text_Ability").text} state={h.state} deaths={Get<LevelSettings>("LevelSettings").deaths} A=({a.x:0.00},{a.y:0.00}) B=({b.x:0.00},{b.y:0.00}) rotA={h.playerA.transform.eulerAngles.z:0.00} shots={GameObject.FindGameObjectsWithTag("DmgProjectile").Length} menu={(Get<Image>("Panel_Menu").transform.localScale == Vector3.one ? "open" : "closed")} win={(Get<Image>("Panel_WinScreen").transform.localScale == Vector3.one ? "shown" : "hidden")}");
    }
}
