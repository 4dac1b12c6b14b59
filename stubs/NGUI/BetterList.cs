// Stand-in for BetterList<T> (NGUI, Tasharen): NGUI's growable array with a public size and a buffer.
using System;
using System.Collections;
using System.Collections.Generic;

public class BetterList<T> : IEnumerable<T>
{
	public T[] buffer;
	public int size = 0;

	public T this[int i]
	{
		get { return buffer[i]; }
		set { buffer[i] = value; }
	}

	public IEnumerator<T> GetEnumerator()
	{
		for (int i = 0; i < size; ++i) yield return buffer[i];
	}

	IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

	void AllocateMore()
	{
		T[] newList = (buffer != null) ? new T[Math.Max(buffer.Length << 1, 32)] : new T[32];
		if (buffer != null && size > 0) buffer.CopyTo(newList, 0);
		buffer = newList;
	}

	public void Clear() { size = 0; }

	public void Release() { size = 0; buffer = null; }

	public void Add(T item)
	{
		if (buffer == null || size == buffer.Length) AllocateMore();
		buffer[size++] = item;
	}

	public void Insert(int index, T item)
	{
		if (buffer == null || size == buffer.Length) AllocateMore();
		if (index > -1 && index < size)
		{
			for (int i = size; i > index; --i) buffer[i] = buffer[i - 1];
			buffer[index] = item;
			++size;
		}
		else Add(item);
	}

	public bool Contains(T item) { return IndexOf(item) != -1; }

	public int IndexOf(T item)
	{
		if (buffer == null) return -1;
		EqualityComparer<T> comp = EqualityComparer<T>.Default;
		for (int i = 0; i < size; ++i)
			if (comp.Equals(buffer[i], item)) return i;
		return -1;
	}

	public bool Remove(T item)
	{
		int index = IndexOf(item);
		if (index < 0) return false;
		RemoveAt(index);
		return true;
	}

	public void RemoveAt(int index)
	{
		if (buffer == null || index < 0 || index >= size) return;
		--size;
		buffer[index] = default(T);
		for (int b = index; b < size; ++b) buffer[b] = buffer[b + 1];
		buffer[size] = default(T);
	}

	public T Pop()
	{
		if (buffer == null || size == 0) return default(T);
		T val = buffer[--size];
		buffer[size] = default(T);
		return val;
	}

	public T[] ToArray()
	{
		T[] result = new T[size];
		if (size > 0) Array.Copy(buffer, result, size);
		return result;
	}

	public delegate int CompareFunc(T left, T right);

	/// <summary>Sorts the items with the comparison (a stable insertion sort, as NGUI's).</summary>
	public void Sort(CompareFunc comparer)
	{
		for (int i = 1; i < size; ++i)
		{
			T item = buffer[i];
			int j = i - 1;
			while (j >= 0 && comparer(buffer[j], item) > 0)
			{
				buffer[j + 1] = buffer[j];
				--j;
			}
			buffer[j + 1] = item;
		}
	}
}
