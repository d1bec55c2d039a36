// Replaces UniRx's core (Unit, MessageBroker, Subscribe, Where, SampleFrame, ReactiveProperty, SubscribeToText, AddTo).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UniRx
{
    public struct Unit
    {
        public static readonly Unit Default = new Unit();
    }

    // Delivers each message to the receivers of exactly its static type.
    public class MessageBroker : IDisposable
    {
        public static readonly MessageBroker Default = new MessageBroker();

        readonly Dictionary<Type, object> subjects = new Dictionary<Type, object>();
        bool disposed;

        public void Publish<T>(T message)
        {
            if (subjects.TryGetValue(typeof(T), out var s))
            {
                ((Subject<T>)s).OnNext(message);
            }
        }

        public IObservable<T> Receive<T>()
        {
            if (disposed)
            {
                throw new ObjectDisposedException("MessageBroker");
            }
            if (!subjects.TryGetValue(typeof(T), out var s))
            {
                subjects[typeof(T)] = s = new Subject<T>();
            }
            return (Subject<T>)s;
        }

        public void Dispose()
        {
            disposed = true;
            subjects.Clear();
        }
    }

    internal sealed class ActionDisposable : IDisposable
    {
        Action action;
        public ActionDisposable(Action action) { this.action = action; }
        public void Dispose()
        {
            var a = action;
            action = null;
            a?.Invoke();
        }
    }

    internal sealed class Observer<T> : IObserver<T>
    {
        readonly Action<T> next;
        public Observer(Action<T> next) { this.next = next; }
        public void OnNext(T value) => next(value);
        public void OnError(Exception error) => throw error;
        public void OnCompleted() { }
    }

    internal sealed class AnonymousObservable<T> : IObservable<T>
    {
        readonly Func<IObserver<T>, IDisposable> subscribe;
        public AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe) { this.subscribe = subscribe; }
        public IDisposable Subscribe(IObserver<T> observer) => subscribe(observer);
    }

    /// <summary>
    /// Only OnNext exists, unlike UniRx's Subject with OnError and OnCompleted, so no stream built
    /// on it ever ends or fails on its own.
    /// </summary>
    internal sealed class Subject<T> : IObservable<T>
    {
        readonly List<IObserver<T>> observers = new List<IObserver<T>>();

        public void OnNext(T value)
        {
            foreach (var o in observers.ToArray())
            {
                o.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            observers.Add(observer);
            return new ActionDisposable(() => observers.Remove(observer));
        }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
        {
            return source.Subscribe(new Observer<T>(onNext));
        }
    }

    public static class Observable
    {
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return new AnonymousObservable<T>(o => source.Subscribe(new Observer<T>(x =>
            {
                if (predicate(x))
                {
                    o.OnNext(x);
                }
            })));
        }

        // The source here is a per-frame stream, so every frameCount-th value is one per frameCount frames.
        public static IObservable<T> SampleFrame<T>(this IObservable<T> source, int frameCount)
        {
            return new AnonymousObservable<T>(o =>
            {
                int n = 0;
                return source.Subscribe(new Observer<T>(x =>
                {
                    if (++n % frameCount == 0)
                    {
                        o.OnNext(x);
                    }
                }));
            });
        }
    }

    [Serializable]
    public class ReactiveProperty<T> : IObservable<T>
    {
        [SerializeField]
        T value;
        Subject<T> subject;

        public T Value
        {
            get { return value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value))
                {
                    return;
                }
                this.value = value;
                subject?.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            observer.OnNext(value);
            return (subject ??= new Subject<T>()).Subscribe(observer);
        }
    }

    public static class UnityUIComponentExtensions
    {
        public static IDisposable SubscribeToText<T>(this IObservable<T> source, Text text)
        {
            return source.Subscribe(x => text.text = x.ToString());
        }
    }

    public static class DisposableExtensions
    {
        // Disposed when the component's GameObject is destroyed.
        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
        {
            // A disposable added for an object already destroyed is only stored, not disposed at
            // once as UniRx does.
            var trigger = component.GetComponent<Triggers.ObservableDestroyTrigger>();
            if (trigger == null)
            {
                trigger = component.gameObject.AddComponent<Triggers.ObservableDestroyTrigger>();
            }
            trigger.disposables.Add(disposable);
            return disposable;
        }
    }
}
