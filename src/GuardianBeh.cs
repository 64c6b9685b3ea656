/*
 * Turns a guard toward the player while the player is in range and fires arrows on a reload timer.
 * FixedUpdate compares the squared distance to the squared range. While in range it calls
 * RotateToPlayer every physics step, and the isReload flag lets only one wait-then-shoot cycle run
 * at a time.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;

public class GuardianBeh : MonoBehaviour
{
    [SerializeField] private Transform player;
    [SerializeField] private float distance = 25f;
    [SerializeField] private GameObject arrow;
    [SerializeField] private float distanceToPlayer;
    private bool isPlayerNearby;
    private bool isReload;
    
    // Start is called before the first frame update
    void Start()
    {
        isPlayerNearby = false;
        isReload = false;
    }

    private void FixedUpdate()
    {
        // Holds the squared distance, so the 5 checked in RotateToPlayer means about 2.24 units.
        distanceToPlayer = (player.position - transform.position).sqrMagnitude;
        if (distanceToPlayer <= distance*distance)
        {
            if (!isPlayerNearby)
            {
                isPlayerNearby = true;
                Debug.Log("Обнаружен");
            }
            RotateToPlayer();
        }
        else
        {
            if (isPlayerNearby)
            {
                Debug.Log("ушел");
                isPlayerNearby = false;
            }
            
        }
    }

    private async void RotateToPlayer()
    {
        transform.LookAt(player.position);
        if (!isReload)
        {
            isReload = true;
            if(distanceToPlayer < 5)
                await UniTask.WaitForSeconds(1);
            else
                await UniTask.WaitForSeconds(2f);
            if (!this) return;
            // Range is checked again after the wait, so a player who has left gets no shot.
            if(isPlayerNearby)
                Shoot();
            isReload = false;

        }
    }

    private async void Shoot()
    {
        
        var obj = Instantiate(arrow, new Vector3(transform.localPosition.x + 3, transform.localPosition.y, transform.localPosition.z), Quaternion.identity);
        obj.transform.localRotation = transform.localRotation;
        // Aims two units ahead of where the player faces; the arrow is removed 5 s later whether
        // or not it hit.
        obj.transform.DOMove(player.transform.position + player.transform.forward * 2, 1f);
        Debug.Log("pew");
        await UniTask.WaitForSeconds(5);
        Destroy(obj.gameObject);
    }
}
