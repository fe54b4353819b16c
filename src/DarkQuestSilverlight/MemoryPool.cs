/*
 * Reuses instances of T from a stack that is filled at construction; Get and Free lock the same
 * object around every stack access.
 */
using System;
using System.Collections.Generic;

namespace DarkQuestSilverlight
{
	public class MemoryPool<T>
		where T: new()
	{
		//Class variables
		private Stack<T> _items = new Stack<T>();
		//Thread safety
		private Object _sync = new Object();
		public MemoryPool(int count)
		{
			for (int x=0; x < count; x++)
				_items.Push((default(T) != null)?default(T):new T());
		}

		public T Get()
		{
			lock (_sync)
			{
				if (_items.Count == 0)
				{
					// An empty pool builds a fresh item instead of waiting for a Free; value types
					// get default(T), since default(T) is never null for them.
					return (default(T) != null)?default(T):new T();
				}
				else
				{
					return _items.Pop();
				}
			}
		}
		
		public void Free(T item)
		{
			lock (_sync)
			{
				_items.Push(item);
			}
		}
	}
}
