// Replacement for the NGUI widget library: BetterList<T>, a growable list with a public size and a
// Pop that returns the last item.
using System.Collections;
using System.Collections.Generic;

public class BetterList<T> : IEnumerable<T>
{
	readonly List<T> mList = new List<T>();

	/// <summary>Number of items held.</summary>
	public int size { get { return mList.Count; } }

	public T this[int i]
	{
		get { return mList[i]; }
		set { mList[i] = value; }
	}

	public IEnumerator<T> GetEnumerator() { return mList.GetEnumerator(); }

	IEnumerator IEnumerable.GetEnumerator() { return mList.GetEnumerator(); }

	public void Add(T item) { mList.Add(item); }

	public bool Contains(T item) { return mList.Contains(item); }

	public bool Remove(T item) { return mList.Remove(item); }

	public void RemoveAt(int index) { mList.RemoveAt(index); }

	/// <summary>Removes and returns the last item (default when empty).</summary>
	public T Pop()
	{
		if (mList.Count == 0) return default(T);
		T item = mList[mList.Count - 1];
		mList.RemoveAt(mList.Count - 1);
		return item;
	}

	public void Clear() { mList.Clear(); }

	public T[] ToArray() { return mList.ToArray(); }
}
