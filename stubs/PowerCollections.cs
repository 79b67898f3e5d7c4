// Stand-in for the two types of Wintellect.PowerCollections that the library names (the package is not
// served here): Pair<TFirst,TSecond>, only named as the key type of a dictionary nothing fills, and
// Deque<T>, a double-ended queue on a circular buffer. Only the members the library calls, written from
// its calls.

namespace Wintellect.PowerCollections
{
	/// <summary>
	/// Two values held together. The library only names the type, so it carries no members.
	/// </summary>
	public struct Pair<TFirst, TSecond>
	{
	}

	/// <summary>
	/// Double-ended queue on a growing circular buffer; the indexer counts from the front.
	/// </summary>
	public class Deque<T>
	{
		private T[] m_buffer = new T[8];
		private int m_start;    // index of the front item in m_buffer
		private int m_count;

		/// <summary>
		/// Item at position index from the front (0 = front).
		/// </summary>
		public T this[int index]
		{
			get { return m_buffer[(m_start + index) % m_buffer.Length]; }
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
			return m_buffer[m_start];
		}

		public T GetAtBack()
		{
			return m_buffer[(m_start + m_count - 1) % m_buffer.Length];
		}

		/// <summary>
		/// Removes the front item and returns it.
		/// </summary>
		public T RemoveFromFront()
		{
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
	}
}
