using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs work handed over from the database's worker threads on the main thread, in its Update. One
/// object of its own holds it, made on first use.
/// </summary>
public class MainThread : MonoBehaviour
{
	static MainThread instance;
	static readonly object instanceLock = new object();
	static readonly Queue<Action> queue = new Queue<Action>();

	/// <summary>
	/// Queues the action for the next frame.
	/// </summary>
	public static void Run(Action action)
	{
		lock (instanceLock)
		{
			if (instance == null)
			{
				GameObject holder = new GameObject("MainThread");
				DontDestroyOnLoad(holder);
				instance = holder.AddComponent<MainThread>();
			}
		}
		lock (queue)
		{
			queue.Enqueue(action);
		}
	}

	void Update()
	{
		while (true)
		{
			Action next;
			lock (queue)
			{
				if (queue.Count == 0)
				{
					return;
				}
				next = queue.Dequeue();
			}
			next();
		}
	}
}
