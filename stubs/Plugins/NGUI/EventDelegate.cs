// Replacement for the NGUI widget library: EventDelegate, a callback held in the event lists of
// the widgets (onClick, onChange, onFinished, ...), made from a delegate or from a target
// MonoBehaviour and the name of one of its methods.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Holds either a delegate or a target with a method name. A named method is looked up by
/// reflection on its first run and then cached. The static helpers keep lists free of equal
/// entries. Running a list drops null and one-shot entries, even when a callback edits that same
/// list.
/// </summary>
public class EventDelegate
{
	public delegate void Callback();

	MonoBehaviour mTarget;
	string mMethodName;
	Callback mCallback;
	MethodInfo mMethod;

	/// <summary>Removed from its list after it has run once (Add with oneShot).</summary>
	public bool oneShot;

	public EventDelegate() { }

	public EventDelegate(Callback call) { Set(call); }

	public EventDelegate(MonoBehaviour target, string methodName) { Set(target, methodName); }

	public void Set(Callback call)
	{
		Clear();
		if (call == null) return;
		mCallback = call;
		mTarget = call.Target as MonoBehaviour;
		mMethodName = call.Method.Name;
	}

	public void Set(MonoBehaviour target, string methodName)
	{
		Clear();
		mTarget = target;
		mMethodName = methodName;
	}

	public void Clear()
	{
		mTarget = null;
		mMethodName = null;
		mCallback = null;
		mMethod = null;
	}

	MethodInfo FindMethod()
	{
		if (mMethod != null) return mMethod;
		if (ReferenceEquals(mTarget, null) || string.IsNullOrEmpty(mMethodName)) return null;
		for (Type t = mTarget.GetType(); t != null && mMethod == null; t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (m.Name != mMethodName || m.ContainsGenericParameters) continue;
				if (mMethod == null || m.GetParameters().Length < mMethod.GetParameters().Length) mMethod = m;
			}
		}
		if (mMethod == null)
			Debug.LogError("EventDelegate: no method " + mMethodName + " on " + mTarget.GetType());
		return mMethod;
	}

	/// <summary>Calls what it holds. Returns whether something was called.</summary>
	public bool Execute()
	{
		if (mCallback != null)
		{
			mCallback();
			return true;
		}
		if (mTarget == null) return false;
		MethodInfo m = FindMethod();
		if (m == null) return false;
		ParameterInfo[] ps = m.GetParameters();
		object[] args = null;
		if (ps.Length > 0)
		{
			args = new object[ps.Length];
			for (int i = 0; i < ps.Length; ++i)
			{
				// Each parameter gets its declared default or its type's default value, whereas
				// NGUI's EventDelegate passes the values stored in its own parameter list.
				if (ps[i].HasDefaultValue) args[i] = ps[i].DefaultValue;
				else args[i] = ps[i].ParameterType.IsValueType ? Activator.CreateInstance(ps[i].ParameterType) : null;
			}
		}
		try
		{
			m.Invoke(m.IsStatic ? null : mTarget, args);
		}
		catch (TargetInvocationException e)
		{
			System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
		}
		return true;
	}

	/// <summary>Same callback, or same target and method name.</summary>
	public override bool Equals(object obj)
	{
		if (obj == null) return false;
		Callback cb = obj as Callback;
		if (cb != null)
		{
			if (mCallback != null) return mCallback.Equals(cb);
			return !ReferenceEquals(mTarget, null) && ReferenceEquals(mTarget, cb.Target) && mMethodName == cb.Method.Name;
		}
		EventDelegate d = obj as EventDelegate;
		if (d == null) return false;
		if (ReferenceEquals(d, this)) return true;
		if (mCallback != null && d.mCallback != null) return mCallback.Equals(d.mCallback);
		if (mCallback != null) return d.Equals(mCallback);
		if (d.mCallback != null) return Equals(d.mCallback);
		return !ReferenceEquals(mTarget, null) && ReferenceEquals(mTarget, d.mTarget) && mMethodName == d.mMethodName;
	}

	public override int GetHashCode() { return mMethodName == null ? 0 : mMethodName.GetHashCode(); }

	public override string ToString()
	{
		if (mMethodName == null) return "[delegate]";
		return ReferenceEquals(mTarget, null) ? mMethodName : mTarget.GetType() + "/" + mMethodName;
	}

	/// <summary>Runs every delegate of the list; one-shot ones are removed once run.</summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];
			if (del == null)
			{
				list.RemoveAt(i);
				continue;
			}
			del.Execute();
			// The callback may have changed the list.
			if (i >= list.Count) break;
			if (list[i] != del) continue;
			if (del.oneShot)
			{
				list.RemoveAt(i);
				continue;
			}
			++i;
		}
	}

	/// <summary>Replaces the list's content with the callback.</summary>
	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		EventDelegate del = new EventDelegate(callback);
		list.Clear();
		list.Add(del);
		return del;
	}

	public static void Set(List<EventDelegate> list, EventDelegate del)
	{
		if (list == null) return;
		list.Clear();
		list.Add(del);
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		return Add(list, callback, false);
	}

	/// <summary>Adds the callback unless the list already holds it.</summary>
	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
	{
		if (list == null) return null;
		foreach (EventDelegate d in list)
			if (d != null && d.Equals(callback)) return d;
		EventDelegate del = new EventDelegate(callback);
		del.oneShot = oneShot;
		list.Add(del);
		return del;
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev)
	{
		Add(list, ev, ev != null && ev.oneShot);
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
	{
		if (list == null || ev == null) return;
		foreach (EventDelegate d in list)
			if (d != null && d.Equals(ev)) return;
		ev.oneShot = oneShot;
		list.Add(ev);
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i)
		{
			if (list[i] != null && list[i].Equals(callback))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}

	public static bool Remove(List<EventDelegate> list, EventDelegate ev)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i)
		{
			if (list[i] != null && list[i].Equals(ev))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}
}
