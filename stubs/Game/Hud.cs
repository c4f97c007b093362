// Stand-in for the game's screen and input pieces: MessageHud, Chat, Console (with its built-in
// help), TextInput, Localization, ZInput, GameCamera, Menu, EnvMan, Heightmap, Game, ZSFX, the
// tutorial raven and Utils. What the game would show on screen is handed to StandIn.Screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }
    public static MessageHud instance;
    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
        => StandIn.Screen.Show((type == MessageType.Center ? "[center] " : "[message] ") + Localization.instance.Localize(text) + (amount > 0 ? " x" + amount : ""));
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public bool HasFocus() => false;
}

public interface TextReceiver
{
    string GetText();
    void SetText(string text);
}

/// <summary>The prompt for a line of text; the host answers it.</summary>
public class TextInput : MonoBehaviour
{
    public static TextInput instance;
    private TextReceiver receiver;
    public static bool IsVisible() => instance != null && instance.receiver != null;

    public void RequestText(TextReceiver receiver, string topic, int charLimit)
    {
        this.receiver = receiver;
        this.charLimit = charLimit;
        StandIn.Screen.Show("[prompt] " + Localization.instance.Localize(topic) + " (current: " + receiver.GetText() + ")");
    }
    private int charLimit;

    /// <summary>Enters the typed text into the open prompt; false with no prompt open.</summary>
    public bool Answer(string text)
    {
        if (receiver == null) return false;
        var r = receiver;
        receiver = null;
        r.SetText(text.Length > charLimit ? text.Substring(0, charLimit) : text);
        return true;
    }
}

/// <summary>The in-game console: prints lines and runs typed commands.</summary>
public class Console : MonoBehaviour
{
    public static Console instance;
    public static bool IsVisible() => false;
    public void Print(string text) => StandIn.Screen.Show("[console] " + text);

    public void TryRunCommand(string line)
    {
        var parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return;
        var commands = Jotunn.Managers.CommandManager.Instance.CustomCommands;
        if (parts[0] == "help")
        {
            Print("help - shows a list of console commands");
            foreach (var c in commands.OrderBy(c => c.Name)) Print(c.Name + " " + c.Help);
            return;
        }
        var command = commands.FirstOrDefault(c => c.Name == parts[0]);
        if (command == null) { Print("Unknown command: " + parts[0]); return; }
        command.Run(parts.Skip(1).ToArray());
    }
}

public class Localization
{
    public static Localization instance = new Localization();
    private static readonly Dictionary<string, string> words = new Dictionary<string, string>
    {
        { "KEY_Use", "E" }, { "KEY_AltPlace", "Shift" }, { "piece_chair", "Chair" }, { "piece_use", "Use" },
        { "piece_noaccess", "You don't have access" }, { "msg_toofar", "Too far away" }, { "item_coins", "Coins" },
    };
    public string Localize(string text)
        => Regex.Replace(text ?? "", @"\$(\w+)", m => words.TryGetValue(m.Groups[1].Value, out var w) ? w : m.Groups[1].Value);
}

public static class ZInput
{
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => Input.GetKeyDown(key);
    public static bool GetButtonDown(string name) => name == "Use" && Input.GetKeyDown(KeyCode.E);
}

/// <summary>The player's camera, kept at eye height looking where the player looks.</summary>
public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    private void LateUpdate()
    {
        var p = Player.m_localPlayer;
        if (p == null) return;
        var look = p.GetHoverObject();
        transform.position = p.transform.position + Vector3.up * 1.6f;
        transform.rotation = look != null
            ? Quaternion.LookRotation(look.transform.position + Vector3.up * 0.8f - transform.position)
            : p.transform.rotation;
    }
}

public class Menu
{
    public static bool IsVisible() => false;
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    /// <summary>A day lasts this many seconds; night is its last quarter and first eighth.</summary>
    public static float DayLength = 1200f;
    public static bool IsNight()
    {
        float f = Time.time / DayLength % 1f;
        return f < 0.125f || f > 0.75f;
    }
}

public class Heightmap : MonoBehaviour
{
    // No ground in the stand-in is cultivated off; the mod's patch answers for its own floors.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsCleared(Vector3 worldPos) => false;
}

public class Game : MonoBehaviour
{
    public static Game instance;
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { }
}

public class ZSFX : MonoBehaviour
{
    public float m_vol = 1f;
    private float modifier = 1f;
    public void SetVolumeModifier(float v) => modifier = v;
    public float Volume => m_vol * modifier;
    // The game plays the sound when the effect starts; the stand-in prints it.
    private void Start() => StandIn.Screen.Show("[sound] " + name.Replace("(Clone)", "") + " at " + transform.position + ", volume " + Volume.ToString("0.##"));
}

public class Raven : MonoBehaviour
{
    public bool m_isMunin;
    public GameObject m_visual;
}

public class Tutorial : MonoBehaviour
{
    public static Tutorial instance;
    public GameObject m_ravenPrefab;
}

public static class Utils
{
    public static Camera GetMainCamera() => Camera.main;
}
