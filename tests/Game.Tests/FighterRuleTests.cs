using System.Collections.Generic;
using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The rules fighters, bots, modes and spawn points follow.
public class FighterRuleTests : PlayTest
{
    /// <summary>
    /// Loads the prefab from Resources when a path is given, else makes an empty object.
    /// GetOrAddComponent reuses any Rigidbody2D or Fxxker the prefab already has.
    /// </summary>
    static Fxxker Body(string prefab = null)
    {
        var go = prefab == null ? new GameObject("body") : (GameObject)Object.Instantiate(Resources.Load(prefab));
        go.GetOrAddComponent<Rigidbody2D>();
        return go.GetOrAddComponent<Fxxker>();
    }

    // Bot at the origin, the nearest player at (targetX, 0) (none when 0).
    [Theory]
    [InlineData(0, "daze", 3f, 0f, 0f, 0f, false)]
    [InlineData(0, "daze", -2f, 0f, -1f, 0f, false)]
    [InlineData(0, "tired", 4f, 0f, 0f, 0f, false)]
    [InlineData(0, "tired", 3f, 0f, 1f, 0f, false)]
    [InlineData(0, "trap", 4f, 0f, 1f, -0.05f, false)]
    [InlineData(0, "traping", 4f, 0f, 1f, -0.05f, false)]
    [InlineData(0, "trap", 2f, 0f, 1f, -0.05f, false)]
    [InlineData(0, "trap", 1f, 1f, 0.9925f, 0.1219f, true)]
    [InlineData(0, "", 5f, 1f, 0.9925f, -0.1219f, false)]
    [InlineData(9, "", 5f, 1f, 0.9816f, -0.1908f, false)]
    [InlineData(9, "", -5f, 1f, 0.9816f, 0.1908f, false)]
    [InlineData(0, "", 5f, 0.5f, 1f, 0f, false)]
    [InlineData(0, "", 0f, 1f, 0f, 0f, false)]
    public void BotInputFollowsLevelStateAndDistance(int level, string state, float targetX, float inputX, float x, float y, bool traping)
    {
        // A targetX of 0 leaves no Player-tagged object, so findPlayer has nobody to find.
        if (targetX != 0)
        {
            new GameObject("target") { tag = "Player" }.transform.position = new Vector3(targetX, 0, 0);
        }
        var bot = Body().gameObject.AddComponent<BotFxxker>();
        (bot.level, bot.isDaze, bot.isTired, bot.isTrap, bot.isTraping) = (level, state == "daze", state == "tired", state == "trap", state == "traping");
        bot.fxxker.SetInput(new Vector2(inputX, 0));
        // The input and the nearest player must both be set before GetInputDirection reads them.
        bot.fxxker.findPlayer();
        var input = bot.GetInputDirection();
        // The turned rows are unit vectors: (0.9925, ±0.1219) is 7° off the x axis, and level 9's
        // (0.9816, ±0.1908) is 11° off. Rounding to four places lets them compare exactly.
        Assert.Equal((x, y, traping), ((float)System.Math.Round(input.x, 4), (float)System.Math.Round(input.y, 4), bot.isTraping));
    }

    [Theory]
    [InlineData(-30f, 330f)]
    [InlineData(725f, 5f)]
    [InlineData(360f, 360f)]
    [InlineData(-360f, 0f)]
    public void FixedAngleWrapsInto0To360(float angle, float expected)
    {
        // 360 stays 360 while -360 gives 0, so the result range keeps its upper end.
        Assert.Equal(expected, Body().getFixedAngle(angle));
    }

    [Theory]
    [InlineData(10f, 350f, 20f)]
    [InlineData(350f, 10f, -20f)]
    [InlineData(90f, 0f, 90f)]
    [InlineData(0f, 180f, -180f)]
    public void MotorSpeedIsTheShortestSignedAngle(float joint, float target, float expected)
    {
        // The rows fit joint minus target wrapped into [-180, 180): 10 − 350 = −340 gives 20, and
        // 0 − 180 stays −180.
        Assert.Equal(expected, Body().getMotorSpeed(joint, target), 3);
    }

    [Theory]
    [InlineData(0f, 0f, 0f, 0f, false, 0f, 0f)]
    [InlineData(0.05f, 0f, 30f, 1f, true, 0f, 0f)]
    [InlineData(1f, 0f, 0f, 0f, true, 800f, 50f)]
    [InlineData(0f, 1f, 10f, 1.5f, true, -333.333f, 16.667f)]
    [InlineData(0f, 0.5f, 0f, 0f, true, 0f, 16.667f)]
    public void MotorsFollowTheInput(float x, float y, float jointAngle, float translation, bool useMotor, float hingeSpeed, float sliderSpeed)
    {
        var body = Body("Prefabs/Characters/Kight");
        body.SetWeapon(((GameObject)Object.Instantiate(Resources.Load("Prefabs/Weapon/Hammer"))).GetComponent<Rigidbody2D>());
        var (hinge, slider) = (body.hingJoint, body.sliderJoint);
        (hinge.jointAngle, hinge.useMotor, slider.jointTranslation) = (jointAngle, !useMotor, translation);
        // useMotor starts opposite to each row's expectation and both speeds start at 5, so every
        // assertion sees a value that the frame wrote.
        hinge.motor = slider.motor = new JointMotor2D { motorSpeed = 5 };
        body.SetInput(new Vector2(x, y));
        Player.Frame();
        Assert.Equal(useMotor, hinge.useMotor);
        Assert.Equal(hingeSpeed, hinge.motor.motorSpeed, 2);
        Assert.Equal(sliderSpeed, slider.motor.motorSpeed, 2);
    }

