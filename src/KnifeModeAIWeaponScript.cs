/*
 * Drives the AI fighter's blade in knife mode. On its first contact with the opposing character's
 * trigger, it pins itself to the nearest torso or head bone, then disarms and kills the player
 * found by tag. It also plays a stab sound and blood. A contact with a layer 11 collider instead
 * knocks both fighters' hands back to rest. Start must resolve the tagged objects and the BloodFX
 * child before any trigger fires, and Update keeps the blade parented to the bone chosen on a hit.
 */
using UnityEngine;
using DG.Tweening;

public class KnifeModeAIWeaponScript : MonoBehaviour
{

    ParticleSystem _bloodFX;
    Transform _enemyCharacterTransfrom;
    KnifeModePlayerControllerScriptUpd _enemyScript;
    KnifeModeAIControllerScript _AI_ControllerScript;
    AudioSource _audioSource;
    GameObject _gamecamera;

    public AudioClip[] _clips;

    /// <summary>
    /// Bone the blade stuck into; stays null until a hit finds a torso or head bone within 100
    /// units.
    /// </summary>
    Transform _enemyHitTarget;
    /// <summary>
    /// Set on the first qualifying hit and not cleared here, so only one kill can happen per weapon
    /// lifetime.
    /// </summary>
    bool _isHitSuccess;
    public bool _canKill = true;

    // Start is called before the first frame update
    void Start()
    {
        _audioSource = GetComponent<AudioSource>();
        _bloodFX = transform.Find("BloodFX").GetComponent<ParticleSystem>();
        // Detached from the blade so the effect stays where the hit places it instead of moving
        // with the blade.
        _bloodFX.transform.parent = null;

        _AI_ControllerScript = GameObject.FindGameObjectWithTag("Character 2").GetComponent<KnifeModeAIControllerScript>();
        _enemyScript = GameObject.FindGameObjectWithTag("Character 1").GetComponent<KnifeModePlayerControllerScriptUpd>();
        _enemyCharacterTransfrom = _enemyScript.transform.Find("Character/Root");

        _gamecamera = GameObject.Find("GameCamera");
    }

    // Update is called once per frame
    void Update()
    {
        if (_enemyHitTarget != null)
        {
            transform.parent = _enemyHitTarget;
        }     
    }

    public void PlayBlood()
    {
        _bloodFX.Play();
    }

    void OnTriggerEnter(Collider other)
    {
        // The player's Death deactivates GameCamera, so once a round is decided further contacts
        // do nothing.
        if (!_gamecamera.activeInHierarchy)
        {
            return;
        }
        // A weapon named "Weapon 2" looks for "CharacterTrigger 1", and any other name looks for
        // "CharacterTrigger 2".
        if (other.tag == "CharacterTrigger " + (name == "Weapon 2" ? "1" : "2") && !_isHitSuccess && _canKill)
        {
            _isHitSuccess = true;

            Vector3 _colliderPos = Vector3.zero;
            // The last active child wins, so with several active colliders the highest-index one
            // sets the hit point; with none active it stays at the world origin.
            for (int i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i).gameObject.activeInHierarchy)
                {
                    _colliderPos = transform.GetChild(i).GetComponent<Collider>().bounds.center;
                }                
            }

            // Only the five named bones compete, and the nearest one wins. For example, Hips at
            // 0.4 then Head at 0.3 ends with the blade parented to Head. Bones farther than 100
            // units leave the blade and the blood where they were.
            float _closestHitPosition = 100f;
            foreach (Transform currentCharacterTransform in (_enemyCharacterTransfrom.GetComponentsInChildren<Transform>()))
            {
                if (Vector3.Distance(currentCharacterTransform.position, _colliderPos) < _closestHitPosition)
                {
                    if (currentCharacterTransform.name == "Hips" || currentCharacterTransform.name == "Spine_01" || currentCharacterTransform.name == "Spine_02" || currentCharacterTransform.name == "Spine_03" || currentCharacterTransform.name == "Head")
                    {
                        _closestHitPosition = Vector3.Distance(currentCharacterTransform.position, _colliderPos);
                        transform.parent = currentCharacterTransform;
                        _enemyHitTarget = currentCharacterTransform;
                        _bloodFX.transform.position = _colliderPos;
                    }                    
                }
            }

            _enemyScript.DropWeapon();
            _enemyScript.Death();
            _audioSource.pitch = Random.Range(0.9f, 1.1f);
            _audioSource.PlayOneShot(_clips[0]);

            // Stops the AI's swing tweens so its hands stay where the blade struck.
            _AI_ControllerScript._hands.DOKill();
            PlayBlood();
        }
        else if (other.gameObject.layer == 11)
        {
            // The player's ResetToNormalState returns early while its tweener plays, so its hand
            // tweens are killed first to let the return motion start.
            _enemyScript._hands.DOKill();
            _enemyScript.ResetToNormalState();

            _AI_ControllerScript._isSwordHit = true;
            _AI_ControllerScript._hands.DOKill();
            _AI_ControllerScript.ResetToNormalState();

            _audioSource.pitch = Random.Range(0.9f, 1.1f);
            _audioSource.PlayOneShot(_clips[1]);
        }
    }
}
