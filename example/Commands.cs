// The host's part: turns typed commands into the player's frames, pointer and keys, and shows what
// a screen would show of an object.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs one typed command a line: tap, drag, key, wait, show and quit.
/// </summary>
public class Commands
{
    private const int DragFrames = 6;

    private readonly TextWriter output;

    public Commands(TextWriter output)
    {
        this.output = output;
    }

    /// <summary>
    /// Runs the line; false for quit.
    /// </summary>
    public bool Run(string line)
    {
        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return true;
        }

        switch (words[0])
        {
            case "quit":
                return false;
            case "wait":
                Player.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                break;
            case "key":
                Player.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                Player.Frame();
                break;
            case "tap":
            case "drag":
            case "show":
                GameObject target = words.Length > 1 ? Find(words[1]) : null;
                if (target == null)
                {
                    output.WriteLine("Nothing at " + (words.Length > 1 ? words[1] : "(no path)"));
                }
                else if (words[0] == "show")
                {
                    Show(target);
                }
                else if (words[0] == "tap")
                {
                    Tap(target);
                }
                else
                {
                    Drag(target, float.Parse(words[2], CultureInfo.InvariantCulture), float.Parse(words[3], CultureInfo.InvariantCulture));
                }
                break;
            default:
                output.WriteLine("Unknown command: " + words[0] + " (tap, drag, key, wait, show, quit)");
                break;
        }

        return true;
    }

    /// <summary>
    /// The object at a path of names from its root, active or not.
    /// </summary>
    public static GameObject Find(string path)
    {
        string[] names = path.Trim('/').Split('/');
        foreach (GameObject root in Player.Roots.Where(x => x.name == names[0]))
        {
            Transform current = root.transform;
            for (int i = 1; i < names.Length && current != null; i++)
            {
                current = current.FindChild(names[i]);
            }

            if (current != null)
            {
                return current.gameObject;
            }
        }

        return null;
    }

    /// <summary>
    /// Where the camera that draws the object sees its centre: of the enabled cameras whose culling
    /// mask holds its layer, the one with the highest depth.
    /// </summary>
    public static Vector3? ScreenPoint(GameObject target)
    {
        Camera camera = UnityEngine.Object.FindObjectsOfType<Camera>()
            .Where(x => x.enabled && (x.cullingMask & (1 << target.layer)) != 0)
            .OrderByDescending(x => x.depth).FirstOrDefault();
        if (camera == null)
        {
            return null;
        }

        Vector3 point = camera.WorldToScreenPoint(target.transform.position);
        return new Vector3(point.x, point.y, 0f);
    }

    /// <summary>
    /// A press and, on the next frame, a release on the object; a UI button is clicked instead.
    /// </summary>
    private void Tap(GameObject target)
    {
        var button = target.GetComponent<UnityEngine.UI.Button>();
        if (button != null)
        {
            if (target.activeInHierarchy && button.interactable)
            {
                button.onClick.Invoke();
            }
            else
            {
                output.WriteLine(target.name + " is not clickable now");
            }

            return;
        }

        Drag(target, 0f, 0f, 0);
    }

    /// <summary>
    /// A press on the object, a move of dx, dy screen pixels over that many frames, and a release.
    /// </summary>
    private void Drag(GameObject target, float dx, float dy, int moveFrames = DragFrames)
    {
        Vector3? point = ScreenPoint(target);
        if (point == null)
        {
            output.WriteLine("No enabled camera draws " + target.name);
            return;
        }

        Player.SetPointer(point.Value, true);
        Player.Frame();
        for (int i = 1; i <= moveFrames; i++)
        {
            Player.SetPointer(point.Value + new Vector3(dx, dy, 0f) * i / moveFrames, true);
            Player.Frame();
        }

        Player.SetPointer(point.Value + new Vector3(dx, dy, 0f), false);
        Player.Frame();
    }

    /// <summary>
    /// Prints what a screen would show of the object.
    /// </summary>
    private void Show(GameObject target)
    {
        Transform transform = target.transform;
        output.WriteLine("{0}: {1}, position {2}, local {3}, angles {4}", target.name,
            target.activeInHierarchy ? "active" : target.activeSelf ? "active but under an inactive parent" : "inactive",
            transform.position, transform.localPosition, transform.localEulerAngles);

        foreach (Renderer renderer in target.GetComponents<Renderer>())
        {
            output.WriteLine("  {0} {1}", renderer.GetType().Name, renderer.enabled ? "enabled" : "disabled");
            foreach (Material material in renderer.materials)
            {
                output.WriteLine("    {0}: {1}", material.name, string.Join(", ", material.Properties.Select(x => x.Key + " = " + Describe(x.Value))));
            }
        }

        foreach (Text text in target.GetComponentsInChildren<Text>(true))
        {
            output.WriteLine("  Text \"{0}\"", text.text);
        }

        foreach (var button in target.GetComponents<UnityEngine.UI.Button>())
        {
            output.WriteLine("  Button {0}", button.interactable ? "interactable" : "not interactable");
        }

        foreach (AudioSource source in target.GetComponentsInChildren<AudioSource>(true))
        {
            output.WriteLine("  {0}: {1} {2}, volume {3:0.00}, one-shots [{4}]", source.name,
                source.isPlaying ? "playing" : "not playing", source.clip != null ? source.clip.name : "no clip",
                source.volume, string.Join(", ", source.OneShots.Select(x => x.name)));
        }
    }

    private static string Describe(object value)
    {
        var texture = value as Texture;
        if (!ReferenceEquals(value, null) && value is Texture)
        {
            return texture ? texture.GetType().Name + " " + texture.name : "destroyed texture";
        }

        return value == null ? "none" : Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
