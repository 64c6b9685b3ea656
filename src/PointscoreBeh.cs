/*
 * Makes a dropped score pickup home in on the object named Creeper. Its collider stays off for 1.5
 * s, then each physics step starts a new one-second tween toward the creeper's current position.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;

public class PointscoreBeh : MonoBehaviour
{
    private bool isSpawned;
    private Transform creep;
    // Start is called before the first frame update
    async void Start()
    {
        this.gameObject.GetComponent<BoxCollider>().enabled = false;
        await UniTask.WaitForSeconds(1.5f);
        if (!this) return;
        isSpawned = true;
        creep = GameObject.Find("Creeper").transform;
        this.gameObject.GetComponent<BoxCollider>().enabled = true;
        
    }

    private void FixedUpdate()
    {
        if (isSpawned)
          transform.DOMove(creep.transform.position, 1).SetEase(Ease.OutCubic).SetAutoKill();
    }

    private void OnDestroy()
    {
        isSpawned = false;
    }
}
