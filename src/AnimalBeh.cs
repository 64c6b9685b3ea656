/*
 * Wanders a rigidbody around the ground plane. Run picks a random direction, waits, and calls
 * itself again, while FixedUpdate turns the current direction into velocity. OnDestroy sets the
 * cancel flag, which ends the loop at its next entry.
 */
using System.Threading;
using UnityEngine;
using Cysharp.Threading.Tasks;

public class AnimalBeh : MonoBehaviour
{
    [SerializeField] private float speed;
    private Vector3 movement;
    private Rigidbody _rb;
    private CancellationTokenSource _cts;
    private bool cancel;

    // Start is called before the first frame update
    void Start()
    {
        _cts = new CancellationTokenSource();
        _rb = GetComponent<Rigidbody>();
        Run();
    }

    private void FixedUpdate()
    {
        _rb.velocity = movement * speed * Time.timeScale;
    }

    private void OnDestroy()
    {
        cancel = true;
        _cts?.Cancel();
        _cts?.Dispose();
    }


    private async void Run()
    {
        
        if (cancel) return;

        // Integer Random.Range excludes its max, so each axis is -1, 0 or 1.
        movement = new Vector3(Random.Range(-1, 2), 0, Random.Range(-1, 2));
        // Integer range, so the wait is 1 or 2 seconds.
        await UniTask.WaitForSeconds(Random.Range(1, 3));

        Run();
        
    }

}
