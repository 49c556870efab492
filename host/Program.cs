// The start: does Unity's part (loads the first scene, runs frames) and reads the player's commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host
{
    /// <summary>
    /// Reads the arguments in order: "--seed N" seeds Unity's random generator, and any other
    /// argument is taken as the scene name, so the last one wins. With no scene argument the home
    /// scene loads. After one second of frames it reads commands until "quit", end of input or
    /// Engine.Quit. Each reply is printed, and an exception is printed as "error: ..." instead of
    /// ending the loop. The method returns 0.
    /// </summary>
    public static int Main(string[] args)
    {
        string scene = null;
        realTime = true;
        for (int i = 0; i < args.Length; i++) {
            if (args[i] == "--seed") UnityEngine.Random.InitState(int.Parse(args[++i]));
            else scene = args[i];
        }
        SceneManager.LoadScene(scene ?? AppModel.HomeScene);
        // realTime is already on at this point, so this first second also sleeps in real time and
        // gives the scene's web requests time to reply before the first command.
        Frames(1f);
        Console.WriteLine("Commands: click NAME | tap STACK[:i] | drag STACK[:i] TARGET | type NAME TEXT | slide NAME VALUE | wait SECONDS | show | quit");
        string line;
        while (!Engine.Quit && (line = Console.ReadLine()) != null) {
            if (line.Trim() == "quit") break;
            if (line.Trim().Length == 0) continue;
            try {
                Console.WriteLine(Command(line));
            } catch (Exception e) {
                Console.WriteLine("error: " + e.Message);
            }
        }
        return 0;
    }

    public static string Command(string line)
    {
        // Splits into at most three words, so the last word keeps its spaces. For example, "type
        // Name Ann Lee" gives ["type", "Name", "Ann Lee"]. A missing word throws, and Main prints
        // that as an error.
        string[] w = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        switch (w[0]) {
        case "click": {
            // Find prefers an active object that has a Button, so a label sharing the button's
            // name doesn't hide it.
            Button b = Find(w[1])?.GetComponent<Button>();
            if (b == null || !b.enabled) return "no active button " + w[1];
            if (!b.IsInteractable()) return w[1] + " is not interactable";
            // The click goes straight to the button with an empty event and no hit test, so an
            // object lying over the button doesn't block it.
            b.OnPointerClick(new PointerEventData(null));
            break;
        }
        case "tap": {
            GameObject card = Card(w[1]);
            // Places and presses the simulated mouse on the card before its handlers run, so code
            // that reads Input sees the pointer there. The press is released after the click.
            Pointer(card.transform.position, true);
            foreach (IPointerDownHandler h in card.GetComponents<IPointerDownHandler>()) h.OnPointerDown(new PointerEventData(null));
            foreach (IPointerClickHandler h in card.GetComponents<IPointerClickHandler>()) h.OnPointerClick(new PointerEventData(null));
            Input.simulatedMouseDown = false;
            break;
        }
        case "drag": {
            // A stack name (optionally with ":i") drags that stack's card. Any other name drags
            // the named object itself.
            GameObject from = Stack(w[1]) != null ? Card(w[1]) : Find(w[1]);
            Vector3 to = Target(w[2]);
            Pointer(from.transform.position, true);
            foreach (IBeginDragHandler h in from.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(new PointerEventData(null));
            // Lets 0.4 simulated seconds pass with the pointer still on the start before it jumps
            // to the target.
            Engine.Run(0.4f);
            Pointer(to, true);
            foreach (IDragHandler h in from.GetComponents<IDragHandler>()) h.OnDrag(new PointerEventData(null));
            Engine.Step();
            Engine.Step(); // the finger rests on the target a frame before it lifts (a drop aims by the last frame's motion)
            foreach (IEndDragHandler h in from.GetComponents<IEndDragHandler>()) h.OnEndDrag(new PointerEventData(null));
            Input.simulatedMouseDown = false;
            break;
        }
        case "type": {
            TMP_InputField f = Find(w[1])?.GetComponent<TMP_InputField>();
            if (f == null) return "no input field " + w[1];
            // With no text word, the field is cleared.
            f.text = w.Length > 2 ? w[2] : "";
            break;
        }
        case "slide": {
            Slider s = Find(w[1])?.GetComponent<Slider>();
            if (s == null) return "no slider " + w[1];
            // The invariant culture makes "0.5" parse the same on every machine locale.
            s.value = float.Parse(w[2], CultureInfo.InvariantCulture);
            break;
        }
        case "wait":
            // Returns without the extra second that acting commands run, and gives an empty reply
            // if the game quit during the wait.
            Frames(float.Parse(w[1], CultureInfo.InvariantCulture));
            return Engine.Quit ? "" : "ok";
        case "show":
            return Show();
        default:
            return "unknown command " + w[0];
        }
        // Each acting command is followed by one simulated second, so its animations have settled
        // by the time "ok" prints.
        Engine.Run(1f);
        return "ok";
    }

    // Web requests take real time, frames simulated time: in the player's host (not in tests) the first second of
    // the start and of each `wait` also passes in real time, so that replies can arrive.
    static bool realTime;

    static void Frames(float seconds)
    {
        // The 1e-4 slack stops float rounding in t from adding one frame past the asked time. Only
        // frames starting in the first second sleep, and stepping stops early on quit.
        for (float t = 0; t < seconds - 1e-4f && !Engine.Quit; t += Engine.FrameStep) {
            Engine.Step();
            if (realTime && t < 1f) Thread.Sleep((int)(Engine.FrameStep * 1000));
        }
    }

    static void Pointer(Vector3 world, bool down)
    {
        // Converts the world point to screen pixels through the main camera, as a real mouse
        // position would be.
        Input.simulatedMousePosition = RectTransformUtility.WorldToScreenPoint(Camera.main, world);
        Input.simulatedMouseDown = down;
    }

    static GameObject Find(string name)
    {
        // Makes two passes: first an active object with a Button, then any active object with the
        // name. Inactive objects are never returned, and the result is null when nothing matches.
        return Engine.AllObjects.FirstOrDefault(g => g.name == name && g.activeInHierarchy && g.GetComponent<Button>() != null)
            ?? Engine.AllObjects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
    }

    static CardStack Stack(string spec)
    {
        // Only the part before ':' names the stack. The result is null if the object is missing or
        // has no CardStack.
        return Find(spec.Split(':')[0])?.GetComponent<CardStack>();
    }

    static GameObject Card(string spec)
    {
        CardStack s = Stack(spec) ?? throw new Exception("no stack " + spec);
        string[] p = spec.Split(':');
        // With no index the top (last) card is used, for example "hand" gives cards[Count-1] and
        // "hand:0" the bottom card. An empty stack always throws.
        int i = p.Length > 1 ? int.Parse(p[1]) : s.cards.Count - 1;
        if (i < 0 || i >= s.cards.Count) throw new Exception(p[0] + " has no card " + i);
        return s.cards[i].gameObject;
    }

    static Vector3 Target(string spec)
    {
        string[] xy = spec.Split(',');
        // "x,y" is a world point with z 0, for example "1.5,-2" gives (1.5, -2, 0).
        if (xy.Length == 2) return new Vector3(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture), 0);
        CardStack s = Stack(spec);
        // A stack with cards aims at its top card. An empty stack falls through to its own
        // object's position.
        if (s != null && s.cards.Count > 0) return s.cards[s.cards.Count - 1].transform.position;
        GameObject g = Find(spec) ?? throw new Exception("no target " + spec);
        return g.transform.position;
    }

    public static string Show()
    {
        StringBuilder sb = new StringBuilder();
        // Walks the active objects in Engine.AllObjects order. It lists enabled stacks (face-down
        // cards as "##"), visible text, playing sounds, page dots ("*" where the dot's color
        // equals activePageColor) and usable buttons in brackets.
        foreach (GameObject g in Engine.AllObjects.Where(g => g.activeInHierarchy)) {
            CardStack s = g.GetComponent<CardStack>();
            if (s != null && s.enabled) {
                sb.Append(g.name).Append(':');
                foreach (PlayingCard c in s.cards) sb.Append(' ').Append(c.faceUp ? c.model.ToString() + c.model.SuitString() : "##");
                sb.AppendLine();
            }
            string text = g.GetComponent<Text>()?.text ?? g.GetComponent<TMP_Text>()?.text;
            // Text is tried before TMP_Text here as on the line above, so gr is the component the
            // text came from.
            Graphic gr = (Graphic)g.GetComponent<Text>() ?? g.GetComponent<TMP_Text>();
            // Newlines become spaces so each label stays on one output line.
            if (!string.IsNullOrEmpty(text) && gr.enabled && Alpha(g) > 0.01f) sb.AppendLine(g.name + ": " + text.Replace('\n', ' '));
            AudioSource a = g.GetComponent<AudioSource>();
            if (a != null && a.isPlaying) sb.AppendLine("(sound " + g.name + " playing, volume " + a.volume.ToString("0.00", CultureInfo.InvariantCulture) + ")");
            PageControl pc = g.GetComponent<PageControl>();
            if (pc != null) sb.AppendLine(g.name + ": " + string.Concat(pc.GetComponentsInChildren<Image>().Select(i => i.color.Equals(pc.activePageColor) ? "*" : "o")));
            Button b = g.GetComponent<Button>();
            if (b != null && b.enabled && b.interactable && Alpha(g) > 0.01f) sb.AppendLine("[" + g.name + "]");
        }
        return sb.ToString().TrimEnd();
    }

    /// <summary>
    /// Multiplies every CanvasGroup alpha up the parent chain by the object's own Graphic alpha.
    /// For example, a group at 0.5 over an image at 0.5 gives 0.25. A zero x scale anywhere on the
    /// chain returns 0 at once.
    /// </summary>
    static float Alpha(GameObject g)
    {
        float a = 1f;
        for (Transform t = g.transform; t != null; t = t.parent) {
            if (t.localScale.x == 0) return 0;
            CanvasGroup cg = t.GetComponent<CanvasGroup>();
            if (cg != null) a *= cg.alpha;
        }
        Graphic gr = g.GetComponent<Graphic>();
        return gr != null ? a * gr.color.a : a;
    }
}
