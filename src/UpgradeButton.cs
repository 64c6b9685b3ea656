/*
 * Shows one upgrade's name, its level against the current tier's cap, and its next price, redrawn
 * whenever UpgradeManager raises its static UpgradeUpdate event.
 */
using TMPro;
using UnityEngine;

public class UpgradeButton : MonoBehaviour
{
    [SerializeField] public int button_id;
    [SerializeField] public int upgrade_tier;
    [SerializeField] private TMP_Text upg_name;

    [SerializeField] private TMP_Text progress;
    [SerializeField] private TMP_Text price;
    // Start is called before the first frame update
    void Start()
    {
        UpgradeManager.UpgradeUpdate += UpdateInfo;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnDestroy()
    {
        // The event is static and outlives this scene, so the handler must be removed along with
        // the button.
        UpgradeManager.UpgradeUpdate -= UpdateInfo;
    }

    private void UpdateInfo()
    {
        upg_name.text = UpgradeManager.upgradeList[button_id].name;
        // upgrade_tier counts from 1, so tier 1 reads maxlevel_tier[0]; e.g. radius at level 5 on
        // tier 1 shows 5/5 and the price "max".
        progress.text = $"{UpgradeManager.upgradeList[button_id].curLevel}/{UpgradeManager.upgradeList[button_id].maxlevel_tier[upgrade_tier - 1]}";
        if (UpgradeManager.upgradeList[button_id].curLevel >= UpgradeManager.upgradeList[button_id].maxlevel_tier[upgrade_tier - 1])
        {
            price.text = "max"; return;
        }
        price.text = UpgradeManager.upgradeList[button_id].price[UpgradeManager.upgradeList[button_id].curLevel].ToString() + " пороха";
    }


}
