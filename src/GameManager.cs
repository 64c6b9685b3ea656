using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    [SerializeField] private CreeperBeh _creeper;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Banks this run's powder into the static balance before the scene loads, so it
            // carries over.
            UpgradeManager.powderBalance += _creeper.powder_score;
            _creeper.powder_score = 0;
            SceneManager.LoadScene("Upgrades");
        }
    }
}
