/*
 * Handles a player weapon's hits in tornado mode. A weapon named "Weapon 2" targets opponent "1",
 * and any other name targets "2". Clashes with layer 9 or another weapon stop the owner's spin and
 * play a clash sound, and OnCollisionExit restores the spin to 6. Hitting a pinned environment
 * ragdoll shoves it and kills its drunk AI. Hitting the opponent's ragdoll while GameCamera is
 * active shoves it and kills the opponent: through the AI controller when "Character 2" is named
 * "AI", otherwise through the other player's controller.
 */
using UnityEngine;
using RootMotion.Dynamics;

public class WeaponTornadoModeScript : MonoBehaviour
{
    private Rigidbody _rb;
    private ParticleSystem _bloodFX;
    private AudioSource _audioSource;
    public AudioClip[] _clips;
    private GameObject _gamecamera;

    private TornadoModePlayerControllerScript _playerControllerScript;
    private bool _playWithAI;

    void Start()
    {
        _audioSource = GetComponent<AudioSource>();
        _rb = GetComponent<Rigidbody>();
        _bloodFX = transform.Find("BloodFX").GetComponent<ParticleSystem>();
        _gamecamera = GameObject.Find("GameCamera");
        // The owning player is found by searching up the hierarchy, so the weapon must sit under a
        // TornadoModePlayerControllerScript.
        _playerControllerScript = GetComponentInParent<TornadoModePlayerControllerScript>();
        // AI or human opponent is decided once here, from the name of the object tagged "Character
        // 2".
        if (GameObject.FindGameObjectWithTag("Character 2").name == "AI")
        {
            _playWithAI = true;
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        // Layer 9 or a collider named "Weapon" plays clip 1; the opponent's numbered weapon plays
        // clip 2.
        if (collision.collider.gameObject.layer == 9 || collision.collider.name == "Weapon")
        {
           
            _playerControllerScript._rotateSpeed = 0;
            // Spin is zeroed before the sound check, so a clash always stops the owner even when
            // no sound plays.
            if (_audioSource.isPlaying)
            {
                return; 
            }
            _audioSource.pitch = Random.Range(0.9f, 1.1f);
            _audioSource.PlayOneShot(_clips[1]);
        }
        else if (collision.collider.name == "Weapon " + (name == "Weapon 2" ? "1" : "2"))
        {
            // Branch for the opponent's numbered weapon, e.g. a weapon named "Weapon 1" matches a
            // collider named "Weapon 2".
            _playerControllerScript._rotateSpeed = 0;
            if (_audioSource.isPlaying)
            {
                return;
            }
            _audioSource.pitch = Random.Range(0.9f, 1.1f);
            _audioSource.PlayOneShot(_clips[2]);
        }
        else if (collision.collider.tag == "EnvironmentRagdoll")
        {
            // A ragdoll whose PuppetMaster pinWeight is zero is ignored: no push, no Death and no
            // sound.
            if (collision.collider.GetComponentInParent<PuppetMaster>().pinWeight == 0)
            {
                return;
            }
            collision.collider.GetComponent<Rigidbody>().AddForce(_rb.velocity.normalized * 50, ForceMode.Impulse);
            // Expects the PuppetMaster's parent to have a child named "AI" that carries the drunk
            // controller.
            collision.collider.GetComponentInParent<PuppetMaster>().transform.parent.Find("AI").GetComponent<TornadoModeAIDrunkControllerScript>().Death();
            _audioSource.pitch = Random.Range(0.9f, 1.1f);
            _audioSource.PlayOneShot(_clips[0]);
            _bloodFX.Play(true);
        }

        // Guards only the opponent check below; GameMode camera deactivation is how an earlier
        // death blocks later kills here.
        if (!_gamecamera.activeInHierarchy)
        {
            return;
        }
        // Matches e.g. "CharacterRagdoll 2" for a weapon named "Weapon 1" and "CharacterRagdoll 1"
        // for "Weapon 2".
        if (collision.collider.tag == "CharacterRagdoll " + (name == "Weapon 2" ? "1" : "2"))
        {
            collision.collider.GetComponent<Rigidbody>().AddForce(_rb.velocity.normalized * 50, ForceMode.Impulse);
            // Against the AI, the target is always "Character 2", whatever the weapon's name.
            if (_playWithAI)
            {
                GameObject.FindGameObjectWithTag("Character 2").GetComponent<TornadoModeAIControllerScript>().DropWeapon();
                GameObject.FindGameObjectWithTag("Character 2").GetComponent<TornadoModeAIControllerScript>().Death();
            }
            else
            {
                // The weapon is dropped before Death runs, and both calls look up the opponent by
                // its tag.
                GameObject.FindGameObjectWithTag("Character " + (name == "Weapon 2" ? "1" : "2")).GetComponent<TornadoModePlayerControllerScript>().DropWeapon();
                GameObject.FindGameObjectWithTag("Character " + (name == "Weapon 2" ? "1" : "2")).GetComponent<TornadoModePlayerControllerScript>().Death();
            }

            _audioSource.pitch = Random.Range(0.9f, 1.1f);
            _audioSource.PlayOneShot(_clips[0]);
            _bloodFX.Play(true);
        }   
    }

    void OnCollisionExit(Collision collision)
    {
        if (collision.collider.gameObject.layer == 9 || collision.collider.name == "Weapon " + (name == "Weapon 2" ? "1" : "2") || collision.collider.name == "Weapon")
        {
            // Restores 6, the same value as the controller field's default.
            _playerControllerScript._rotateSpeed = 6;
        }
    }
}
