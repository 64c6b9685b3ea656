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
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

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
        Run(clicks.Append("press Return").Append("wait 0.1").ToArray());
        return Creeper;
    }

    static GameObject Object(string name) => Engine.scene.FirstOrDefault(g => g.name == name);
    static string Label(string name) => Object(name).GetComponent<TMP_Text>().text;
    static CreeperBeh Creeper => Program.Find<CreeperBeh>();

    [Fact]
    public void TheExampleShowsTheUpgradesScreenThenTheLevel()
    {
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
        Assert.Contains("HP: 5/5\nScore: Score: 0\nCreeper (0, 0, 0)\nHUD (0, 0, 0)", text);
    }

    [Fact]
    public void TheAnimalWandersInEveryDirection()
    {
        StartRun();
        var body = Object("Animal").GetComponent<Rigidbody>();
        var seen = Enumerable.Range(0, 120).Select(_ => { Run("wait 0.5"); return body.velocity; }).ToList();
        Assert.All(seen, v => Assert.True(v.x is -2 or 0 or 2 && v.z is -2 or 0 or 2));
        Assert.Contains(seen, v => v.x > 0);
        Assert.Contains(seen, v => v.z > 0);
    }

    [Fact]
    public void TheVillagerWandersFasterNearThePlayer()
    {
        StartRun();
        var villager = Object("Villager");
        List<Vector3> Sample(float x, float z) => Enumerable.Range(0, 20).Select(_ =>
        {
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
    public void TheHealthUpgradeCanBeBoughtPastLevel13()
    {
        NewGame();
        var health = UpgradeManager.upgradeList[2];
        health.curLevel = 13;
        UpgradeManager.upgradeList[2] = health;
        UpgradeManager.tier_number = 3;
        UpgradeManager.powderBalance = 1000;
        Program.Start();
        Assert.Equal("115 пороха", Label("Tier3 Button2 price"));
        Run("click 2");
        Assert.Equal(("14/15", "120 пороха", 885), (Label("Tier3 Button2 progress"), Label("Tier3 Button2 price"), UpgradeManager.powderBalance));
        Run("click 2");
        Assert.Equal((15, 765), (UpgradeManager.upgradeList[2].curLevel, UpgradeManager.powderBalance));
    }
}
