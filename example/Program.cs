// A console host for the plug-in: a person builds pieces, looks at them, uses them, presses
// keys, types console commands and lets time pass, one command a line on standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jotunn.Managers;
using UnityEngine;

namespace NorvaDor.Example
{
    /// <summary>
    /// Reads commands from standard input until it ends or a line says quit, echoing each with
    /// "&gt; " and handing it to Run. The world state lives in the game objects and the placed
    /// list, so each command acts on what earlier lines built.
    /// </summary>
    public static class Program
    {
        const string Help = "Commands: pieces | build NAME | placed | look N [PART] | inspect N | use | alt | hold | sit | stand | key K | buttons | click TEXT|#N | rclick TEXT|#N | remove N | type TEXT | console CMD | goto X Z | turn DEG | wait S | coins | help | quit";

        /// <summary>
        /// Everything built so far, in order; the index is the #N that look, inspect and remove
        /// take. Entries are never removed, so numbers stay stable, and a destroyed piece compares
        /// false and is listed as (gone).
        /// </summary>
        static readonly List<GameObject> placed = new List<GameObject>();

        public static void Main(string[] args)
        {
            // An optional first argument sets the starting coins, so an argument of 50 starts the
            // player with 50. It is parsed before the loop, where no catch applies.
            Host.Load(Path.Combine(Path.GetTempPath(), "norvador-example", "config"), coins: args.Length > 0 ? int.Parse(args[0]) : 1000);
            System.Console.WriteLine(Help);
            string line;
            while ((line = System.Console.ReadLine()) != null)
            {
                line = line.Trim();
                // Blank lines and lines starting with # are skipped, so a script fed on standard
                // input can hold its own notes.
                if (line.Length == 0 || line.StartsWith("#")) continue;
                System.Console.WriteLine("> " + line);
                if (line == "quit") break;
                // A failing command, such as a bad number or an index past the end of placed, only
                // prints its message, and the loop goes on with the next line.
                try { Run(line); }
                catch (Exception e) { System.Console.WriteLine("! " + e.Message); }
            }
        }

