// The typed lines of the start (GUIDE.md "The start"): each runs one command, then a frame (tests feed the same lines).
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Each typed line becomes a simulated input or a query. Most lookups go through Find, which
/// matches by name, path suffix, index or label. "screen" prints the shown hierarchy through Render
/// and State.
/// </summary>
public static class Commands
{
    // Registers the scenes and shows the start screen (its first frame).
    public static void Start()
    {
        Scenes.Register();
        SceneManager.LoadScene(Scenes.Startscreen);
        EngineLoop.RunFrame();
    }

    /// <summary>
    /// The line splits at its first space, so "slide Volume 0.5" gives command "slide" and rest
    /// "Volume 0.5", and a line without a space gets an empty rest. "frames" and unknown commands
    /// return before the single trailing frame; every other case falls through to it, including
    /// those that only print a failure.
    /// </summary>
    public static void Run(string line)
    {
        int space = line.IndexOf(' ');
        string command = space < 0 ? line : line.Substring(0, space);
        string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
        switch (command)
        {
            case "frames":
                // A missing or non-numeric count, as in a bare "frames", makes int.Parse throw.
                EngineLoop.RunFrames(int.Parse(rest));
                return;
            case "press":
                Press(rest);
                break;
            case "type":
                // Without focus the message is printed and the null-conditional call below does
                // nothing; the frame still runs.
                if (TMP_InputField.Focused == null)
                {
                    Console.WriteLine("(no input field has focus)");
                }
                TMP_InputField.Focused?.SimulateType(rest);
                break;
            case "key":
                Report(InputHost.PressKey(rest), "no key " + rest);
                break;
            case "hold":
            case "release":
                // hold passes true and release false, so a held key stays down across later frames
                // until released.
                Report(InputHost.SetKey(rest, command == "hold"), "no key " + rest);
                break;
            case "gamepad":
                // Any argument other than "off", including none, connects a gamepad.
                if (rest == "off")
                {
                    InputHost.DisconnectGamepad();
                }
                else
                {
                    InputHost.ConnectGamepad();
                }
                break;
            case "stick":
                Stick(rest);
                break;
            case "slide":
                Slide(rest);
                break;
            case "action":
                Report(InputHost.TriggerAction(rest), "no action " + rest);
                break;
            case "point":
            case "click":
                // point and click share the world-to-screen conversion; only the mouse call
                // differs.
                Vector2 point = ScreenPoint(rest);
                if (command == "point")
                {
                    InputHost.MoveMouse(point);
                }
                else
                {
                    InputHost.ClickMouse(point);
                }
                break;
            case "hover":
                Hover(rest);
                break;
            case "link":
                ClickLink(rest);
                break;
            case "console":
                // Both checks are needed before Type, since a scene may give no SceneReferences or
                // no console.
                if (Game.SceneReferences == null || Game.SceneReferences.Console == null)
                {
                    Console.WriteLine("(no console in this scene)");
                    break;
                }
                Game.SceneReferences.Console.Type(rest);
                break;
            case "screen":
                Console.Write(RenderScreen());
                break;
            default:
                Console.WriteLine("(unknown command; known: frames, press, type, key, hold, release, action, point, click, slide, gamepad, stick, hover, link, console, screen)");
                return;
        }
        // One frame after each handled command lets the game react before the next line.
        EngineLoop.RunFrame();
    }

    /// <summary>
    /// The failure text is printed in parentheses only when ok is false.
    /// </summary>
    private static void Report(bool ok, string failure)
    {
        if (!ok)
        {
            Console.WriteLine("(" + failure + ")");
        }
    }

    // A click on the active, interactable selectable named NAME (or whose hierarchy path ends with NAME).
    private static void Press(string name)
    {
        Find<Selectable>(name)?.SimulateClick();
    }

    // The active (a selectable also interactable) T named NAME (or whose hierarchy path ends with NAME); among several of
    // that name, NAME#N picks the N-th, NAME "LABEL" the one showing LABEL (in itself, else beside it under its parent).
    private static T Find<T>(string target) where T : Component
    {
        // The label is everything from the first quote, with quotes trimmed off both ends: `Button
        // "Start"` gives label Start and target Button.
        string label = null;
        int quote = target.IndexOf('"');
        if (quote >= 0)
        {
            label = target.Substring(quote).Trim('"');
            target = target.Substring(0, quote).Trim();
        }
        // hash > 0 needs a name before the '#', so "Item#2" asks for the second match and strips
        // the suffix.
        int hash = target.LastIndexOf('#');
        int position = 1;
        if (hash > 0 && int.TryParse(target.Substring(hash + 1), out position))
        {
            target = target.Substring(0, hash);
        }
        // Selectables must be active, enabled and interactable; other components need only be
        // active in the hierarchy. A name matches exactly or as a suffix after a slash, so
        // "Panel/Back" finds the Back under Panel. The N-th counts in FindObjectsOfType's order.
        T[] named = UnityEngine.Object.FindObjectsOfType<T>()
            .Where(s => (s is Selectable selectable ? selectable.isActiveAndEnabled && selectable.IsInteractable() : s.gameObject.activeInHierarchy)
                        && (s.name == target || Path(s.transform).EndsWith("/" + target))).ToArray();
        if (label != null)
        {
            T[] showing = named.Where(s => Shows(s.transform, label)).ToArray();
            // Matches whose own subtree shows the label come first; only if there are none,
            // matches whose parent's subtree shows it (a label beside them).
            named = showing.Length > 0 ? showing : named.Where(s => Shows(s.transform.parent, label)).ToArray();
        }
        // Positions are 1-based. Out of range, a message is printed and null returned, which every
        // caller skips.
        if (named.Length < position || position < 1)
        {
            Console.WriteLine("(nothing named " + target + (label != null ? " showing \"" + label + "\"" : "") + (hash > 0 ? " at #" + position : "") + ")");
            return null;
        }
        return named[position - 1];
    }

