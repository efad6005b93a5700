// Replacement for the iTween library: Hash, MoveTo, ScaleTo, ScaleFrom, ValueTo, Stop and EaseType as
// the game calls them. Each tween is an iTween component on its target that the engine frame loop
// steps: after "delay" it moves the (local) position, the local scale or a value from start to end over
// "time" seconds (or at "speed" units per second), eased, then ends exactly in the target state, raises
// "oncomplete" and removes itself ("looptype" "loop" starts over instead). "onupdate" is raised each
// step, with the current value for ValueTo. Callbacks are method names sent as messages to
// "onupdatetarget"/"oncompletetarget" (the tweened object when not given), with "oncompleteparams".
// Argument names are read without regard to case; whole numbers count as floats.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        linear,
        easeInOutSine,
        easeInOutQuad,
        easeInOutCubic,
        easeInExpo,
        easeOutExpo,
        easeInBack,
        easeOutBack,
        easeInOutBack,
    }

    private enum Kind
    {
        Move,
        Scale,
        Value,
    }

    private const float DefaultTime = 1f;
    private const EaseType DefaultEase = EaseType.easeOutExpo;

    private Kind _kind;
    private Hashtable _args;
    private bool _isLocal;
    private bool _loop;
    private EaseType _ease;
    private float _delay;
    private float _duration;
    private float _elapsed;
    private bool _started;
    private bool _stopped;
    private Vector3 _from;
    private Vector3 _to;
    private float _fromValue;
    private float _toValue;

    /// <summary>Builds the argument table from name, value pairs.</summary>
    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable(args.Length / 2);
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            table[args[i]] = args[i + 1];
        }
        return table;
    }

    /// <summary>Moves the object to "position" (or to "x"/"y"/"z"), in local space with "islocal".</summary>
    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, Kind.Move, args);
    }

    /// <summary>Scales the object to "scale" (or to "x"/"y"/"z").</summary>
    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, Kind.Scale, args);
    }

    public static void ScaleTo(GameObject target, Vector3 scale, float time)
    {
        ScaleTo(target, Hash("scale", scale, "time", time));
    }

    /// <summary>Sets the object's scale to "scale" at once and scales it back to where it was.</summary>
    public static void ScaleFrom(GameObject target, Hashtable args)
    {
        Hashtable clean = Clean(args);
        Vector3 original = target.transform.localScale;
        Vector3 from = Axes(clean, "scale", original);
        clean["scale"] = original;
        clean.Remove("x");
        clean.Remove("y");
        clean.Remove("z");
        target.transform.localScale = from;
        Launch(target, Kind.Scale, clean);
    }

    /// <summary>Runs a number from "from" to "to", handing it to "onupdate" each step.</summary>
    public static void ValueTo(GameObject target, Hashtable args)
    {
        Launch(target, Kind.Value, args);
    }

    /// <summary>Stops every tween on the object where it stands, without callbacks.</summary>
    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
        {
            tween.Halt();
        }
    }

    private static void Launch(GameObject target, Kind kind, Hashtable args)
    {
        Hashtable clean = Clean(args);
        if (kind != Kind.Value)
        {
            // A new move or scale takes over from the one already driving the same property.
            foreach (iTween running in target.GetComponents<iTween>())
            {
                if (running._kind == kind)
                {
                    running.Halt();
                }
            }
        }
        iTween tween = target.AddComponent<iTween>();
        tween._kind = kind;
        tween._args = clean;
        tween._isLocal = Bool(clean, "islocal");
        tween._loop = string.Equals(Convert.ToString(clean["looptype"]), "loop", StringComparison.OrdinalIgnoreCase);
        tween._ease = Ease(clean["easetype"]);
        tween._delay = Number(clean, "delay", 0f);
    }

    private void Update()
    {
        if (_stopped)
        {
            return;
        }
        if (_delay > 0f)
        {
            _delay -= Time.deltaTime;
            if (_delay > 0f)
            {
                return;
            }
        }
        if (!_started)
        {
            Begin();
        }
        _elapsed += Time.deltaTime;
        float percent = _duration > 0f ? Mathf.Clamp01(_elapsed / _duration) : 1f;
        Apply(percent >= 1f ? 1f : Eased(_ease, percent));
        if (percent < 1f)
        {
            return;
        }
        Callback("oncomplete", _args["oncompleteparams"]);
        if (_loop && !_stopped)
        {
            _elapsed = 0f;
            Apply(0f);
            return;
        }
        Halt();
    }

    private void Begin()
    {
        _started = true;
        Transform t = transform;
        switch (_kind)
        {
            case Kind.Move:
                _from = _isLocal ? t.localPosition : t.position;
                _to = Axes(_args, "position", _from);
                break;
            case Kind.Scale:
                _from = t.localScale;
                _to = Axes(_args, "scale", _from);
                break;
            case Kind.Value:
                _fromValue = Number(_args, "from", 0f);
                _toValue = Number(_args, "to", 0f);
                break;
        }
        if (_args.ContainsKey("speed"))
        {
            float distance = _kind == Kind.Value ? Math.Abs(_toValue - _fromValue) : Vector3.Distance(_from, _to);
            float speed = Number(_args, "speed", 1f);
            _duration = speed > 0f ? distance / speed : 0f;
        }
        else
        {
            _duration = Number(_args, "time", DefaultTime);
        }
    }

    private void Apply(float eased)
    {
        Transform t = transform;
        switch (_kind)
        {
            case Kind.Move:
                Vector3 position = _from + (_to - _from) * eased;
                if (_isLocal)
                {
                    t.localPosition = position;
                }
                else
                {
                    t.position = position;
                }
                Callback("onupdate", _args["onupdateparams"]);
                break;
            case Kind.Scale:
                t.localScale = _from + (_to - _from) * eased;
                Callback("onupdate", _args["onupdateparams"]);
                break;
            case Kind.Value:
                Callback("onupdate", _fromValue + (_toValue - _fromValue) * eased);
                break;
        }
    }

    private void Callback(string name, object value)
    {
        string method = _args[name] as string;
        if (string.IsNullOrEmpty(method))
        {
            return;
        }
        GameObject receiver = _args[name + "target"] as GameObject;
        if (receiver == null)
        {
            receiver = gameObject;
        }
        receiver.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
    }

    private void Halt()
    {
        _stopped = true;
        Destroy(this);
    }

    private static Hashtable Clean(Hashtable args)
    {
        Hashtable clean = new Hashtable(args.Count);
        foreach (DictionaryEntry entry in args)
        {
            object value = entry.Value;
            if (value is int || value is double || value is long)
            {
                value = Convert.ToSingle(value);
            }
            clean[entry.Key.ToString().ToLowerInvariant()] = value;
        }
        return clean;
    }

    /// <summary>The vector under key, else the current value with "x"/"y"/"z" put in where given.</summary>
    private static Vector3 Axes(Hashtable args, string key, Vector3 current)
    {
        object value = args[key];
        if (value is Vector3)
        {
            return (Vector3)value;
        }
        return new Vector3(Number(args, "x", current.x), Number(args, "y", current.y), Number(args, "z", current.z));
    }

    private static float Number(Hashtable args, string key, float fallback)
    {
        object value = args[key];
        return value == null ? fallback : Convert.ToSingle(value);
    }

    private static bool Bool(Hashtable args, string key)
    {
        object value = args[key];
        return value != null && Convert.ToBoolean(value);
    }

    private static EaseType Ease(object value)
    {
        if (value is EaseType)
        {
            return (EaseType)value;
        }
        EaseType parsed;
        if (value != null && Enum.TryParse(value.ToString(), true, out parsed))
        {
            return parsed;
        }
        return DefaultEase;
    }

    private static float Eased(EaseType ease, float t)
    {
        const float s = 1.70158f;
        const float s2 = s * 1.525f;
        switch (ease)
        {
            case EaseType.easeInOutSine:
                return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
            case EaseType.easeInOutQuad:
                return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
            case EaseType.easeInOutCubic:
                return t < 0.5f ? 4f * t * t * t : (t - 1f) * (2f * t - 2f) * (2f * t - 2f) + 1f;
            case EaseType.easeInExpo:
                return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1f));
            case EaseType.easeOutExpo:
                return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
            case EaseType.easeInBack:
                return t * t * ((s + 1f) * t - s);
            case EaseType.easeOutBack:
                float u = t - 1f;
                return u * u * ((s + 1f) * u + s) + 1f;
            case EaseType.easeInOutBack:
                float d = 2f * t;
                if (d < 1f)
                {
                    return 0.5f * (d * d * ((s2 + 1f) * d - s2));
                }
                d -= 2f;
                return 0.5f * (d * d * ((s2 + 1f) * d + s2) + 2f);
            default:
                return t;
        }
    }
}
