/*
 * Drives the game through Program.Command, as the console host would, and checks what it prints,
 * the labels' texts and the scripts' fields. NewGame puts UpgradeManager's statics back by
 * reflection and calls Program.Start, whose first frame removes the previous game's root objects
 * and builds the Upgrades scene. StartRun then buys upgrades with clicks and presses Return to
 * reach the Level scene. Objects and labels are found by the names Program's builders give, and
 * private fields are read by name, so renaming either breaks these tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

// The scripts' statics live for the whole process, as in a Unity session, so each test starts a new game.
public class GameTests
{
    /// <summary>
    /// Static is included so that the same flags let Reset write UpgradeManager's statics and let
    /// Field read instance fields.
    /// </summary>
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// Console.Out is replaced on every call, so the text returned holds only what these commands
    /// printed, Debug.Log messages included.
    /// </summary>
    static string Run(params string[] commands)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        foreach (var command in commands) Program.Command(command);
        return output.ToString();
    }

    static void Reset()
    {
        UpgradeManager.upgradeList.Clear();
        // Puts back the values a fresh game starts from: no upgrades, upgrade count 0, 3 powder,
        // tier 1.
        foreach (var (name, value) in new (string, object)[] { ("isInit", false), ("upg_count", 0), ("powderBalance", 3), ("tier_number", 1) })
            typeof(UpgradeManager).GetField(name, Any).SetValue(null, value);
    }

    static void NewGame(int balance = 3)
    {
        Reset();
        Program.Start();
        UpgradeManager.powderBalance = balance;
    }

    // A new game whose upgrades are bought with those clicks, then a run started with Return.
    static CreeperBeh StartRun(int balance = 3, params string[] clicks)
    {
        NewGame(balance);
        // After Return, the scene changes at the end of that frame and the Level's behaviours
        // start in the next; 0.1 s gives five frames for that.
        Run(clicks.Append("press Return").Append("wait 0.1").ToArray());
        return Creeper;
    }

    static object Field(object target, string name) => target.GetType().GetField(name, Any).GetValue(target);
    static string Label(string name) => GameObject.Find(name).GetComponent<TMP_Text>().text;
    static CreeperBeh Creeper => Program.Find<CreeperBeh>();

    [Fact]
    public void TheExampleShowsTheUpgradesScreenThenTheLevel()
    {
        // Reset alone is enough here, because Main calls Program.Start itself.
        Reset();
        Console.SetIn(new StringReader("show\npress Return\nwait 2\nshow\n"));
        var output = new StringWriter();
        Console.SetOut(output);
        Program.Main();
        var text = output.ToString();
        string[] names = { "Радиус", "Сила взрыва", "Здоровье", "Скорость крипера", "Съедобные цветы" };
        int[] caps = { 5, 5, 3, 3, 1 }, prices = { 1, 3, 2, 5, 50 };
        Assert.Contains("Balance: Баланс: 3", text);
        for (int i = 0; i < 5; i++)
            Assert.Contains($"Tier1 Button{i} name: {names[i]}\nTier1 Button{i} progress: 0/{caps[i]}\nTier1 Button{i} price: {prices[i]} пороха", text);
        // Labels print before positions, and roots print in creation order, so the creeper's line
        // comes right before the HUD's.
        Assert.Contains("HP: 5/5\nScore: Score: 0\nCreeper (0, 0, 0)\nHUD (0, 0, 0)", text);
    }

    [Fact]
    public void BuyingSpendsPowderUntilTheBalanceOrTheTiersCapStopsIt()
    {
        NewGame();
        Run("click 0");
        Assert.Equal(("Баланс: 2", "1/5", "2 пороха"), (Label("Balance"), Label("Tier1 Button0 progress"), Label("Tier1 Button0 price")));
        // Button 1 costs 3 and only 2 powder is left, so the purchase is refused with a message
        // and nothing changes.
        Assert.Contains("мало пороха", Run("click 1"));
        Assert.Equal((2, 0), (UpgradeManager.powderBalance, UpgradeManager.upgradeList[1].curLevel));
        UpgradeManager.powderBalance = 1000;
        Run("click 4", "click 4");
        // Button 4 costs 50 and caps at level 1, so the second click buys nothing: 1000 - 50 =
        // 950.
        Assert.Equal(("1/1", "max", 950), (Label("Tier1 Button4 progress"), Label("Tier1 Button4 price"), UpgradeManager.powderBalance));
    }

    [Fact]
    public void SeventeenPurchasesShowTheEvolveButtonWhichOpensTier2()
    {
        NewGame(1000);
        // Buys each tier-1 button up to its cap: 5 + 5 + 3 + 3 + 1 = 17 clicks.
        var clicks = new[] { 5, 5, 3, 3, 1 }.SelectMany((count, id) => Enumerable.Repeat($"click {id}", count)).ToArray();
        // Skipping the first click leaves 16 purchases, one short, so evolve does nothing and the
        // button stays hidden.
        Assert.DoesNotContain("EvolveButton", Run(clicks.Skip(1).Append("click evolve").Append("show").ToArray()));
        Assert.Equal(1, UpgradeManager.tier_number);
        Assert.Contains("EvolveButton", Run("click 0", "show"));
        // A run and a return rebuild the Upgrades scene, and the button must be shown again.
        Assert.Contains("EvolveButton", Run("press Return", "wait 0.1", "press Escape", "wait 0.1", "show"));
        var screen = Run("click evolve", "show");
        Assert.Equal(2, UpgradeManager.tier_number);
        // Levels carry over into tier 2 under its own caps: the level-5 radius stands at 5 of 10.
        Assert.Contains("Tier2 Button0 progress: 5/10", screen);
        Assert.Contains("Tier2 Button2 progress: 3/7", screen);
        Assert.DoesNotContain("Tier1", screen);
        Assert.DoesNotContain("EvolveButton", screen);
        Assert.DoesNotContain("EvolveButton", Run("press Return", "wait 0.1", "press Escape", "wait 0.1", "show"));
    }

    [Fact]
    public void ReturnStartsARunWithTheUpgradedStats()
    {
        var creeper = StartRun(1000, "click 0", "click 1", "click 2", "click 3");
        // The sphere's localScale x, which is also its collider's diameter, shows the radius
        // level.
        Assert.Equal(3.2f, ((GameObject)Field(creeper, "boomSphere")).transform.localScale.x);
        Assert.Equal((7f, 7.5f, 5.5f, false), (creeper.creeper_damage, creeper.creeper_health, creeper.speed, creeper.canEatFlowers));
    }

    [Fact]
    public void TheAxesWalkTheCreeperAtItsSpeed()
    {
        StartRun();
        Run("move 1 0 1");
        var animator = Creeper.GetComponentInChildren<Animator>();
        // One second at Horizontal 1 must move the creeper 5 along x, to two decimals, so its base
        // speed is 5 a second.
        Assert.Equal(5, Creeper.transform.position.x, 2);
        Assert.Equal("Go", animator.trigger);
        Run("wait 0.02");
        // One frame after the axes go back to 0, the last trigger set is Idle.
        Assert.Equal("Idle", animator.trigger);
    }

    [Fact]
    public void SpaceWarnsThenBlastsForFifteenHealthAndTheLastBlastKills()
    {
        // Three health levels take health from 5 to 17.5, with 2.5 each, as 7.5 after one level
        // shows elsewhere. One blast then leaves 17.5 - 15 = 2.5.
        var creeper = StartRun(100, "click 2", "click 2", "click 2");
        var sphere = (GameObject)Field(creeper, "boomSphere");
        var mesh = (SkinnedMeshRenderer)Field(creeper, "_meshRenderer");
        // A second Space while the first blast is still pending prints a message instead of
        // starting another.
        Assert.Contains("boom in process", Run("press Space", "press Space"));
        Assert.Same(Field(creeper, "mat_beforeBoom"), mesh.material);
        Run("wait 1");
        Assert.Equal((true, 2.5f), (sphere.activeSelf, creeper.creeper_health));
        Assert.Same(Field(creeper, "mat_default"), mesh.material);
        Run("wait 0.3");
        Assert.False(sphere.activeSelf);
        // The second blast would go below zero, and health is expected to stop at 0.
        Run("press Space", "wait 1");
        Assert.Equal(0f, creeper.creeper_health);
        Assert.Same(Field(creeper, "mat_black"), mesh.material);
        // Once health is 0, Space starts no blast and the axes no longer move the creeper.
        Assert.DoesNotContain("boom", Run("wait 0.3", "press Space", "move 1 0 1"));
        Assert.Equal(0f, creeper.transform.position.x);
    }

    [Fact]
    public void BlastsAtTheThresholdDamageAndDropPointsUpToGain()
    {
        var creeper = StartRun();
        // Health is raised so that the blasts don't end the run.
        creeper.creeper_health = 1000;
        var (crate, present, block) = (GameObject.Find("Crate").GetComponent<DestructableBeh>(), GameObject.Find("Present").GetComponent<DestructableBeh>(), GameObject.Find("Block").GetComponent<DestructableBeh>());
        Assert.Contains("not enough power", Run("press Space", "wait 1.1"));
        // At base damage the crate, threshold 5, loses 5 of its 10 health and still has 2 of its 5
        // points to drop. The block, threshold 10, stays at 50.
        Assert.Equal((5f, 2, 50f), (crate.health, (int)Field(crate, "gain_remained"), block.health));

        // The private flag is set by reflection so the destroyed present also leaves a
        // Present(Clone) behind.
        present.GetType().GetField("isPresentInsidePresent", Any).SetValue(present, true);
        creeper.creeper_damage = 100;
        Run("wait 0.3", "press Space", "wait 1.1");
        Assert.Null(GameObject.Find("Crate"));
        Assert.Null(GameObject.Find("Present"));
        Assert.Null(GameObject.Find("Block"));
        Assert.NotNull(GameObject.Find("Present(Clone)"));
        int points = Engine.scene.Count(g => g.name == "ScorePoint(Clone)") + creeper.powder_score;
        // Each dropped point is either still a ScorePoint(Clone) or already counted in
        // powder_score. The total is the crate's 5, the present's gain and the block's 5.
        Assert.Equal(5 + (int)Field(present, "gain") + 5, points);
    }

    [Fact]
    public void ScorePointsFlyToTheCreeperAndEachAddsOnePowder()
    {
        var creeper = StartRun();
        creeper.creeper_health = 1000;
        Run("press Space", "wait 1.1");
        var points = Engine.scene.Where(g => g.name == "ScorePoint(Clone)").ToList();
        Assert.NotEmpty(points);
        Run("wait 1.3");
        // After 1.3 s more, every point is still more than 2 units (squared distance 4) from the
        // creeper.
        Assert.All(points, p => Assert.True((p.transform.position - creeper.transform.position).sqrMagnitude > 4));
        Run("wait 2");
        Assert.Equal(points.Count, creeper.powder_score);
        // Two seconds later, each point has reached the creeper, added one to powder_score and
        // left the scene.
        Assert.DoesNotContain(points, Engine.scene.Contains);
    }

    [Fact]
    public void PizzaGivesPowderArrowsHurtAndKillAndFlowersHealOnlyWhenUpgraded()
    {
        var creeper = StartRun(3, "click 2");
        Run("wait 2.9");
        // One health level gives 7.5. After 2.9 s near the guardian, 2.5 is left, which the test
        // puts down to arrows.
        Assert.Equal(2.5f, creeper.creeper_health);
        Run("move -1 0 1");
        // The walk takes the creeper to x -5, where the flower is. Without the flower upgrade,
        // health stays the same and the flower remains.
        Assert.Equal(2.5f, creeper.creeper_health);
        Assert.NotNull(GameObject.Find("Flower"));
        Run("move 1 1 1");
        // From x -5, one second of (1, 1) ends at (0, 0, 5), the pizza's spot.
        Assert.InRange(creeper.powder_score, 99, 124);

        // The pizza's powder pays for the 50-powder flower upgrade. The new run walks back to the
        // flower, which now heals and is used up.
        Run("press Escape", "wait 0.1", "click 4", "press Return", "wait 0.1", "move -1 0 1");
        Assert.Equal((true, 9.5f), (Creeper.canEatFlowers, Creeper.creeper_health));
        Assert.Null(GameObject.Find("Flower"));
        Run("wait 4", "move 1 0 1");
        Assert.Equal(0f, Creeper.creeper_health);
        // The creeper dies standing at the flower's spot, and afterwards the axes don't move it
        // from x -5.
        Assert.Equal(-5, Creeper.transform.position.x, 2);
    }

    [Fact]
    public void TheGuardianShootsAtAPlayerInRangeOnly()
    {
        StartRun().creeper_health = 1000;
        Run("wait 2");
        var arrow = GameObject.Find("Arrow(Clone)");
        Assert.NotNull(arrow);
        // The guardian at (-3, -20) looks at the creeper at the origin: d = (3, 20), and atan2(3,
        // 20) is about 8.53 degrees.
        Assert.Equal(8.53, GameObject.Find("Guardian").transform.rotation.eulerAngles.y, 1);
        Run("wait 5");
        Assert.DoesNotContain(arrow, Engine.scene);
        // At speed 5 this ends at z 6, about 26.2 from the guardian instead of 20.2, so no arrow
        // comes in six seconds.
        Run("move 0 1 1.2", "wait 6");
        Assert.DoesNotContain(Engine.scene, g => g.name == "Arrow(Clone)");
    }

    [Fact]
    public void TheAnimalWandersInEveryDirection()
    {
        StartRun();
        var body = GameObject.Find("Animal").GetComponent<Rigidbody>();
        var seen = Enumerable.Range(0, 120).Select(_ => { Run("wait 0.5"); return body.velocity; }).ToList();
        // The animal's speed is 2, so each component is expected to be -2, 0 or 2 across the 120
        // half-second samples.
        Assert.All(seen, v => Assert.True(v.x is -2 or 0 or 2 && v.z is -2 or 0 or 2));
        Assert.Contains(seen, v => v.x > 0);
        Assert.Contains(seen, v => v.z > 0);
    }

    [Fact]
    public void TheVillagerWandersFasterNearThePlayer()
    {
        StartRun();
        var villager = GameObject.Find("Villager");
        List<Vector3> Sample(float x, float z) => Enumerable.Range(0, 20).Select(_ =>
        {
            // The villager is put back before each sample, so every velocity reflects that one
            // distance: about 14.1 from the creeper near, about 70.7 far.
            villager.transform.position = new Vector3(x, 0, z);
            Run("wait 0.5");
            return villager.GetComponent<Rigidbody>().velocity;
        }).ToList();
        var near = Sample(-10, 10);
        var far = Sample(-50, 50);
        Assert.Contains(near, v => v.sqrMagnitude > 0);
        Assert.All(near, v => Assert.True(v.x % 3 == 0 && v.z % 3 == 0));
        Assert.Contains(far, v => v.sqrMagnitude > 0);
        Assert.All(far, v => Assert.True(Math.Abs(v.x) <= 1 && Math.Abs(v.z) <= 1));
    }

    [Fact]
    public void TheHudFollowsTheCreepersHealthAndScore()
    {
        StartRun(3, "click 2");
        // One health level shows as 7.5/7.5.
        Assert.Equal(("7.5/7.5", "Score: 0"), (Label("HP"), Label("Score")));
        Run("wait 3");
        Assert.Equal("2.5/7.5", Label("HP"));
        // The creeper walks to the flower's spot and then to the pizza's, which adds the powder
        // shown as Score.
        Run("move -1 0 1", "move 1 1 1");
        Assert.InRange(Creeper.powder_score, 99, 124);
        Assert.Equal($"Score: {Creeper.powder_score}", Label("Score"));
    }

    [Fact]
    public void EscapeBanksTheRunsPowderIntoTheBalance()
    {
        StartRun();
        // One second of Vertical 1 reaches the pizza at z 5.
        Run("move 0 1 1");
        int powder = Creeper.powder_score;
        // Escape banks the run's powder on top of the starting 3.
        Assert.Contains($"Balance: Баланс: {3 + powder}", Run("press Escape", "wait 0.1", "show"));
    }

    [Fact]
    public void TheHealthUpgradeCanBeBoughtPastLevel13()
    {
        NewGame();
        var health = UpgradeManager.upgradeList[2];
        health.curLevel = 13;
        UpgradeManager.upgradeList[2] = health;
        UpgradeManager.tier_number = 3;
        UpgradeManager.powderBalance = 1000;
        // Start runs again so that the rebuilt screen shows tier 3 and level 13. The prices
        // expected then are 115 and 120: 1000 - 115 = 885, then 885 - 120 = 765.
        Program.Start();
        Assert.Equal("115 пороха", Label("Tier3 Button2 price"));
        Run("click 2");
        Assert.Equal(("14/15", "120 пороха", 885), (Label("Tier3 Button2 progress"), Label("Tier3 Button2 price"), UpgradeManager.powderBalance));
        Run("click 2");
        Assert.Equal(("15/15", "max", 765), (Label("Tier3 Button2 progress"), Label("Tier3 Button2 price"), UpgradeManager.powderBalance));
    }
}
