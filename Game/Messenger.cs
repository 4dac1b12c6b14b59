using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Game-wide events: listeners subscribe to a MessengerEventsEnum value and every Broadcast of that
/// value calls them in the order they were added. Messenger sends no argument, Messenger&lt;T&gt; one,
/// Messenger&lt;T, U&gt; two and Messenger&lt;T, U, V&gt; three. One event keeps one signature: a listener
/// of another signature on the same event is refused with an exception.
/// </summary>
internal static class MessengerTable
{
	static readonly Dictionary<MessengerEventsEnum, Delegate> listeners = new Dictionary<MessengerEventsEnum, Delegate>();

	public static void Add(MessengerEventsEnum eventType, Delegate handler)
	{
		Delegate current;
		listeners.TryGetValue(eventType, out current);
		if (current != null && current.GetType() != handler.GetType())
		{
			throw new InvalidOperationException(string.Format("Messenger: listener of type {0} added to event {1}, which has listeners of type {2}",
				handler.GetType().Name, eventType, current.GetType().Name));
		}
		listeners[eventType] = Delegate.Combine(current, handler);
	}

	public static bool Any(MessengerEventsEnum eventType)
	{
		return listeners.ContainsKey(eventType);
	}

	public static void Remove(MessengerEventsEnum eventType, Delegate handler)
	{
		Delegate current;
		if (!listeners.TryGetValue(eventType, out current))
		{
			return;
		}
		if (current.GetType() != handler.GetType())
		{
			throw new InvalidOperationException(string.Format("Messenger: listener of type {0} removed from event {1}, which has listeners of type {2}",
				handler.GetType().Name, eventType, current.GetType().Name));
		}
		current = Delegate.Remove(current, handler);
		if (current == null)
		{
			listeners.Remove(eventType);
		}
		else
		{
			listeners[eventType] = current;
		}
	}

	/// <summary>
	/// The listeners of eventType as T, or null when there are none. A broadcast with another
	/// signature than the listeners' is refused with an exception.
	/// </summary>
	public static T Get<T>(MessengerEventsEnum eventType, MessengerMode mode) where T : class
	{
		Delegate current;
		if (!listeners.TryGetValue(eventType, out current))
		{
			if (mode == MessengerMode.REQUIRE_LISTENER)
			{
				Debug.LogWarning("Messenger: nobody listens to " + eventType);
			}
			return null;
		}
		T typed = current as T;
		if (typed == null)
		{
			throw new InvalidOperationException(string.Format("Messenger: broadcast of {0} as {1}, but its listeners are {2}",
				eventType, typeof(T).Name, current.GetType().Name));
		}
		return typed;
	}
}

public static class Messenger
{
	public static void AddListener(MessengerEventsEnum eventType, Action handler)
	{
		MessengerTable.Add(eventType, handler);
	}

	public static void RemoveListener(MessengerEventsEnum eventType, Action handler)
	{
		MessengerTable.Remove(eventType, handler);
	}

	public static void Broadcast(MessengerEventsEnum eventType, MessengerMode mode = MessengerMode.REQUIRE_LISTENER)
	{
		Action callback = MessengerTable.Get<Action>(eventType, mode);
		if (callback != null)
		{
			callback();
		}
	}
}

public static class Messenger<T>
{
	public static void AddListener(MessengerEventsEnum eventType, Action<T> handler)
	{
		MessengerTable.Add(eventType, handler);
	}

	public static void RemoveListener(MessengerEventsEnum eventType, Action<T> handler)
	{
		MessengerTable.Remove(eventType, handler);
	}

	public static void Broadcast(MessengerEventsEnum eventType, T arg1, MessengerMode mode = MessengerMode.REQUIRE_LISTENER)
	{
		Action<T> callback = MessengerTable.Get<Action<T>>(eventType, mode);
		if (callback != null)
		{
			callback(arg1);
		}
	}
}

public static class Messenger<T, U>
{
	public static void AddListener(MessengerEventsEnum eventType, Action<T, U> handler)
	{
		MessengerTable.Add(eventType, handler);
	}

	public static void RemoveListener(MessengerEventsEnum eventType, Action<T, U> handler)
	{
		MessengerTable.Remove(eventType, handler);
	}

	public static void Broadcast(MessengerEventsEnum eventType, T arg1, U arg2, MessengerMode mode = MessengerMode.REQUIRE_LISTENER)
	{
		Action<T, U> callback = MessengerTable.Get<Action<T, U>>(eventType, mode);
		if (callback != null)
		{
			callback(arg1, arg2);
		}
	}
}

public static class Messenger<T, U, V>
{
	public static void AddListener(MessengerEventsEnum eventType, Action<T, U, V> handler)
	{
		MessengerTable.Add(eventType, handler);
	}

	public static void RemoveListener(MessengerEventsEnum eventType, Action<T, U, V> handler)
	{
		MessengerTable.Remove(eventType, handler);
	}

	public static void Broadcast(MessengerEventsEnum eventType, T arg1, U arg2, V arg3, MessengerMode mode = MessengerMode.REQUIRE_LISTENER)
	{
		Action<T, U, V> callback = MessengerTable.Get<Action<T, U, V>>(eventType, mode);
		if (callback != null)
		{
			callback(arg1, arg2, arg3);
		}
	}
}

/// <summary>
/// Whether anyone listens to an event, for a sender that waits for an answer only when someone can
/// give it.
/// </summary>
public static class MessengerInternal
{
	public static bool AnyListener(MessengerEventsEnum eventType)
	{
		return MessengerTable.Any(eventType);
	}
}
