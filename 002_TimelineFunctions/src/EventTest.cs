/*
 * Exercises the per-object event extensions by subscribing callbacks on this component and on a
 * plain Data instance. It then publishes named events carrying an (int, string) tuple to each.
 */
using UnityEngine;
using UniRx;
using System;
using UniRx.Triggers;
public class EventTest : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // 给this绑定具名方法（区分不同名字的消息，执行不同的响应）
        this.ReceiveEvent("event1",a => {
            // The cast succeeds because the published payload type is exactly
            // ValueTuple<int,string>; any other payload would give null.
            var rxEvent = a as RxEvent<ValueTuple<int,string>>;
            Debug.Log(string.Format("data = {0}, {1}, {2}", rxEvent.Name, rxEvent.Data.Item1, rxEvent.Data.Item2));
        });
        this.ReceiveEvent("event2",a => {
            var rxEvent = a as RxEvent<ValueTuple<int,string>>;
            Debug.Log(string.Format("data = {0}, {1}, {2}", rxEvent.Name, rxEvent.Data.Item1, rxEvent.Data.Item2));
        });
        // 给 this 发送 event1消息  （会被 event1消息接受到）
        this.PublishEvent("event1", new ValueTuple<int, string>(3, "change"));
        // 给 this 发送 event2消息  （会被 event2消息接受到）
        this.PublishEvent("event2", new ValueTuple<int, string>(3, "change"));

        Data data = new Data();
        // Data gets its own broker, keyed by its own hash code, so this publish never reaches the
        // component's callbacks.
        data.ReceiveEvent("event2", a => {
            var rxEvent = a as RxEvent<ValueTuple<int,string>>;
            Debug.Log(string.Format("data = {0}, {1}, {2}", rxEvent.Name, rxEvent.Data.Item1, rxEvent.Data.Item2));
        });
        // 仅会被 data 的具名方法接受到
        data.PublishEvent("event2", new ValueTuple<int, string>(3, "change"));
    }
}
public class Data
{
}
