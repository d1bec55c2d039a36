/*
 * Wraps four Nakama calls through NakamaManager's client, session and socket. It writes two
 * storage objects, reads the save object back for the session's user, sends a JSON chat message
 * over the channel field and calls an RPC with a JSON payload. Each method is async void, so its
 * awaited results are only logged.
 */
using Nakama;
using Nakama.TinyJson;
using System.Collections.Generic;
using UnityEngine;

public class SaveGame : MonoBehaviour
{
    private IChannel channel;

    // Start is called before the first frame update
    void Start()
    {

    }

    private async void saveGame()
    {
        // In these verbatim strings, doubled quotes become single ones, giving the JSON text that
        // Nakama storage takes as object values.
        string saveGameDataStr = @"{ ""progress"": 50 }";
        string skillsDataStr = @"{ ""skill"": 24 }";
        var writeObjects = new[] {
            new WriteStorageObject {
                Collection = "gamedata",
                Key = "savegame",
                Value = saveGameDataStr,
            },
            new WriteStorageObject {
                Collection = "stats",
                Key = "skills",
                Value = skillsDataStr,
            }
        };
        var storageWriteTask = await Singleton<NakamaManager>.Instance.Client.WriteStorageObjectsAsync(Singleton<NakamaManager>.Instance.Session, writeObjects);
        Debug.LogFormat("Successfully stored objects {0}", storageWriteTask);
    }

    private async void loadGame()
    {
        var readObjects = new[] {
            new StorageObjectId {
                // The read uses the same collection and key as the write, scoped to the current
                // session's user.
                Collection = "gamedata",
                Key = "savegame",
                UserId = Singleton<NakamaManager>.Instance.Session.UserId
            }
        };
        var storageReadTask = await Singleton<NakamaManager>.Instance.Client.ReadStorageObjectsAsync(Singleton<NakamaManager>.Instance.Session, readObjects);
        foreach (var storageObject in storageReadTask.Objects)
        {
            Debug.LogFormat("Read objects {0}", storageObject.Value);
        }
    }

    private async void checkSocket()
    {
        var data = new Dictionary<string, string> { { "hello", "world" } };
        // TinyJson turns the dictionary into a JSON object with one hello field.
        var jsonString = data.ToJson();
        await Singleton<NakamaManager>.Instance.Socket.WriteChatMessageAsync(channel, jsonString);
    }


    private async void rpcAsync()
    {
        Debug.Log("RpcAsync()");
        var json = "{\"PokemonName\": \"dragonite\"}";
        var rpcid = "wallet.wallet_update";
        // Sends the RPC id and JSON payload through NakamaManager and logs whatever comes back.
        var task = await Singleton<NakamaManager>.Instance.RpcAsync(rpcid, json);
        Debug.LogFormat("Retrieved info: {0}", task);
    }
}