    /// <summary>
    /// Text must equal the label exactly, in TMP or legacy Text anywhere under t. A null t, as for
    /// a root's parent, shows nothing.
    /// </summary>
    private static bool Shows(Transform t, string label) =>
        t != null && (t.GetComponentsInChildren<TMP_Text>().Any(x => x.text == label) || t.GetComponentsInChildren<Text>().Any(x => x.text == label));

    // A slider dragged to VALUE: slide NAME VALUE (NAME as for press).
    private static void Slide(string args)
    {
        // The last space separates the value, so the name part may itself hold spaces or a label:
        // `slide Volume "Music" 0.8`.
        int space = args.LastIndexOf(' ');
        Slider slider = Find<Slider>(args.Substring(0, space));
        if (slider != null)
        {
            // The value is parsed with the invariant culture, so "0.5" reads the same whatever the
            // machine's locale.
            slider.value = float.Parse(args.Substring(space + 1), CultureInfo.InvariantCulture);
        }
    }

    // A gamepad stick held at X Y: stick NAME X Y (leftStick, rightStick or dpad); stick NAME 0 0 lets it go.
    private static void Stick(string args)
    {
        // parts[0] is the stick and parts[1] and parts[2] are X and Y, e.g. "leftStick 0 -1".
        string[] parts = args.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        Vector2 value = new Vector2(float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture));
        Report(InputHost.MoveStick(parts[0], value), "no gamepad stick " + parts[0]);
    }

    // The mouse rests on the active UI element named NAME (as for press).
    private static void Hover(string name)
    {
        Transform target = Find<Transform>(name);
        if (target != null)
        {
            // The second argument is where ClickLink passes a link index; here it is -1.
            PointerHost.PointAt(target.gameObject, -1);
        }
    }

    // "link TEXT LINK": a click on the link (by its text or id) of the first active text named TEXT (or path suffix) that has it.
    private static void ClickLink(string args)
    {
        // The name ends at the first space and the rest is the link, so a link's text may hold
        // spaces but the name may not.
        int space = args.IndexOf(' ');
        string name = space < 0 ? args : args.Substring(0, space);
        string link = space < 0 ? "" : args.Substring(space + 1).Trim();
        foreach (TMP_Text text in UnityEngine.Object.FindObjectsOfType<TMP_Text>())
        {
            // linkInfo holds the links TMP parsed from the text; a link matches by its trimmed
            // text or its id.
            int index = Array.FindIndex(text.textInfo.linkInfo, l => l.GetLinkText().Trim() == link || l.GetLinkID() == link);
            if (text.isActiveAndEnabled && index >= 0 && (text.name == name || Path(text.transform).EndsWith("/" + name)))
            {
                // The pointer is set on the text at that link's index before the click, so the
                // click lands on the link.
                PointerHost.PointAt(text.gameObject, index);
                ExecuteEvents.SimulateClick(text.gameObject);
                return;
            }
        }
        // This is reached only when no active text with that name holds the link.
        Console.WriteLine("(no link " + link + " in a text named " + name + ")");
    }

    // The screen point where the camera showing the view sees world position (X, 0, Y): in the world view the world
    // map's camera (the main camera is off), else the main camera.
    private static Vector2 ScreenPoint(string args)
    {
        string[] parts = args.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // The command's Y becomes world z at height 0, so "point 3 -2" aims at (3, 0, -2), the
        // same pair that the screen's [map X Z] entries print.
        Vector3 world = new Vector3(float.Parse(parts[0], CultureInfo.InvariantCulture), 0f, float.Parse(parts[1], CultureInfo.InvariantCulture));
        // The start screen builds its Game without SceneReferences, so the main camera is used
        // there.
        bool worldView = Game.SceneReferences != null && Game.SceneReferences.WorldMapCamera.isActiveAndEnabled;
        Vector3 screen = (worldView ? Game.SceneReferences.WorldMapCamera : Camera.main).WorldToScreenPoint(world);
        // The depth in screen.z is dropped; the mouse needs only x and y.
        return new Vector2(screen.x, screen.y);
    }

    /// <summary>
    /// Names joined from the root down, e.g. "Canvas/Panel/Back", with no leading slash.
    /// </summary>
    private static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;

    // The visible objects' texts and controls, indented by hierarchy (objects without either are left out).
    public static string RenderScreen()
    {
        StringBuilder text = new StringBuilder();
        // Roots are gathered afresh on each call, in FindObjectsOfType's order.
        foreach (GameObject root in SceneRoots())
        {
            Render(root.transform, 0, text);
        }
        return text.ToString();
    }

    /// <summary>
    /// FindObjectsOfType skips inactive objects by default, so inactive roots never appear.
    /// </summary>
    private static GameObject[] SceneRoots() =>
        UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).Select(t => t.gameObject).ToArray();

    private static bool Render(Transform t, int depth, StringBuilder text)
    {
        CanvasGroup group = t.GetComponent<CanvasGroup>();
        // Inactivity, zero scale or a fully transparent CanvasGroup prunes the whole subtree.
        if (!t.gameObject.activeInHierarchy || t.localScale == Vector3.zero || (group != null && group.alpha == 0f))
        {
            return false;
        }
        string state = State(t.gameObject);
        // Children render into their own buffer first, so the parent's line can be written ahead
        // of them, and only when something is shown.
        StringBuilder children = new StringBuilder();
        bool any = false;
        foreach (Transform child in t)
        {
            any |= Render(child, depth + 1, children);
        }
        // An object with no state and no shown descendants is left out, so empty containers
        // vanish.
        if (state.Length == 0 && !any)
        {
            return false;
        }
        // Two spaces per level: depth 2 indents by four.
        text.Append(new string(' ', depth * 2)).Append(t.name).Append(state).Append('\n').Append(children);
        return true;
    }

    private static string State(GameObject go)
    {
        StringBuilder state = new StringBuilder();
        foreach (Component c in go.GetComponents<Component>())
        {
            // Disabled behaviours are skipped. Components that are not behaviours, such as
            // Transform, pass on and match no case.
            if (c is Behaviour b && !b.isActiveAndEnabled)
            {
                continue;
            }
            switch (c)
            {
                // Newlines are escaped so each object stays on one output line.
                case TMP_Text tmp when !string.IsNullOrEmpty(tmp.text):
                    state.Append(" \"").Append(tmp.text.Replace("\n", "\\n")).Append('"');
                    break;
                case Text label when !string.IsNullOrEmpty(label.text):
                    state.Append(" \"").Append(label.text.Replace("\n", "\\n")).Append('"');
                    break;
                case TMP_InputField input:
                    state.Append(" [input \"").Append(input.text).Append('"').Append(input.isFocused ? ", focused" : "").Append(Interactable(input)).Append(']');
                    break;
                case Toggle toggle:
                    state.Append(" [toggle ").Append(toggle.isOn ? "on" : "off").Append(Interactable(toggle)).Append(']');
                    break;
                case Slider slider:
                    state.Append(" [slider ").Append(slider.value.ToString(CultureInfo.InvariantCulture)).Append(Interactable(slider)).Append(']');
                    break;
                case WorldMapModel model when Game.SceneReferences != null && Game.Data.World != null && Game.SceneReferences.WorldMapCamera.isActiveAndEnabled
                                              && (model.IsInVisibleList || model == Game.Data.World.WorldMap.PlayerModel):
                    // In the world view, where the Onbu and the locations in its view are on the map (to click them)
                    state.Append(" [map ").Append(model.transform.position.x.ToString("F2", CultureInfo.InvariantCulture))
                        .Append(' ').Append(model.transform.position.z.ToString("F2", CultureInfo.InvariantCulture)).Append(']');
                    break;
                case UnityEngine.UI.Extensions.UILineRenderer line:
                    state.Append(" [line]");
                    break;
                // The first matching case wins, so toggles, sliders and input fields never get
                // here. The plain Selectable and scrollbars are left out; other subclasses print
                // their type name, e.g. " [ExposedButton]".
                case Selectable selectable when selectable.GetType() != typeof(Selectable) && !(selectable is Scrollbar):
                    state.Append(" [").Append(selectable.GetType().Name).Append(Interactable(selectable)).Append(']');
                    break;
            }
        }
        return state.ToString();
    }

    /// <summary>
    /// The suffixes go inside the brackets: a disabled control that is currently selected gets ",
    /// disabled, selected".
    /// </summary>
    private static string Interactable(Selectable s) =>
        (s.IsInteractable() ? "" : ", disabled") + (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == s.gameObject ? ", selected" : "");
}
