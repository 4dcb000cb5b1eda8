using System;
using System.Collections.Concurrent;

/// <summary>
/// Work handed from the socket's thread to Unity's main thread: the socket handlers enqueue, and
/// each scene's Update runs the queue through checkQueue.
/// </summary>
public class DoOnMainThread {

	public static readonly ConcurrentQueue<Action> ExecuteOnMainThread = new ConcurrentQueue<Action>();

	public static void checkQueue() {
		Action action;
		while (ExecuteOnMainThread.TryDequeue(out action)) {
			action();
		}
	}
}
