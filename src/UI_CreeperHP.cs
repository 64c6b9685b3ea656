using UnityEngine;

/// <summary>
/// Has no behaviour; the health label is set by UI_CreeperController.
/// </summary>
public class UI_CreeperHP : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
