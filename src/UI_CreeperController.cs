/*
 * Mirrors the creeper's health and powder score into two text fields every physics step. max is
 * read once at Start, so healing from flowers can show health above it.
 */
using TMPro;
using UnityEngine;

public class UI_CreeperController : MonoBehaviour
{
    [SerializeField] private TMP_Text hp;
    [SerializeField] private TMP_Text score;

    [SerializeField] private CreeperBeh creeper;

    private float max;
    // Start is called before the first frame update
    void Start()
    {
        max = creeper.creeper_health;
        hp.text = $"{creeper.creeper_health}/{max}";
        // UpdateScore overwrites this label format on the first physics step.
        score.text = $"Очки:{creeper.powder_score}";
    }


    private void OnDestroy()
    {
        
    }

    private void FixedUpdate()
    {
        UpdateHP();
        UpdateScore();
    }

    private void UpdateHP()
    {
        hp.text = $"{creeper.creeper_health}/{max}";
    }

    private void UpdateScore()
    {
        score.text = $"Score: {creeper.powder_score}";
    }
}
