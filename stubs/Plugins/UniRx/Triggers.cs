// Replaces UniRx.Triggers: the Update stream of a GameObject and the destroy hook behind AddTo.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx.Triggers
{
    public class ObservableUpdateTrigger : MonoBehaviour
    {
        Subject<Unit> update;

        /// <summary>
        /// Destroying the object does not complete this stream, unlike UniRx's trigger; only
        /// Dispose, say through AddTo, ends a subscription.
        /// </summary>
        void Update()
        {
            update?.OnNext(Unit.Default);
        }

        public IObservable<Unit> UpdateAsObservable()
        {
            return update ??= new Subject<Unit>();
        }
    }

    public class ObservableDestroyTrigger : MonoBehaviour
    {
        internal readonly List<IDisposable> disposables = new List<IDisposable>();

        void OnDestroy()
        {
            foreach (var d in disposables)
            {
                d.Dispose();
            }
        }
    }

    public static class ObservableTriggerExtensions
    {
        public static IObservable<Unit> UpdateAsObservable(this Component component)
        {
            var trigger = component.GetComponent<ObservableUpdateTrigger>();
            if (trigger == null)
            {
                trigger = component.gameObject.AddComponent<ObservableUpdateTrigger>();
            }
            return trigger.UpdateAsObservable();
        }
    }
}
