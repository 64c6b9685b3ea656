/*
 * Runs the upgrade shop. The upgrade list, powder balance and current tier are static, so they
 * survive scene loads, and the list is built once on the first Start. DoUpgrade spends powder,
 * raises one upgrade's level and raises UpgradeUpdate so each subscribed UpgradeButton redraws;
 * CreeperBeh later reads the chosen levels. When the purchase count reaches the sum of a tier's
 * caps, the evolve button appears, and TierUp opens the next tier panel with higher caps.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;


public class UpgradeManager : MonoBehaviour
{
    /// <summary>
    /// A struct, so reading it from the list gives a copy that must be stored back after a change.
    /// </summary>
    public struct Upgrade
    {
        public string name;
        public int curLevel;
        public List<int> maxlevel_tier;
        public List<int> price;
        public List<float> values;
    }

    /// <summary>
    /// UpgradeInitilization fixes the index order, and the indexes used by CreeperBeh and
    /// UpgradeButton depend on it.
    /// </summary>
    public static List<Upgrade> upgradeList = new List<Upgrade>();//все наши апгрейды

    

    public static int powderBalance = 3;
    public static int tier_number = 1;

    [SerializeField] public TMP_Text balance_text;


    [SerializeField] private GameObject[] tiers;
    [SerializeField] private GameObject evolveButton;
    public static System.Action UpgradeUpdate;
    //Обновление прогресса улучшения - уровень, цену, тип клона

    private static int upg_count = 0;

    private Upgrade NewUpgrade(string name, List<int> price, List<int> maxlevel_tier, List<float> values)
    {
        Upgrade newUpgrade = new Upgrade();
        newUpgrade.name = name;
        newUpgrade.price = price;
        newUpgrade.curLevel = 0;
        newUpgrade.values = values;
        // Each upgrade needs one cap per tier, three in all, since buttons index by upgrade_tier.
        if (maxlevel_tier.Count != 3)
        {
            Debug.LogError($"{name} - Явно не 3 тира, исправьте");
        }
        newUpgrade.maxlevel_tier = maxlevel_tier;


        string log = $"{newUpgrade.name}";
        for (int i = 0; i < newUpgrade.price.Count; i++)
        {
            log += $" {newUpgrade.price[i]}";
        }
        return newUpgrade;
    }

    // Start is called before the first frame update

    private static bool isInit = false;
    void Start()
    {
        // The static flag keeps the list from being appended to again when the scene reloads.
        if (!isInit)
        {
            isInit = true;
            UpgradeInitilization();
        }
        TierSet();
        UpgradeUpdate?.Invoke();
        
        balance_text.text = $"Баланс: {powderBalance}";
        // 17 is the sum of the tier-1 caps (5+5+3+3+1) and 36 the sum of the tier-2 caps
        // (10+10+7+7+2), so on return the button reappears only when every upgrade is maxed for
        // the current tier.
        if((upg_count == 17 && tier_number == 1) || (upg_count == 36 && tier_number == 2))
            evolveButton.SetActive(true);
        
    }

    private void TierSet()
    {
        tiers[0].SetActive(false);
        tiers[1].SetActive(false);
        tiers[2].SetActive(false);
        switch (tier_number)
        {
            case 1:
                tiers[0].SetActive(true); break;
            case 2:
                tiers[1].SetActive(true); break;
            case 3:
                tiers[2].SetActive(true); break;
        }
    }

    public void TierUp()
    {
        if (tier_number < 3)
        {
            evolveButton.SetActive(false);
            tier_number += 1;
            TierSet();
            // Buttons redraw so their progress shows the new tier's higher caps.
            UpgradeUpdate?.Invoke();
        }
        

    }

    
    
    private void UpgradeInitilization()
    {
        //0
        upgradeList.Add(NewUpgrade(
            "Радиус", 
            new List<int> { 1,2,5,7,10,15,20,27,34,45,60,70,80,85,90,95 }, 
            new List<int> { 5,10,15 }, 
            new List<float> { 3, 3.2f, 3.4f, 3.7f, 4f, 4.5f, 5.1f, 5.9f, 7f, 8f, 9.5f, 10f, 11f, 13, 15, 18, 18}));//основа - радиус взрыва
        //1
        upgradeList.Add(NewUpgrade(
            "Сила взрыва", 
            new List<int> { 3, 5, 10, 15, 20, 50, 70, 80, 85, 90, 95, 100, 110, 120, 130, 140}, 
            new List<int> { 5,10,15 },
            new List<float> { 5, 7, 12, 15, 20, 25, 30, 35, 40, 47, 55, 60, 70, 80, 90, 100, 120 }));//урон в очагах
        //2
        upgradeList.Add(NewUpgrade(
            "Здоровье", 
            new List<int> { 2,5, 10, 15, 35, 45, 55, 65, 75, 90, 100, 105, 110, 115, 120 }, 
            new List<int> { 3 ,7, 15}, 
            new List<float> { 5, 7.5f, 12, 17.5f, 22.5f, 28, 35, 45, 55, 70, 80, 100, 120, 150, 200, 250 }));//стартовое хп
        //3
        upgradeList.Add(NewUpgrade(
            "Скорость крипера", 
            new List<int> { 5, 10, 25, 35, 45, 55, 65, 70, 77, 88, 99 },
            new List<int> { 3,7, 10 },
            new List<float> { 5, 5.5f, 6, 6.5f, 7, 7.5f, 8, 8.5f, 10, 11, 12 }));//скорость
        //4
        upgradeList.Add(NewUpgrade(
            "Съедобные цветы", 
            new List<int> { 50, 150, 375 },
            new List<int> { 1,2,3, },
            new List<float> { 0, 2, 5, 15}));//хил с цветов
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return))
        {
            StartGame();
        }
    }

    public void DoUpgrade(UpgradeButton obj)
    {
        
        var upg = upgradeList[obj.button_id];
        // At the tier cap the click does nothing. price[curLevel] is the cost of the next level;
        // e.g. the first radius level costs 1, leaving 2 of the starting 3.
        if (upg.curLevel == upg.maxlevel_tier[obj.upgrade_tier - 1]) return;
        if (powderBalance < upg.price[upg.curLevel]) { Debug.Log("мало пороха"); return; }
        powderBalance -= upg.price[upg.curLevel];
        upg.curLevel++;
        // Without this write-back, only the copy would change.
        upgradeList[obj.button_id] = upg;
        
        balance_text.text = $"Баланс: {powderBalance}";
        upg_count++;
        // upg_count adds up across tiers, so these are the same totals as in Start.
        if(upg_count == 17 || upg_count == 36)
            evolveButton.SetActive(true);
        
        UpgradeUpdate?.Invoke();
    }

    public void StartGame()
    {
        SceneManager.LoadScene("Level");
    }

  
    
}
