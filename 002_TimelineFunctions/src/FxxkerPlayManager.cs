/*
 * Spawns the local player's fighter once the match starts. It announces the start to the UI,
 * records the start time and sends a spawn message for everyone with the chosen character, weapon
 * and name.
 */
using UnityEngine;
public class FxxkerPlayManager : Singleton<FxxkerPlayManager>
{
    public string prefabPath = "NakamaFxxkerPlayer";
    public float timerStart { get; private set; }

    void Start()
    {
        // If the game has already started, the handler runs at once instead of waiting for the
        // event.
        if (!Singleton<MatchCommunicationManager>.Instance.GameStarted)
        {
            Singleton<MatchCommunicationManager>.Instance.OnGameStarted += OnGameStarted;
        }
        else
        {
            OnGameStarted();
        }
    }

    private void OnGameStarted()
    {
        Doozy.Engine.GameEventMessage.SendEvent("StartGame");
        // Unscaled time keeps this timestamp independent of Time.timeScale.
        timerStart = Time.unscaledTime;
        var character = Singleton<GameDataManager>.Instance.GetCurrentProductData(ProductCategory.Character);
        var weapon = Singleton<GameDataManager>.Instance.GetCurrentProductData(ProductCategory.Weapon);
        // Falls back to the username when no display name is set.
        string name =Singleton<GameDataManager>.Instance.user.DisplayName == null? Singleton<GameDataManager>.Instance.user.Username: Singleton<GameDataManager>.Instance.user.DisplayName;
        CreateFxxker(character.prefabPath,weapon.prefabPath,name, Singleton<MatchCommunicationManager>.Instance.MyUserId,false);
    }

    /// <summary>
    /// Sends a MatchMessageUnitSpawned to all players. Its args follow the order
    /// NakamaFxxker.OnSpawn reads: character prefab, weapon prefab, display name, bot flag. A fresh
    /// unit id and spawn point are taken for each call.
    /// </summary>
    public void CreateFxxker(string characterPrefab,string weaponPrefab,string displayName,string ownerId,bool isBot)
    {
        var operateSpawn = new MatchMessageUnitSpawned
        {
            prefabPath = prefabPath,
            ownerId = ownerId,
            unitId = Singleton<UnitsManager>.Instance.NewUnitId(),
            pos= GameUtil.getSpawnPoint(),
            args = new object[] { characterPrefab, weaponPrefab ,displayName,isBot}
        };

        Singleton<MatchCommunicationManager>.Instance.SendMatchStateMessage(operateSpawn, MatchMessageTargetType.All);
    }




}
