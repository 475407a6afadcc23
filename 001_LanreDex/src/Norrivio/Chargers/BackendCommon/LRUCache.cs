/*
 * Caches up to a fixed number of values in a linked list ordered from least to most recently used,
 * plus a dictionary from key to list node for direct lookup. Every operation locks the dictionary,
 * which keeps the list and the dictionary in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Norrivio.Chargers.BackendCommon
{
	public class LRUCache<TKey, TValue>
	{
		private readonly LinkedList<Tuple<TKey, TValue>> lru = new LinkedList<Tuple<TKey, TValue>>();
		private readonly Dictionary<TKey, LinkedListNode<Tuple<TKey, TValue>>> cache = new Dictionary<TKey, LinkedListNode<Tuple<TKey, TValue>>>();
		private int capacity;

		public LRUCache(int capacity)
		{
			this.capacity = capacity;
		}

		public int Count => cache.Count;

		public TValue Get(TKey key, Func<TValue> valueGenerator)
		{
			TValue res;

			lock (cache)
			{
				LinkedListNode<Tuple<TKey, TValue>> node;
				// On a hit the node moves to the tail and becomes most recently used.
				if (cache.TryGetValue(key, out node))
				{
					lru.Remove(node);
					lru.AddLast(node);
					res = node.Value.Item2;
				}
				else
				{
					// The generator runs inside the lock, so other callers wait until it returns.
					TValue valueItem = valueGenerator();

					if (cache.Count < capacity)
					{
						node = new LinkedListNode<Tuple<TKey, TValue>>(new Tuple<TKey, TValue>(key, valueItem));
					}
					else
					{
						// At capacity, the head node is evicted and reused for the new key.
						node = lru.First;
						lru.RemoveFirst();
						cache.Remove(node.Value.Item1);
						node.Value = new Tuple<TKey, TValue>(key, valueItem);
					}
					lru.AddLast(node);
					cache.Add(key, node);
					res = valueItem;
				}
			}
			return res;
		}

		public void Remove(TKey key)
		{
			lock (cache)
			{
				LinkedListNode<Tuple<TKey, TValue>> node;
				if (cache.TryGetValue(key, out node))
				{
					lru.Remove(node);
					cache.Remove(key);
				}
			}
		}

		public void Clear()
		{
			lock (cache)
			{
				lru.Clear();
				cache.Clear();
			}
		}
	}
}
