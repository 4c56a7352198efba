/*
 * Drives a human fighter's blade in knife mode against either the AI or the other player, chosen
 * in Start by whether "Character 2" is named "AI". The first contact with the opponent's trigger
 * pins the blade to the nearest torso or head bone, disarms and kills the opponent, and plays
 * blood. Contact with a layer 11 collider resets both fighters' hands and marks the owner's swing
 * as a clash so it returns fast. The owning controller switches _canKill during the hands' return,
 * and Update keeps the blade on the struck bone.
 */
using UnityEngine;
using RootMotion.Dynamics;
using DG.Tweening;

public class WeaponKnifeModeScriptUpd : MonoBehaviour
{

    ParticleSystem _bloodFX;
    KnifeModePlayerControllerScriptUpd _playerControllerScript;
    KnifeModePlayerControllerScriptUpd _enemyControllerScript;
    KnifeModeAIControllerScript _AI_ControllerScript;
    Transform _enemyCharacterTransfrom;
    AudioSource _audioSource;
    GameObject _gamecamera;
    bool _playWithAi;

    public AudioClip[] _clips;
    [HideInInspector]
    public bool _canKill = true;

    Transform _enemyHitTarget;
    bool _isHitSuccess;

    // Start is called before the first frame update
    void Start()
    {
        _audioSource = GetComponent<AudioSource>();
        _bloodFX = transform.Find("BloodFX").GetComponent<ParticleSystem>();
        _bloodFX.transform.parent = null;

        _gamecamera = GameObject.Find("GameCamera");

        // If "Character 2" is named "AI", the AI controller is the opponent. Otherwise the
        // opponent is found from the weapon name, with "Weapon 2" facing "Character 1".
        if (GameObject.FindGameObjectWithTag("Character 2").name == "AI")
        {
            _playWithAi = true;
            _AI_ControllerScript = GameObject.FindGameObjectWithTag("Character 2").GetComponent<KnifeModeAIControllerScript>();
            _playerControllerScript = GetComponentInParent<KnifeModePlayerControllerScriptUpd>();
        }
        else
        {
            _playerControllerScript = GetComponentInParent<KnifeModePlayerControllerScriptUpd>();
            _enemyControllerScript = GameObject.FindGameObjectWithTag("Character " + (name == "Weapon 2" ? "1" : "2")).GetComponent<KnifeModePlayerControllerScriptUpd>();
        }

        // Root of the opponent's bones searched on a hit, chosen by the same weapon-name rule.
        _enemyCharacterTransfrom = GameObject.FindGameObjectWithTag("Character " + (name == "Weapon 2" ? "1" : "2")).transform.Find("Character/Root");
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
        // Death deactivates GameCamera, so hits after a decided round are ignored.
        if (!_gamecamera.activeInHierarchy)
        {
            return;
        }
        if (other.tag == "CharacterTrigger " + (name == "Weapon 2" ? "1" : "2") && !_isHitSuccess && _canKill)
        {
            _isHitSuccess = true;

            Vector3 _colliderPos = Vector3.zero;
            // The last active child collider sets the hit point; with none active it stays at the
            // world origin.
            for (int i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i).gameObject.activeInHierarchy)
                {
                    _colliderPos = transform.GetChild(i).GetComponent<Collider>().bounds.center;
                }
            }

            // Only the five named bones within 100 units compete, and the nearest wins. For
            // example, Spine_02 at 0.5 then Head at 0.2 ends on Head.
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

            // The mode chosen in Start decides which controller is disarmed and killed.
            if (_playWithAi)
            {
                _AI_ControllerScript.DropWeapon();
                _AI_ControllerScript.Death();
            }
            else
            {
                _enemyControllerScript.DropWeapon();
                _enemyControllerScript.Death();
            }
            
            _audioSource.pitch = Random.Range(0.9f, 1.1f);
            _audioSource.PlayOneShot(_clips[0]);

            _playerControllerScript._hands.DOKill();
            PlayBlood();
        }
        else if (other.gameObject.layer == 11)
        {
            // The opponent's tweens are killed first so ResetToNormalState's guard, which returns
            // while its tween plays, lets the return start.
            if (_playWithAi)
            {
                _AI_ControllerScript._hands.DOKill();
                _AI_ControllerScript.ResetToNormalState();
            }
            else
            {
                _enemyControllerScript._hands.DOKill();
                _enemyControllerScript.ResetToNormalState();
            }

            // _isSwordHit is set before ResetToNormalState reads it, so the owner gets the 0.6 s
            // return instead of the 1.5 s bounce.
            _playerControllerScript._isSwordHit = true;
            _playerControllerScript._hands.DOKill();
            _playerControllerScript.ResetToNormalState();

            _audioSource.pitch = Random.Range(0.9f, 1.1f);
            _audioSource.PlayOneShot(_clips[1]);
        }
    }
}
