/*
 * Gives any object its own UniRx MessageBroker, looked up by the object's hash code in a static
 * dictionary. ReceiveEvent creates the broker on first use and subscribes a callback filtered by
 * event name. PublishEvent wraps a name and optional data in an RxEvent and publishes it to that
 * broker, only logging when none exists yet. Objects with equal hash codes share a broker.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using System;
public class RxEvent
{
    public string Name { get; private set; }
    public RxEvent( string name )
    {
        this.Name = name;
    }

    public override string ToString()
    {
        return "Name = " + this.Name;
    }
}

/// <summary>
/// Receivers get the base type and must cast to RxEvent&lt;T&gt; with the payload's exact type to
/// read Data.
/// </summary>
public class RxEvent<T> : RxEvent
{
    public T Data { get; private set; }
    public RxEvent( string name, T data ) : base( name )
    {
        this.Data = data;
    }

    public override string ToString()
    {
        return string.Format( "Name = {0},Data = {1}", Name, Data );
    }
}
public static class MessageBrokerExtensions
{
    /// <summary>
    /// 按照键值分类的消息广播数据
    /// </summary>
    public static readonly Dictionary<int, MessageBroker> messageBrokers = new Dictionary<int, MessageBroker>();

    /// <summary>
    /// 发送消息
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="t"></param>
    /// <param name="event"></param>
    public static void PublishEvent<T>(this T t, RxEvent @event)
    {
        MessageBroker messageBroker;
        if (messageBrokers.TryGetValue(t.GetHashCode(), out messageBroker))
        {
            messageBroker.Publish<RxEvent>(@event);
        }
        else
        {
            Debug.Log(string.Format("没有{0}_{1}对应的MessageBroker ！！！",t.GetType().ToString(),t.GetHashCode()));
        }
    }

    /// <summary>
    /// 发送消息，不含消息数据（泛型检索不可用）
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="t"></param>
    /// <param name="eventName"></param>
    public static void PublishEvent<T>(this T t, string eventName)
    {
        // Callbacks that cast this event to RxEvent<T> get null, since it carries no data.
        t.PublishEvent(new RxEvent(eventName));
    }

    /// <summary>
    /// 发送消息，带消息数据
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="TD"></typeparam>
    /// <param name="t"></param>
    /// <param name="eventName"></param>
    /// <param name="eventData"></param>
    public static void PublishEvent<T, TD>(this T t, string eventName, TD eventData)
    {
        t.PublishEvent(new RxEvent<TD>(eventName, eventData));
    }

    /// <summary>
    /// 接受消息
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="t"></param>
    /// <param name="callback"></param>
    public static void ReceiveEvent<T>(this T t, Action<RxEvent> callback)
    {
        // Subscribing under the reserved eventAll name makes the filter below pass every event.
        t.ReceiveEvent($"{t.GetHashCode()}_eventAll", callback);
    }

    /// <summary>
    /// 接受指定消息
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="t"></param>
    /// <param name="callback"></param>
    /// <param name="eventName"></param>
    public static void ReceiveEvent<T>(this T t, string eventName, Action<RxEvent> callback)
    {
        MessageBroker messageBroker;
        if (!messageBrokers.TryGetValue(t.GetHashCode(), out messageBroker))
        {
            messageBroker = new MessageBroker();
            Component component = t as Component;
            if (component != null)
            {
                // For a Component, AddTo disposes the broker when its GameObject is destroyed.
                messageBroker.AddTo(component);
            }
            messageBrokers.Add(t.GetHashCode(), messageBroker);
        }

        //接受需要处理是否是同一上级对象引发的消息广播
        string eventAll = $"{t.GetHashCode()}_eventAll";
        // An event passes for a catch-all subscription, when it was published under the reserved
        // name, or on an exact name match; ReceiveEvent("event1") sees only "event1".
        messageBroker.Receive<RxEvent>()
            .Where(a => eventAll == eventName || eventAll == a.Name || eventName == a.Name)
            .Subscribe(callback);
    }

    public static void DisposeEvent<T>(this T t)
    {
        MessageBroker messageBroker;
        if (messageBrokers.TryGetValue(t.GetHashCode(), out messageBroker))
        {
            // Disposing ends all of the broker's subscriptions, and removing the key lets the next
            // ReceiveEvent build a fresh broker.
            messageBroker.Dispose();
            messageBrokers.Remove(t.GetHashCode());
        }
    }
}
