// The start: does the Unity player's part. It sets up the Unity stand-in, registers the scenes,
// loads the main scene, runs frames at 60 a second and reads typed commands that stand for what a
// player does.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CreativeSpore.SmartColliders;
using Doozy.Engine;
using Doozy.Engine.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;

public static class Program
{
    const string Help = @"commands:
  call <Type> <Method> [args...]   press a UI button: call a method of the active component of that type
  click <Type> [n]                 click the Button or Toggle on the n-th (0, 1, ...) active object holding that component
  type <Type>.<field> <text>       type into the InputField held in that field (the text after one space)
  toggle <Type>.<field> on|off     switch the Toggle held in that field
  popup <Name> <button>            press a button (0, 1, ...) of the open popup of that name
  view <Name>                      show that view of a canvas again, as the UI graph does on an event
  focus on|off | pause on|off      the app gains or loses focus, is paused or resumed
  add <Type>[,<Type>...]           a new object holding those components, at the local fighter if any
  touch <x> <y> | drag <x> <y> | release   the joystick, in screen pixels
  key <Escape|P|O>                 press a key
  event <Name>                     send a game event, as the UI graph would
  hit                              the local fighter's weapon touches the nearest other fighter
  kill [me|other]                  a fighter falls into the kill zone
  collect                          the local fighter stays in the nearest collectible's trigger
  show                             what the screen holds
  wait <seconds> | quit";