    // Spawn points at x 0, 10, 20; a player within 4 blocks a point.
    [Theory]
    [InlineData(new float[0], new[] { 0f, 10f, 20f })]
    [InlineData(new[] { 1f, 13f }, new[] { 20f })]
    [InlineData(new[] { 3f, 10f, 24f }, new[] { 0f, 10f, 20f })]
    public void SpawnPointIsAFreeOneOrAnyWhenAllAreBlocked(float[] players, float[] expected)
    {
        foreach (var x in new[] { 0f, 10f, 20f })
        {
            new GameObject("spawn").AddComponent<SpawnPoint>().transform.position = new Vector3(x, 50, 0);
        }
        foreach (var x in players)
        {
            new GameObject("player") { tag = "Player" }.transform.position = new Vector3(x, 50, 0);
        }
        // Seeding makes the 40 draws repeatable. With players at 1 and 13, only the point at 20 is
        // more than 4 away. With players at 3, 10 and 24, every point is blocked, so all three
        // come up.
        Random.InitState(1);
        var chosen = Enumerable.Range(0, 40).Select(_ => GameUtil.getSpawnPoint().x).Distinct().OrderBy(x => x);
        Assert.Equal(expected, chosen);
    }

    // Hits on the victim by a, b or itself (v), in order; credit: 10 + 20% (last) and 10 + 10% (second) of its score.
    [Theory]
    [InlineData("time", 120, "ab", 22, 34)]
    [InlineData("endless", 120, "ab", 22, 34)]
    [InlineData("time", 50, "aba", 20, 15)]
    [InlineData("endless", 50, "aav", 20, 0)]
    public void KillCreditGoesToTheLastTwoAttackers(string mode, int victimScore, string hits, int scoreA, int scoreB)
    {
        Play(mode);
        var (a, b, v) = (Bots[0], Bots[1], Bots[2]);
        SetScore(v, victimScore);
        foreach (var hit in hits)
        {
            Hit(hit == 'a' ? a : hit == 'b' ? b : v, v);
        }
        Kill(v);
        // From the rule above: on 120 with hits a, b, b gets 10 + 24 = 34 and a gets 10 + 12 = 22.
        // On 50 with a, b, a, a is last (20) and b is second (15). A self-hit by v earns nothing,
        // so with a, a, v, a is last and b gets 0.
        Assert.Equal((scoreA, scoreA > 0 ? 1 : 0, scoreB, scoreB > 0 ? 1 : 0), (a.score.score, a.score.kill, b.score.score, b.score.kill));
        Player.Frame();
        // After one frame the victim still exists in time mode and is gone in endless mode.
        Assert.Equal(mode == "time", v != null);
    }

    [Theory]
    [InlineData(300, 1.2649f)]
    [InlineData(1500, 2f)]
    public void FighterGrowsWithTheSquareRootOfItsScore(int score, float scale)
    {
        Play("time");
        SetScore(Me, score);
        Player.RunFor(1.1f);
        // Both rows fit √(1 + score / 500): 300 gives √1.6 ≈ 1.2649 and 1500 gives √4 = 2. The
        // hinge torque is multiplied by this factor and the camera's pixels per unit are divided
        // by it.
        Assert.Equal(scale, Me.fxxker.currentScale, 3);
        Assert.Equal(scale, Me.transform.localScale.y, 3);
        Assert.Equal(1000 * scale, Me.fxxker.hingJoint.motor.maxMotorTorque, 0);
        Assert.Equal(32 / scale, Find<ProCamera2DPixelPerfect>().PixelsPerUnit, 2);
    }

    [Fact]
    public void FighterWithItsOwnHingeScalesItsTorque()
    {
        var body = Body();
        var hinge = body.gameObject.AddComponent<HingeJoint2D>();
        hinge.motor = new JointMotor2D { maxMotorTorque = 1000 };
        // SetScale(2) must also scale a hinge the test added itself, doubling 1000 to 2000.
        body.SetScale(2);
        Player.RunFor(1.1f);
        Assert.Equal(2000, hinge.motor.maxMotorTorque, 0);
    }

    [Theory]
    [InlineData("endless")]
    [InlineData("time")]
    public void ModeRemovesExtraBotsOneACheck(string mode)
    {
        Play(mode);
        for (int i = 0; i < 2; i++)
        {
            FxxkerPlayManager.Instance.CreateFxxker("Prefabs/Characters/Kight", "Prefabs/Weapon/Hammer", "Extra", null, true);
        }
        // Two extras make 6. One goes each half second until the mode's 4 fighters remain, 3 of
        // them bots.
        Assert.Equal(6, Fighters.Length);
        Player.RunFor(0.5f);
        Assert.Equal(5, Fighters.Length);
        Player.RunFor(0.5f);
        Assert.Equal((4, 3), (Fighters.Length, Bots.Length));
    }
}
