// Replaces Doozy's message bus (Doozy.Engine.Message) and its GameEventMessage.
using System;
using System.Collections.Generic;

namespace Doozy.Engine
{
    // Each message goes to the listeners of exactly its type.
    public class Message
    {
        static readonly Dictionary<Type, Delegate> listeners = new Dictionary<Type, Delegate>();

        public static void AddListener<T>(Action<T> callback) where T : Message
        {
            listeners.TryGetValue(typeof(T), out var d);
            listeners[typeof(T)] = Delegate.Combine(d, callback);
        }

        public static void RemoveListener<T>(Action<T> callback) where T : Message
        {
            if (listeners.TryGetValue(typeof(T), out var d))
            {
                listeners[typeof(T)] = Delegate.Remove(d, callback);
            }
        }

        protected static void Send<T>(T message) where T : Message
        {
            if (listeners.TryGetValue(typeof(T), out var d))
            {
                ((Action<T>)d)?.Invoke(message);
            }
        }
    }

    public class GameEventMessage : Message
    {
        public string EventName;

        GameEventMessage(string eventName)
        {
            EventName = eventName;
        }

        public static void SendEvent(string eventName)
        {
            Send(new GameEventMessage(eventName));
        }
    }
}
