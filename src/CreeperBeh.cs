/*
 * Drives the player creeper. Start loads its stats from UpgradeManager's static upgrade levels,
 * FixedUpdate moves it from the input axes, and Space triggers a delayed explosion that shows the
 * boom sphere and costs health. Trigger contacts collect score points and pizza powder, take arrow
 * damage, and eat flowers for health once that upgrade is bought. isAlive gates input, movement
 * and damage; nothing sets it back to true. powder_score builds up here, and GameManager banks it
 * on Escape.
 */
using System.Diagnostics.Tracing;
using System.Threading;
using UnityEngine;
using Cysharp.Threading.Tasks;
using TMPro;


public class CreeperBeh : MonoBehaviour
{
    //Perks
    [Header("Perks")]
    public float creeper_boomsize = 3;
    public float creeper_health = 5;
    public float creeper_damage = 5;
    public float speed = 5;
    public float flowerGain = 5;
    
    //sphere+mat
    [SerializeField] private GameObject boomSphere;
    [SerializeField] private Material mat_beforeBoom;
    [SerializeField] private Material mat_default;
    [SerializeField] private Material mat_black;

    private Rigidbody _rb;
    
    [SerializeField] private SkinnedMeshRenderer _meshRenderer;

    //canBoomBool
    private bool canBoom;
    private bool isAlive;

    private CancellationTokenSource _cts;

    //Score
    [Header("Score")]
    public int powder_score = 0;

    //Creep&Crop
    private float max_health;
    public bool canEatFlowers = false;
    
    //Perks
    public float creeper_boomResist = 0;
    public float creeper_defence = 0;

    //Animation
    [SerializeField] private Animation walk;
    [SerializeField] private Animation idle;
    private Animator _anim;
    // Start is called before the first frame update

    void Start()
    {
        _anim = GetComponentInChildren<Animator>();
        _cts = new CancellationTokenSource();
        _rb = GetComponent<Rigidbody>();
        canBoom = true;
        // Must run before the next two lines, which use the loaded health and radius.
        LoadProperties();
        max_health = creeper_health;
        boomSphere.transform.localScale = new Vector3(creeper_boomsize, creeper_boomsize, creeper_boomsize);
        isAlive = true;
    }

    private void OnDestroy()
    {
        _cts?.Cancel();
        _cts?.Dispose();
    }

    private void LoadProperties()
    {
        // Indices follow the order UpgradeManager builds its list: 0 radius, 1 damage, 2 health, 3
        // speed, 4 flowers. Each stat is values[curLevel], so level 0 gives the base entry, e.g.
        // radius 3.
        creeper_boomsize = UpgradeManager.upgradeList[0].values[UpgradeManager.upgradeList[0].curLevel];
        creeper_damage = UpgradeManager.upgradeList[1].values[UpgradeManager.upgradeList[1].curLevel];
        creeper_health = UpgradeManager.upgradeList[2].values[UpgradeManager.upgradeList[2].curLevel];
        speed = UpgradeManager.upgradeList[3].values[UpgradeManager.upgradeList[3].curLevel];
        // At flower level 0, eating stays disabled and the serialized gain is kept.
        if (UpgradeManager.upgradeList[4].curLevel > 0)
        {
            canEatFlowers = true;
            flowerGain = UpgradeManager.upgradeList[4].values[UpgradeManager.upgradeList[4].curLevel];
        }
    }

    // Update is called once per frame
    void Update()
    {
        
        if (Input.GetKeyDown(KeyCode.Space) && isAlive)
        {
            if (canBoom)
            {
                Debug.Log("boom begin");
                Boom();
                
            }
            else
            {
                Debug.Log("boom in process");
            }
        }
        
    }
    
    private void FixedUpdate()
    {
        if (isAlive)
        {
            float hor = Input.GetAxis("Horizontal");
            float vert = Input.GetAxis("Vertical");
            Vector3 motion = new Vector3(hor, 0, vert);
            // Scaling by Time.timeScale stops the creeper when the game is paused at scale 0.
            _rb.velocity = motion * speed * Time.timeScale;

            if (hor != 0 || vert != 0) _anim.SetTrigger("Go");
            else _anim.SetTrigger("Idle");
            
        }

    }

    private void OnTriggerEnter(Collider other)
    {
       
        if (other.gameObject.CompareTag("scorepoint"))
        {
            // Detaches the first child before destroying the pickup, so that child stays in the
            // scene.
            other.transform.GetChild(0).transform.SetParent(null);
            Destroy(other.gameObject);
            powder_score++;
        }
        if (other.gameObject.CompareTag("regenflower") && canEatFlowers)
        {
            Destroy(other.gameObject);
            creeper_health += flowerGain;
        }

        if (other.gameObject.CompareTag("arrow") && isAlive)
        {
            creeper_health -= 5;
            if (creeper_health <= 0)
            {
                creeper_health = 0;
                _meshRenderer.material = mat_black;
                isAlive = false;
                Debug.Log("you're died");
            }
        }
        
        if (other.gameObject.CompareTag("pizza") && isAlive)
        {
            // Integer range excludes the max, so this gives 99 to 124 powder.
            int m_powder = Random.Range(99, 125);
            powder_score += m_powder;
        }

    }


    async UniTask DoBoomAsync()
    {
        Debug.Log("task start");
        await UniTask.WaitForSeconds(1);
        Debug.Log("task boom");
    }
    
    private async void Boom()
    {
        if (!canBoom)
            return;
        canBoom = false;
        _meshRenderer.material = mat_beforeBoom;
        Debug.Log("warning");
        await DoBoomAsync();
        
       
        Debug.Log("BOOM");
        boomSphere.SetActive(true);
        // Each explosion costs 15 health. A creeper at base health 5 dies on its first boom; one
        // at 22.5 survives once with 7.5 left and dies on the second.
        creeper_health -= 15;
        if (creeper_health <= 0)
        {
            creeper_health = 0;
            _meshRenderer.material = mat_black;
            isAlive = false;
            Debug.Log("you're died");
        }
        else
        {
            // canBoom is restored only on survival, so a dead creeper cannot boom again.
            canBoom = true;
            _meshRenderer.material = mat_default;
        }
        
        // DestructableBeh triggers can see the sphere only during this 0.3 s window, and they read
        // creeper_damage through its parent.
        await UniTask.WaitForSeconds(0.3f);
        boomSphere.SetActive(false);
        
        
    }


    

    


}
