/*
 * Moves a villager in a random direction that changes every second, at speed 3 within 20 units of
 * the player and 0.5 beyond. Run repeats by calling itself after each wait and stops once
 * OnDestroy sets cancel.
 */
using System.Threading;
using UnityEngine;
using Cysharp.Threading.Tasks;

public class VillageBeh : MonoBehaviour
{
    [SerializeField] private float speed;
    [SerializeField] private Transform player;
    private float distance = 20f;
    private Vector3 movement;
    private Rigidbody _rb;
    private CancellationTokenSource _cts;
    private bool cancel;
    private CancellationToken token;
    // Start is called before the first frame update
    void Start()
    {
        _cts = new CancellationTokenSource();
        token = _cts.Token;
        _rb = GetComponent<Rigidbody>();
        Run();
    }

    private void OnDestroy()
    {
        cancel = true;
        _cts?.Cancel();
        _cts?.Dispose();
    }


    // Update is called once per frame
    private void FixedUpdate()
    {
        if ((player.position - transform.position).sqrMagnitude <= distance*distance)
            speed = 3f;
        else
            speed = 0.5f;
        _rb.velocity = movement * speed * Time.timeScale;
    }


    private async void Run()
    {
        // Integer range excludes the max, so each axis is -2 to 1.
        movement = new Vector3(Random.Range(-2, 2), 0, Random.Range(-2,2));
        if (cancel) return;

        // Min equals max, so this is always one second.
        await UniTask.WaitForSeconds(Random.Range(1, 1));
        if (cancel) return;
        // Keeps only the yaw so the body stays upright.
        transform.rotation = Quaternion.Euler(0f, transform.rotation.eulerAngles.y, 0f);
        var child = transform.GetChild(0).GetComponent<Transform>();
        child.LookAt(new Vector3(child.transform.localPosition.x-10f, transform.localPosition.y, transform.localPosition.z));

        Run();
    }

}
