/*
 * Networked match object identified by ownerId and unitId. It registers itself with UnitsManager
 * in Start and puts its unitId on every match message it sends. It raises OnUnitDestroy when
 * destroyed. isMine holds when the local user owns it, or when it has no owner and this client is
 * the host.
 */
using System;
using UnityEngine;

public class Unit : MonoBehaviour {

    public string ownerId;

    public long unitId;

    public MatchMessageUnitSpawned matchMessageSpawned;

    public bool isMine {
        get {
            return isOwner || isHost;
        }
    }

    public bool isOwner {
        get {
            // A MatchCommunicationManager instance that tests false makes this false.
            return Singleton<MatchCommunicationManager>.Instance && this.ownerId == Singleton<MatchCommunicationManager>.Instance.MyUserId;
        }
    }

    public bool isHost {
        get {
            return string.IsNullOrEmpty(this.ownerId) && Singleton<MatchCommunicationManager>.Instance && Singleton<MatchCommunicationManager>.Instance.IsHost;
        }
    }

    public bool IsDestroyed { get; protected set; }

    void Start() {
        Singleton<UnitsManager>.Instance.AddUnit(this.ownerId, this.unitId, this);
    }

    /// <summary>
    /// Overwrites obj.unitId with this unit's id, so callers need not set it; by default it targets
    /// all.
    /// </summary>
    public void SendMatchStateMessage<T>(T obj, MatchMessageTargetType targetType = MatchMessageTargetType.All) where T : MatchMessage {
        obj.unitId = unitId;
        Singleton<MatchCommunicationManager>.Instance.SendMatchStateMessage(obj,targetType);
    }

    /// <summary>
    /// Starts with an empty delegate so OnDestroy can invoke it without a null check.
    /// </summary>
    public event Action<Unit> OnUnitDestroy = delegate {};

    protected void OnDestroy() {
        Debug.Log("OnDestroy");
        // Set before handlers run, so they already see the unit as destroyed.
        IsDestroyed = true;
        OnUnitDestroy(this);
    }

}