    public static void Main(string[] args)
    {
        string host = Option(args, "--host", "127.0.0.1");
        // A port that is not a number throws here, before anything starts.
        int port = int.Parse(Option(args, "--port", "7350"));
        string data = Option(args, "--data", Path.Combine(Path.GetTempPath(), "fxxker-player"));
        // The value gets "Joystick" appended, so "Dynamic" looks up "DynamicJoystick"; an unknown
        // name throws from First.
        GameScenes.JoystickKind = TypeNamed(Option(args, "--joystick", "Variable") + "Joystick");
        Player.Reset(data);
        GameScenes.Register(host, port);
        Console.WriteLine(Help);

        var lines = new BlockingCollection<string>();
        // Console reads block, so they run on a background thread that does not keep the process
        // alive; the frame loop only polls.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Add(line);
            }
            // End of input becomes quit, so a piped script ends the run.
            lines.Add("quit");
        }) { IsBackground = true }.Start();

        Player.LoadScene(GameScenes.MainScene);
        var clock = Stopwatch.StartNew();
        long frames = 0;
        float waitUntil = 0;
        while (!Player.QuitRequested)
        {
            // While a wait is pending no command is taken, but frames keep running; otherwise
            // several commands can run in one frame.
            while (Time.time >= waitUntil && lines.TryTake(out var line))
            {
                // Runs of spaces count as one separator.
                var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                if (words[0] == "quit")
                {
                    Player.SendApplicationQuit();
                    // Returns at once; the send after the loop covers a quit requested from inside
                    // the game.
                    return;
                }
                if (words[0] == "wait")
                {
                    // "wait 2" at Time.time 5 holds the next commands until 7.
                    waitUntil = Time.time + float.Parse(words[1]);
                    continue;
                }
                // A failing command prints its message and the loop goes on; the inner exception
                // is shown because Invoke wraps the real one.
                try
                {
                    Run(words, line);
                }
                catch (Exception e)
                {
                    Console.WriteLine("! " + (e.InnerException ?? e).Message);
                }
            }
            Player.Frame();
            frames++;
            // Paced by wall clock: frame 120 is due at 2000 ms; when behind, frames run back to
            // back until caught up.
            long ahead = frames * 1000 / 60 - clock.ElapsedMilliseconds;
            if (ahead > 0)
            {
                Thread.Sleep((int)ahead);
            }
        }
        Player.SendApplicationQuit();
    }

    static void Run(string[] words, string line)
    {
        switch (words[0])
        {
            case "call":
                var target = Find(words[1]);
                // Takes the first method of that name that has at least as many parameters as
                // given words and defaults for the rest.
                var method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .First(m => m.Name == words[2] && m.GetParameters().Length >= words.Length - 3
                        && m.GetParameters().Skip(words.Length - 3).All(p => p.HasDefaultValue));
                var parameters = method.GetParameters();
                // Words convert by parameter type: enums by name, string[] split on commas, the
                // rest through Convert.ChangeType; parameters left out take their defaults.
                method.Invoke(target, parameters.Select((p, i) => i + 3 < words.Length
                    ? (p.ParameterType.IsEnum ? Enum.Parse(p.ParameterType, words[i + 3])
                        : p.ParameterType == typeof(string[]) ? words[i + 3].Split(',') : Convert.ChangeType(words[i + 3], p.ParameterType))
                    : p.DefaultValue).ToArray());
                break;
            case "click":
                // Matches the exact short type name among active objects; n counts from 0 and
                // ElementAt throws past the end.
                var holder = UnityEngine.Object.FindObjectsOfType<Component>().Where(c => c.GetType().Name == words[1])
                    .ElementAt(words.Length > 2 ? int.Parse(words[2]) : 0);
                ((IPointerClickHandler)holder.GetComponentInChildren<Selectable>()).OnPointerClick(new PointerEventData());
                break;
            case "type":
                // The text starts one character after the first occurrence of <Type>.<field>, so
                // inner spaces survive; with nothing after it the field is emptied.
                int textAt = line.IndexOf(words[1]) + words[1].Length + 1;
                ((InputField)Field(words[1])).text = textAt < line.Length ? line.Substring(textAt) : "";
                break;
            case "toggle":
                ((Toggle)Field(words[1])).isOn = words[2] == "on";
                break;
            case "popup":
                // Takes the last open popup of that name in VisiblePopups.
                UIPopup.VisiblePopups.Last(p => p.PopupName == words[1]).Data.Buttons[int.Parse(words[2])].ExecuteClick();
                break;
            case "view":
                // Switching off then on runs the view's OnDisable and OnEnable again.
                var view = Player.SceneObjects.First(g => g.name == words[1] && g.transform.parent?.name == "Canvas");
                view.SetActive(false);
                view.SetActive(true);
                break;
            case "focus":
            case "pause":
                Player.SendApplicationMessage(words[0] == "focus" ? "OnApplicationFocus" : "OnApplicationPause", words[1] == "on");
                break;
            case "touch":
            case "drag":
            case "release":
                // Without coordinates, as with release, the position is (0, 0).
                var pointer = new PointerEventData { position = words.Length > 2 ? new Vector2(float.Parse(words[1]), float.Parse(words[2])) : Vector2.zero };
                // Every Joystick on that object gets the event, so the --joystick kind and the
                // VariableJoystick move together.
                foreach (var joystick in UnityEngine.Object.FindObjectOfType<Joystick>().GetComponents<Joystick>())
                {
                    if (words[0] == "touch") joystick.OnPointerDown(pointer);
                    else if (words[0] == "drag") joystick.OnDrag(pointer);
                    else joystick.OnPointerUp(pointer);
                }
                break;
            case "key":
                Player.PressKey(Enum.Parse<KeyCode>(words[1]));
                break;
            case "event":
                GameEventMessage.SendEvent(words[1]);
                break;
            case "hit":
                var me = LocalFighter();
                var other = NearestOther(me);
                // Both sides receive OnCollisionEnter2D, each with the other's collider.
                me.fxxker.weapon.SendMessage("OnCollisionEnter2D", new Collision2D(other.GetComponent<Collider2D>()));
                other.SendMessage("OnCollisionEnter2D", new Collision2D(me.fxxker.weapon.GetComponent<Collider2D>()));
                break;
            case "kill":
                var mine = LocalFighter();
                var victim = words.Length > 1 && words[1] == "other" ? NearestOther(mine) : mine;
                // With no other fighter, NearestOther throws before anything is sent.
                UnityEngine.Object.FindObjectOfType<FxxkerKillZone>().SendMessage("OnTriggerEnter2D", victim.GetComponent<Collider2D>());
                break;
            case "add":
                // The object is named after the whole argument, commas included.
                var added = new GameObject(words[1]);
                foreach (var name in words[1].Split(','))
                {
                    added.AddComponent(TypeNamed(name));
                }
                // With no local fighter the object stays at the origin.
                var fighter = UnityEngine.Object.FindObjectsOfType<NakamaFxxker>().FirstOrDefault(f => f.unit.isOwner);
                if (fighter != null)
                {
                    added.transform.position = fighter.transform.position;
                }
                break;
            case "collect":
                var collector = LocalFighter();
                var collectible = Nearest(UnityEngine.Object.FindObjectsOfType<CollectibleBehaviour>(), collector);
                // A stay is sent, not an enter, with only otherCollider set.
                collectible.SendMessage("OnSmartTriggerStay2D", new SmartContactPoint { otherCollider = collector.GetComponent<Collider2D>() });
                break;
            case "show":
                Show();
                break;
            default:
                Console.WriteLine(Help);
                break;
        }
    }

    /// <summary>
    /// The texts of every active Text and TextMeshPro, then the open popups.
    /// </summary>
    static void Show()
    {
        foreach (var go in Player.SceneObjects.Where(g => g.activeInHierarchy))
        {
            // The first text found among Text, TMP_Text and InputField is the one shown.
            var text = go.GetComponent<Text>()?.text ?? go.GetComponent<TMP_Text>()?.text ?? go.GetComponent<InputField>()?.text;
            // Empty texts are skipped, as are objects whose first Behaviour is disabled; an object
            // with no Behaviour counts as enabled.
            if (!string.IsNullOrEmpty(text) && (go.GetComponent<Behaviour>()?.enabled ?? true))
            {
                Console.WriteLine("  " + PathOf(go.transform) + ": " + text);
            }
        }
        foreach (var popup in UIPopup.VisiblePopups)
        {
            Console.WriteLine("  [popup " + popup.PopupName + "]");
        }
    }

    /// <summary>
    /// Builds the path from the root down, such as "Canvas/Lobby/GoldText".
    /// </summary>
    static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

    static Component Find(string typeName)
    {
        // FindObjectOfType returns null when no active object has that type; the ?? turns that
        // into a readable error.
        return (Component)UnityEngine.Object.FindObjectOfType(TypeNamed(typeName)) ?? throw new Exception("no active " + typeName);
    }

    /// <summary>
    /// Built once, from the assemblies this program references; types of the program's own assembly
    /// are not included.
    /// </summary>
    static readonly Type[] componentTypes = typeof(Program).Assembly.GetReferencedAssemblies().Select(Assembly.Load)
        .SelectMany(a => a.GetTypes()).Where(t => typeof(Component).IsAssignableFrom(t)).ToArray();

    // A component type by its full or short name.
    static Type TypeNamed(string name) => componentTypes.First(t => t.FullName == name || t.Name == name);

    static object Field(string typeAndField)
    {
        var parts = typeAndField.Split('.');
        var target = Find(parts[0]);
        // Only public fields are found; a missing one makes GetValue throw.
        return target.GetType().GetField(parts[1]).GetValue(target);
    }

    static NakamaFxxker LocalFighter() =>
        UnityEngine.Object.FindObjectsOfType<NakamaFxxker>().First(f => f.unit.isOwner);

    static NakamaFxxker NearestOther(NakamaFxxker me) =>
        Nearest(UnityEngine.Object.FindObjectsOfType<NakamaFxxker>().Where(f => f != me), me);

    /// <summary>
    /// OrderBy is stable, so ties keep their input order; empty input throws.
    /// </summary>
    static T Nearest<T>(IEnumerable<T> candidates, Component to) where T : Component =>
        candidates.OrderBy(c => Vector3.Distance(c.transform.position, to.transform.position)).First();

    static string Option(string[] args, string name, string fallback)
    {
        int i = Array.IndexOf(args, name);
        // A flag given last, with no value after it, also falls back.
        return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
    }
}
