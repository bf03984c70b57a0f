namespace RENNOTIA.Util
{
	/// <summary>
	/// Fixed-size ring. push writes at writePos and, when the ring is full, drops the oldest unread
	/// value; pop returns the oldest unread value (default when avail is 0).
	/// </summary>
	public class RingBuffer<T>
	{
		public T[] data;
		public int writePos;
		public int avail;
		int readPos;

		public RingBuffer(int capacity)
		{
			data = new T[capacity];
		}

		public void push(T v)
		{
			data[writePos] = v;
			writePos = (writePos + 1) % data.Length;
			if (avail < data.Length)
				avail++;
			else
				readPos = (readPos + 1) % data.Length;
		}

		public T pop()
		{
			if (avail == 0)
				return default(T);
			T v = data[readPos];
			readPos = (readPos + 1) % data.Length;
			avail--;
			return v;
		}
	}
}
