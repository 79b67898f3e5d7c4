// Stand-in for the two types of Wintellect.PowerCollections that the library uses (the package is not
// served here): Pair<TFirst,TSecond>, a value pair usable as a dictionary key, and Deque<T>, a
// double-ended queue on a circular buffer. Only the members the library calls, written from its calls.
using System;
using System.Collections.Generic;

namespace Wintellect.PowerCollections
{
	/// <summary>
	/// Two values held together; equal when both parts are equal.
	/// </summary>
	[Serializable]
	public struct Pair<TFirst, TSecond> : IEquatable<Pair<TFirst, TSecond>>
	{
		public TFirst First;
		public TSecond Second;

		public Pair(TFirst first, TSecond second)
		{
			First = first;
			Second = second;
		}

		public bool Equals(Pair<TFirst, TSecond> other)
		{
			return EqualityComparer<TFirst>.Default.Equals(First, other.First)
				&& EqualityComparer<TSecond>.Default.Equals(Second, other.Second);
		}

		public override bool Equals(object obj)
		{
			return obj is Pair<TFirst, TSecond> && Equals((Pair<TFirst, TSecond>)obj);
		}

		public override int GetHashCode()
		{
			int h1 = First == null ? 0 : EqualityComparer<TFirst>.Default.GetHashCode(First);
			int h2 = Second == null ? 0 : EqualityComparer<TSecond>.Default.GetHashCode(Second);
			return unchecked(h1 * 397) ^ h2;
		}
	}

	/// <summary>
	/// Double-ended queue on a growing circular buffer; the indexer counts from the front.
	/// </summary>
	public class Deque<T>
	{
		private T[] m_buffer = new T[8];
		private int m_start;    // index of the front item in m_buffer
		private int m_count;

		public Deque()
		{
		}

		public int Count
		{
			get { return m_count; }
		}

		/// <summary>
		/// Item at position index from the front (0 = front).
		/// </summary>
		public T this[int index]
		{
			get
			{
				CheckIndex(index);
				return m_buffer[(m_start + index) % m_buffer.Length];
			}
		}

		/// <summary>
		/// Adds at the back (same as AddToBack).
		/// </summary>
		public void Add(T item)
		{
			AddToBack(item);
		}

		public void AddToBack(T item)
		{
			Grow();
			m_buffer[(m_start + m_count) % m_buffer.Length] = item;
			m_count++;
		}

		public T GetAtFront()
		{
			CheckNotEmpty();
			return m_buffer[m_start];
		}

		public T GetAtBack()
		{
			CheckNotEmpty();
			return m_buffer[(m_start + m_count - 1) % m_buffer.Length];
		}

		/// <summary>
		/// Removes the front item and returns it.
		/// </summary>
		public T RemoveFromFront()
		{
			CheckNotEmpty();
			T item = m_buffer[m_start];
			m_buffer[m_start] = default(T);
			m_start = (m_start + 1) % m_buffer.Length;
			m_count--;
			return item;
		}

		private void Grow()
		{
			if (m_count < m_buffer.Length)
				return;
			T[] bigger = new T[m_buffer.Length * 2];
			for (int i = 0; i < m_count; i++)
				bigger[i] = m_buffer[(m_start + i) % m_buffer.Length];
			m_buffer = bigger;
			m_start = 0;
		}

		private void CheckIndex(int index)
		{
			if (index < 0 || index >= m_count)
				throw new ArgumentOutOfRangeException("index");
		}

		private void CheckNotEmpty()
		{
			if (m_count == 0)
				throw new InvalidOperationException("The deque is empty.");
		}
	}
}
