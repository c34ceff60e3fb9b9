/*
 * Bounded first-in-first-out buffer that drops its oldest items once Size is exceeded. One lock
 * guards the ConcurrentQueue, so each enqueue-and-trim and each snapshot happens as a single step.
 */
using System.Collections.Concurrent;

namespace VALTABEX.Project.Extensions.Connectivity.DAE
{
	public class Fifo<T>
	{
		public Fifo(int size)
		{
			Size = size;
		}

		public int Size { get; private set; }

        public int Count
        {
            get
            {
                lock (_DataLock)
                {
                    return _Data.Count;
                }
            }
        }
        

		public void Enqueue(T item)
		{
			T removeItem;
			lock (_DataLock)
			{
				_Data.Enqueue(item);

				// A Size of 0 or less empties the queue on every Enqueue.
				while (_Data.Count > Size)
				{
					this._Data.TryDequeue(out removeItem);
				}
			}
		}

		public T Dequeue()
		{
			T item;
			lock (_DataLock)
			{
				// Returns default(T) when the queue is empty.
				_Data.TryDequeue(out item);
			}
			return item;
		}

		public T[] ToArray()
		{
			T[] array;
			lock (_DataLock)
			{
				array = _Data.ToArray();
			}
			return array;
		}


		readonly ConcurrentQueue<T> _Data = new ConcurrentQueue<T>();
		readonly object _DataLock = new object();
	}
}
