/*
 * Makes a breakable object that drops score pickups in proportion to the damage it takes from
 * creeper explosions. Start sets how much health each point is worth. Each hit from a boom sphere
 * at or above the threshold spawns the points now owed, capped by those left, and the object is
 * destroyed at zero health. Objects tagged present roll their point count and may release another
 * present on destruction.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;

public class DestructableBeh : MonoBehaviour
{
    [SerializeField] public float health;
    private float max_health;
    [SerializeField] private int threshold;//порог силы до взрыва
    [SerializeField] private int gain; //Количество очков за взрыв
    [SerializeField] private int gain_remained;
    [SerializeField] private GameObject scoreObj;
    
    [Header("if tag present")]
    [SerializeField] private GameObject spawnObj;
    [SerializeField] private bool isPresentInsidePresent;
    [SerializeField] private float ver;
    private float count;

    private void Start()
    {
        // OnExploded spawns presents with the collider off; this turns it back on after one
        // second, skipping if the object was destroyed meanwhile.
        SpawnDelay();
        if (gameObject.CompareTag("present"))
        {
            ver = Random.Range(0f, 1f);
            // About a 40% chance of a nested present, which then drops only 1 or 2 points instead
            // of 3 to 6.
            if (ver > 0.6f)
            {
                isPresentInsidePresent = true;
            }
            if (!isPresentInsidePresent) gain = Random.Range(3, 7);
            else gain = Random.Range(1, 3);
        }

        // Health per point: with health 25 and gain 5, one point is owed for each 5 damage.
        count = health / gain;
        gain_remained = gain;
        max_health = health;
    }

    private void Update()
    {
        
    }


    private async void SpawnDelay()
    {
        await UniTask.WaitForSeconds(1);
        if (!this) return;
        this.gameObject.GetComponent<BoxCollider>().enabled = true;
    }
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("boomsphere"))
        {
            // Explosions weaker than threshold do nothing at all.
            if(other.gameObject.GetComponentInParent<CreeperBeh>().creeper_damage < threshold)
            {
                Debug.Log("not enough power");
                return;
            }
            Debug.Log("obj damaged");
            health -= other.gameObject.GetComponentInParent<CreeperBeh>().creeper_damage;
            // Points owed for total damage so far, less those already dropped. Example: count 5,
            // health 25 down to 13 gives ceil(12/5) = 3.
            int popnet = Mathf.CeilToInt((max_health - health) / count) - (gain - gain_remained);
            Debug.Log($"результат {popnet}");
            // Caps the drop at the points left: with 1 remaining and 2 owed, one spawns and none
            // remain.
            if (gain_remained - popnet >= 0)
            {
                gain_remained -= popnet;
                Debug.Log($"больше 0 - {gain_remained}");
            }
            else
            {
                Debug.Log($"меньше 0 - {gain_remained}");
                popnet = gain_remained;
                gain_remained = 0;
            }
            Debug.Log($"выпадет очков - {popnet}");
            for (int i = 0; i < popnet; i++)
            {
                SpawnPoint();
            }
            if (health <= 0)
            {
                OnExploded();
            }
        }
    }
    private void SpawnPoint()
    {
        GameObject obj = Instantiate(scoreObj, transform.position, Quaternion.identity);
        
        // Random.Range(-1,1) yields -1 or 0, and Mathf.Sign maps 0 to 1, so each horizontal axis
        // is offset 3 to 9 units in either direction.
        Vector3 pos = new Vector3(obj.transform.position.x + Random.Range(3, 10)*Mathf.Sign(Random.Range(-1,1)), 
            obj.transform.position.y + Random.Range(2, 5), 
            obj.transform.position.z + Random.Range(3, 10)*Mathf.Sign(Random.Range(-1,1)));
        obj.GetComponent<Rigidbody>().DOJump(pos, 5, 1, 1).SetAutoKill();
    }

    private void OnExploded()
    {
        if (isPresentInsidePresent)
        {
            GameObject present = Instantiate(spawnObj, transform.position, Quaternion.identity);
            present.GetComponent<BoxCollider>().enabled = false;
            // Set before the clone's Start runs, so its point spacing is derived from 25 health.
            present.GetComponent<DestructableBeh>().health = 25f;
            Vector3 pos = new Vector3(present.transform.position.x + Random.Range(3, 10)*Mathf.Sign(Random.Range(-1,1)), 
                1, 
                present.transform.position.z + Random.Range(3, 10)*Mathf.Sign(Random.Range(-1,1)));
            present.GetComponent<Rigidbody>().DOJump(pos, 5, 1, 1).SetAutoKill();
        }
        Destroy(gameObject);
        
    }
}
