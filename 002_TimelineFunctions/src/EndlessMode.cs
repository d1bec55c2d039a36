/*
 * Runs the endless mode rules on top of Mode. Every 30th frame, the host tops the tagged Player
 * count up to maxPlayers or removes one extra BotFxxker. Kills award score to the two touching
 * units and end the killed player's game. A revive respawns the player while canReviveCount lasts.
 * Update hides the shared countdown text every frame.
 */
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

public class EndlessMode : Mode
{
    void Awake()
    {
        modeName = "endless";
    }

    protected override void Start()
    {
        // base.Start registers the kill and revive subscriptions; without it, OnBeKilled and
        // OnRevive are never called.
        base.Start();

        this.UpdateAsObservable()
        .SampleFrame(30) // 0.5s
        .Subscribe(x =>
        {
            Check();
        });
    }

    // Update is called once per frame
    void Update()
    {
        if (CountdownText)
        {
            CountdownText.enabled = false;
        }
    }

    public void Check()
    {
        // Only the host adjusts the population, and only while the game is running.
        if (Singleton<MatchCommunicationManager>.Instance.IsGameOver || !Singleton<MatchCommunicationManager>.Instance.IsHost)
        {
            return;
        }
        GameObject[] units = GameObject.FindGameObjectsWithTag("Player");
        // Example: maxPlayers 8 and 5 tagged players give need 3, so three units are created in
        // this pass. With 10 players, need is -2, and one is removed per pass until the count
        // matches.
        int need = maxPlayers - units.Length;
        if (need > 0)
        {
            for (int i = 0; i < need; i++)
            {
                string prefabPath = "Prefabs/Characters/Kight";
                string weaponPath = "Prefabs/Weapon/Hammer";
                ProductData character = Singleton<ShopManager>.Instance.RandomProductByCategory(ProductCategory.Character);
                ProductData weapon = Singleton<ShopManager>.Instance.RandomProductByCategory(ProductCategory.Weapon);

                if (character == null || weapon == null)
                {
                    Debug.LogError("no character or no weapon");
                }
                else
                {
                    prefabPath = character.prefabPath;
                    weaponPath = weapon.prefabPath;
                }

                Singleton<FxxkerPlayManager>.Instance.CreateFxxker(
                    prefabPath,
                    weaponPath,
                    NameUtils.GenerateName(),
                    null,
                    true);
            }
        }
        else if (need < 0)
        {
            foreach (var item in units)
            {
                // Only objects with a BotFxxker component are removed; if none exists, the extra
                // players stay.
                BotFxxker body = item.GetComponent<BotFxxker>();
                if (body != null)
                {
                    Destroy(body.gameObject);
                    break;
                }
            }
        }
    }

    public override void OnBeKilled(NakamaFxxker fxxker, long touchUnitId1, long touchUnitId2)
    {
        print("OnBeKilled:" + touchUnitId1 + "," + touchUnitId2);
        Unit unit1 = Singleton<UnitsManager>.Instance.GetUnit(touchUnitId1);
        if (unit1 != null)
        {
            ScoreBehaviour sb = unit1.GetComponent<ScoreBehaviour>();
            // The first unit gets 10 plus 20% of the killed player's score, rounded, plus one
            // kill. A killed score of 40 adds 18. The new totals are sent to all match members.
            MatchMessageSetScore mess1 = new MatchMessageSetScore
            {
                score = sb.score + 10 + Mathf.RoundToInt(fxxker.score.score * 0.2f),
                kill = sb.kill + 1
            };
            unit1.SendMatchStateMessage(mess1, MatchMessageTargetType.All);
        }
        Unit unit2 = Singleton<UnitsManager>.Instance.GetUnit(touchUnitId2);
        if (unit2 != null)
        {
            ScoreBehaviour sb = unit2.GetComponent<ScoreBehaviour>();

            // The second unit gets 10 plus 10%, so a killed score of 40 adds 14.
            MatchMessageSetScore mess1 = new MatchMessageSetScore
            {
                score = sb.score + 10 + Mathf.RoundToInt(fxxker.score.score * 0.1f),
                kill = sb.kill + 1
            };
            unit2.SendMatchStateMessage(mess1, MatchMessageTargetType.All);
        }
        fxxker.GameOver();
    }

    public override void OnRevive(NakamaFxxker fxxker)
    {
        print("OnRevive");
        if (fxxker.canReviveCount > 0)
        {
            fxxker.canReviveCount--;
            fxxker.Respawn();
            Debug.Log("Revive");
        }
        else
        {
            fxxker.GameOver();
        }
    }
}
