// The player's hand and the display: a finger on an object at a path, text typed into an input field, and the
// screen as a list of the active objects under a Canvas. Unity reads these from the device; here they come
// from the host's standard input (or a test).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandIn;

public static class TouchScreen
{
    // The names from the root; of several same-named siblings, each is told by its place among them: name[0], name[1]...
    public static string PathOf(Transform t)
    {
        string name = t.name;
        if (t.parent != null)
        {
            var same = Enumerable.Range(0, t.parent.childCount).Select(t.parent.GetChild).Where(c => c.name == t.name).ToList();
            if (same.Count > 1) name += "[" + same.IndexOf(t) + "]";
        }
        return t.parent == null ? name : PathOf(t.parent) + "/" + name;
    }

    // The active object at the path; of several, the one made last (drawn on top). Only objects whose name the path
    // holds have their path worked out: a map's thousands of siblings would take long.
    public static GameObject Find(string path)
        => UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => path.Contains(t.name) && PathOf(t) == path).Select(t => t.gameObject).LastOrDefault();

    static GameObject HandlerOf<T>(GameObject go) where T : IEventSystemHandler
    {
        for (var t = go.transform; t != null; t = t.parent)
            if (t.GetComponents<Component>().Any(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled))) return t.gameObject;
        return null;
    }

    // Where the object is on the screen: a UI object's world space is screen pixels; another is seen by the main camera.
    static Vector2 ScreenPoint(GameObject go)
        => go.transform is RectTransform || Camera.main == null ? (Vector2)go.transform.position : (Vector2)Camera.main.WorldToScreenPoint(go.transform.position);

    // Pointer down, up and click, each to the first object up the hierarchy that takes it, as the input module sends them;
    // the finger is where the object is on the screen, or where another (`at`) is: a world object under an event layer.
    public static bool Tap(string path, GameObject at = null)
    {
        var go = Find(path);
        if (go == null) { Debug.LogWarning($"[screen] nothing active at {path}"); return false; }
        var data = new PointerEventData(EventSystem.current) { position = ScreenPoint(at ?? go), pressPosition = ScreenPoint(at ?? go), pointerEnter = go };
        ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerEnterHandler);
        var pressed = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
        var click = HandlerOf<IPointerClickHandler>(go);
        ExecuteEvents.Execute(pressed ?? click, data, ExecuteEvents.pointerUpHandler);
        if (click != null) ExecuteEvents.Execute(click, data, ExecuteEvents.pointerClickHandler);
        ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerExitHandler);
        return pressed != null || click != null;
    }

    // A finger put down on the object and drawn by (dx, dy) screen pixels over the frames, then lifted: pointer down,
    // begin drag, a drag each frame, pointer up and end drag, each to the first object up the hierarchy that takes it;
    // lifted over an object (`onto`), that object is the one the pointer entered and it and its parents are offered the
    // drop between the pointer up and the end of the drag, as the input module does.
    public static bool Drag(string path, float dx, float dy, int frames, GameObject onto = null)
    {
        var go = Find(path);
        if (go == null) { Debug.LogWarning($"[screen] nothing active at {path}"); return false; }
        var start = ScreenPoint(go);
        var data = new PointerEventData(EventSystem.current) { position = start, pressPosition = start, pointerEnter = go };
        var pressed = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
        var dragged = HandlerOf<IDragHandler>(go);
        data.pointerDrag = dragged;
        data.dragging = true;
        data.delta = new Vector2(dx, dy) / Math.Max(1, frames); // the first step's move, that the drag starts on
        ExecuteEvents.Execute(dragged, data, ExecuteEvents.beginDragHandler);
        for (int i = 1; i <= Math.Max(1, frames); i++)
        {
            var at = start + new Vector2(dx, dy) * i / Math.Max(1, frames);
            data.delta = at - data.position;
            data.position = at;
            ExecuteEvents.Execute(dragged, data, ExecuteEvents.dragHandler);
            Wait(1);
        }
        ExecuteEvents.Execute(pressed ?? dragged, data, ExecuteEvents.pointerUpHandler);
        if (onto != null) { data.pointerEnter = onto; ExecuteEvents.ExecuteHierarchy(onto, data, ExecuteEvents.dropHandler); }
        data.dragging = false;
        ExecuteEvents.Execute(dragged, data, ExecuteEvents.endDragHandler);
        return dragged != null;
    }

    // The text typed into the input field at the path, ending the edit.
    public static bool Type(string path, string text)
    {
        var field = Find(path)?.GetComponent<InputField>();
        if (field == null) { Debug.LogWarning($"[screen] no input field active at {path}"); return false; }
        field.ActivateInputField();
        field.text = text;
        field.DeactivateInputField();
        return true;
    }

    // Each active object under a Canvas, by path, with its text and whether it takes taps.
    public static string Show()
    {
        var sb = new StringBuilder();
        foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>())
        {
            if (t.GetComponentInParent<Canvas>() == null) continue;
            sb.Append(PathOf(t));
            var text = t.GetComponent<Text>();
            if (text != null && text.enabled && !string.IsNullOrEmpty(text.text)) sb.Append(" \"").Append(text.text.Replace("\n", "\\n")).Append('"');
            var input = t.GetComponent<InputField>();
            if (input != null) sb.Append(" [input]");
            else if (HandlerOf<IPointerClickHandler>(t.gameObject) == t.gameObject || t.GetComponents<Component>().Any(c => c is IPointerDownHandler && !(c is Selectable)))
                sb.Append(" [button]");
            sb.AppendLine();
        }
        return sb.ToString();
    }

    // One line of the host's input; false at an unknown command.
    public static bool Run(string line)
    {
        var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        switch (words[0])
        {
            case "tap" when words.Length > 1:
                var tap = line.Trim().Substring(4).Trim().Split(" at ", 2);
                if (tap.Length > 1 && Find(tap[1]) == null) return false;
                Tap(tap[0], tap.Length > 1 ? Find(tap[1]) : null);
                break;
            case "type" when words.Length > 2: Type(words[1], words[2]); break;
            case "drag" when words.Length > 2 && words[2].StartsWith("onto "):
                var onto = Find(words[2].Substring(5).Trim());
                if (onto == null || Find(words[1]) == null) return false;
                var by = ScreenPoint(onto) - ScreenPoint(Find(words[1]));
                Drag(words[1], by.x, by.y, 30, onto);
                break;
            case "drag" when words.Length > 2:
                var d = words[2].Split(" onto ", 2);
                var to = d.Length > 1 ? Find(d[1].Trim()) : null;
                if (d.Length > 1 && to == null) return false;
                d = d[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
                Drag(words[1], float.Parse(d[0]), float.Parse(d[1]), d.Length > 2 ? int.Parse(d[2]) : 30, to);
                break;
            case "pause" or "resume": Player.Pause(words[0] == "pause"); break;
            case "wait": Wait(words.Length > 1 && int.TryParse(words[1], out var n) ? n : 1); break;
            case "screen": Console.Write(Show()); break;
            default: Console.WriteLine($"[screen] unknown: {line}"); return false;
        }
        return true;
    }

    // n frames, giving real background work (HTTP) wall-clock time as it goes.
    public static void Wait(int frames)
    {
        for (int i = 0; i < frames && !Application.HasQuit; i++)
        {
            Player.Step();
            for (int ms = 0; ms < 10000 && Player.HasWaitingWork(); ms++) System.Threading.Thread.Sleep(1);
        }
    }
}