        static void Run(string line)
        {
            // The verb is the text up to the first space, and rest is everything after it,
            // trimmed: 'look 2 seat' gives the verb look and rest '2 seat'.
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            Player player = Player.m_localPlayer;
            switch (verb)
            {
                case "pieces":
                    foreach (var p in PieceManager.Instance.Pieces)
                        System.Console.WriteLine(p.PiecePrefab.name + "  (" + p.Piece.m_name + ")");
                    break;
                case "build":
                    // Matches either the prefab name or the piece's m_name, taking the first
                    // match.
                    var custom = PieceManager.Instance.Pieces.FirstOrDefault(p => p.PiecePrefab.name == rest || p.Piece.m_name == rest);
                    if (custom == null) { System.Console.WriteLine("No piece named " + rest + "; see 'pieces'."); break; }
                    placed.Add(player.PlacePiece(custom.PiecePrefab));
                    Step();
                    System.Console.WriteLine("Built " + rest + " as #" + (placed.Count - 1) + " at " + placed.Last().transform.position);
                    break;
                case "placed":
                    for (int i = 0; i < placed.Count; i++)
                        System.Console.WriteLine("#" + i + " " + (placed[i] ? placed[i].name + " at " + placed[i].transform.position : "(gone)"));
                    break;
                case "look":
                    var aim = rest.Split(' ');
                    // An index that is not in placed throws, and the loop in Main reports it. With
                    // PART, a name that no child carries, inactive ones included, makes First
                    // throw the same way.
                    var piece = placed[int.Parse(aim[0])];
                    // "look N PART" aims at a named part of the piece, as the crosshair would rest on it.
                    player.SetHoverObject(aim.Length > 1 ? piece.GetComponentsInChildren<Transform>(true).First(t => t.name == aim[1]).gameObject : piece);
                    Step();
                    System.Console.WriteLine(StandIn.HoverHud.Text);
                    break;
                case "inspect":
                    // What the piece's model is made of: parts, meshes and the textures on its materials.
                    var model = placed[int.Parse(rest)];
                    // Counts include inactive children. Parts leave out the root transform, meshes
                    // count only filters that have a mesh, and textures are the distinct main
                    // textures of non-null materials.
                    var renderers = model.GetComponentsInChildren<Renderer>(true);
                    var textures = renderers.SelectMany(r => r.sharedMaterials).Where(m => m != null && m.mainTexture != null)
                        .Select(m => m.mainTexture).Distinct().ToList();
                    System.Console.WriteLine(model.name + ": " + (model.GetComponentsInChildren<Transform>(true).Length - 1) + " parts, "
                        + model.GetComponentsInChildren<MeshFilter>(true).Count(f => f.sharedMesh != null) + " meshes, " + renderers.Length + " renderers, "
                        + textures.Count + " textures" + (textures.Count > 0 ? " (" + string.Join(", ", textures.Select(t => t.width + "x" + t.height)) + ")" : ""));
                    break;
                case "use":
                case "alt":
                case "hold":
                    // The Interactable is looked for from the hovered object up through its
                    // parents; use, alt and hold differ only in the hold and alt flags passed.
                    var target = player.GetHoverObject() ? player.GetHoverObject().GetComponentInParent<Interactable>() : null;
                    if (target == null) { System.Console.WriteLine("Look at something first."); break; }
                    target.Interact(player, verb == "hold", verb == "alt");
                    Step();
                    break;
                case "sit":
                    // The seat is the Chair under the hovered piece whose position is nearest the
                    // hovered part, as Host.SeatNear orders them.
                    var chair = Host.SeatNear(player.GetHoverObject());
                    if (chair == null) { System.Console.WriteLine("No seat on what you look at."); break; }
                    chair.Interact(player, false, false);
                    Step();
                    break;
                case "stand":
                    player.AttachStop();
                    Step();
                    break;
                case "key":
                    // Key names parse without regard to case, so 'key f1' presses KeyCode.F1.
                    StandIn.Keys.Press((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
                    Step();
                    break;
                case "buttons":
                    System.Console.WriteLine(string.Join(" | ", StandIn.Ui.Buttons().Select((b, i) => "#" + i + " " + StandIn.Ui.LabelOf(b))));
                    break;
                case "click":
                case "rclick":
                    System.Console.WriteLine(StandIn.Ui.Click(rest, verb == "rclick") ?? "Clicked.");
                    Step();
                    break;
                case "remove":
                    // As the hammer's remove would: the game asks CheckCanRemovePiece first.
                    bool removed = player.RemovePiece(placed[int.Parse(rest)].GetComponent<Piece>());
                    Step();
                    System.Console.WriteLine(removed ? "Removed #" + rest + "." : "#" + rest + " stays.");
                    break;
                case "type":
                    if (!TextInput.instance.Answer(rest)) System.Console.WriteLine("No prompt is open.");
                    Step();
                    break;
                case "console":
                    // global:: picks the game's Console class; with using System, the plain name
                    // would be ambiguous with System.Console.
                    global::Console.instance.TryRunCommand(rest);
                    Step();
                    break;
                case "goto":
                    // Height is always set to 0: 'goto 4 -2' puts the player at (4, 0, -2).
                    var xz = rest.Split(' ').Select(float.Parse).ToArray();
                    player.transform.position = new Vector3(xz[0], 0f, xz[1]);
                    Step();
                    break;
                case "turn":
                    // Sets an absolute heading in degrees about the vertical axis, not a turn
                    // relative to the current one.
                    player.transform.rotation = Quaternion.Euler(0f, float.Parse(rest), 0f);
                    Step();
                    break;
                case "wait":
                    // Hands the whole span to Frames.Run instead of the single 0.02 step the other
                    // commands take.
                    StandIn.Frames.Run(float.Parse(rest));
                    break;
                case "coins":
                    System.Console.WriteLine(player.GetInventory().CountItems("$item_coins") + " coins in the pack.");
                    break;
                default:
                    System.Console.WriteLine(Help);
                    break;
            }
        }

        static void Step() => StandIn.Frames.Step(0.02f);
    }
}
