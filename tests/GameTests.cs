using System;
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

    static void Reset()
    {
        UpgradeManager.upgradeList.Clear();
        foreach (var (name, value) in new (string, object)[] { ("isInit", false), ("upg_count", 0), ("powderBalance", 3), ("tier_number", 1) })
            typeof(UpgradeManager).GetField(name, Any).SetValue(null, value);
    }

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
}
