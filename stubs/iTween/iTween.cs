// Stand-in for the iTween plugin (global iTween): each tween is an iTween component on its target that sets the end value once its time has passed and then sends its callbacks by name.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        easeInSine,
        easeOutSine,
        easeInOutSine,
        easeOutBounce,
        easeInOutExpo
    }

    public enum LoopType
    {
        none,
        loop,
        pingPong
    }

    // What the tween drives: "value", "move", "moveby" or "scale".
    public string type;
    [NonSerialized] public Hashtable args;
    private float elapsed;

    public static Hashtable Hash(params object[] args)
    {
        // Keys are matched without case, as the game writes both "easetype" and "easeType".
        Hashtable hash = new Hashtable(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i + 1 < args.Length; i += 2)
            hash[args[i]] = args[i + 1];
        return hash;
    }

    public static void ValueTo(GameObject target, Hashtable args)
    {
        Launch(target, "value", args);
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, "move", args);
    }

    public static void MoveBy(GameObject target, Hashtable args)
    {
        Launch(target, "moveby", args);
    }

    public static void MoveBy(GameObject target, Vector3 amount, float time)
    {
        Launch(target, "moveby", Hash("amount", amount, "time", time));
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, "scale", args);
    }

    private static void Launch(GameObject target, string type, Hashtable args)
    {
        iTween tween = target.AddComponent<iTween>();
        tween.type = type;
        tween.args = args;
    }

    private void Update()
    {
        // A copy made by Instantiate has no arguments (they are not serialized) and drops out.
        if (args == null)
        {
            Destroy(this);
            return;
        }
        elapsed += Time.deltaTime;
        if (elapsed < Seconds("delay", 0f) + Seconds("time", 1f))
            return;
        // A looping tween runs until it is destroyed and never completes.
        if (args.ContainsKey("looptype") && (LoopType)args["looptype"] != LoopType.none)
            return;
        Destroy(this);
        Transform t = gameObject.transform;
        bool local = args.ContainsKey("islocal") && (bool)args["islocal"];
        switch (type)
        {
            case "value":
                if (args.ContainsKey("onupdate"))
                    Send(Target("onupdatetarget"), (string)args["onupdate"], args["to"], true);
                break;
            case "move":
                if (local)
                    t.localPosition = EndVector("position", t.localPosition);
                else
                    t.position = EndVector("position", t.position);
                break;
            case "moveby":
                t.position = t.position + EndVector("amount", Vector3.zero);
                break;
            case "scale":
                t.localScale = EndVector("scale", t.localScale);
                break;
        }
        if (args.ContainsKey("oncomplete"))
            Send(Target("oncompletetarget"), (string)args["oncomplete"], args["oncompleteparams"], args.ContainsKey("oncompleteparams"));
    }

    private float Seconds(string key, float fallback)
    {
        return args.ContainsKey(key) ? Convert.ToSingle(args[key]) : fallback;
    }

    private GameObject Target(string key)
    {
        return args.ContainsKey(key) ? (GameObject)args[key] : gameObject;
    }

    // The whole vector under key, or else the "x", "y" and "z" values given over the current one.
    private Vector3 EndVector(string key, Vector3 current)
    {
        if (args.ContainsKey(key))
            return (Vector3)args[key];
        return new Vector3(args.ContainsKey("x") ? Convert.ToSingle(args["x"]) : current.x,
            args.ContainsKey("y") ? Convert.ToSingle(args["y"]) : current.y,
            args.ContainsKey("z") ? Convert.ToSingle(args["z"]) : current.z);
    }

    // Calls the named method on every script of the target, as a message sent by name would.
    private static void Send(GameObject target, string method, object value, bool hasValue)
    {
        foreach (MonoBehaviour script in target.GetComponents<MonoBehaviour>())
        {
            for (Type type = script.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo found = null;
                foreach (MethodInfo m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == method && m.GetParameters().Length <= 1 && (found == null || m.GetParameters().Length == (hasValue ? 1 : 0)))
                        found = m;
                if (found == null)
                    continue;
                ParameterInfo[] p = found.GetParameters();
                found.Invoke(script, p.Length == 0 ? null : new object[] { ConvertArg(value, p[0].ParameterType) });
                break;
            }
        }
    }

    private static object ConvertArg(object value, Type to)
    {
        if (value == null || to.IsInstanceOfType(value))
            return value;
        if (to == typeof(Vector3) && value is Vector2)
            return (Vector3)(Vector2)value;
        if (to == typeof(Vector2) && value is Vector3)
            return (Vector2)(Vector3)value;
        return Convert.ChangeType(value, to);
    }
}
