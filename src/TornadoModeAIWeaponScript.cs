/*
 * Handles hits made by the AI's weapon in tornado mode. Contact with layer 9 or a weapon zeroes
 * the AI controller's spin and plays a clash sound, unless a sound is already playing.
 * OnCollisionExit sets the spin to 100. Hitting a pinned environment ragdoll shoves it and kills
 * the drunk AI tied to it. Hitting player 1's ragdoll kills player 1, but only while the
 * GameCamera object is active. References are gathered once in Start by object name and tag.
 */
using UnityEngine;
using RootMotion.Dynamics;

public class TornadoModeAIWeaponScript : MonoBehaviour
{
    private Rigidbody _rb;
    private ParticleSystem _bloodFX;
    private AudioSource _audioSource;
    public AudioClip[] _clips;
    private GameObject _gamecamera;

    private TornadoModeAIControllerScript _AI_Script;

    void Start()
    {
        _audioSource = GetComponent<AudioSource>();
        _rb = GetComponent<Rigidbody>();
        _bloodFX = transform.Find("BloodFX").GetComponent<ParticleSystem>();
        // GameObject.Find skips inactive objects, so GameCamera must be active when Start runs;
        // later deactivation is then read through activeInHierarchy.
        _gamecamera = GameObject.Find("GameCamera");
        _AI_Script = GameObject.FindGameObjectWithTag("Character 2").GetComponent<TornadoModeAIControllerScript>();
    }

    void OnCollisionEnter(Collision collision)
    {
        // Layer 9 or a collider named "Weapon" plays clip 1. "Weapon 1" plays clip 2. Both
        // branches stop the spin.
        if (collision.collider.gameObject.layer == 9 || collision.collider.name == "Weapon")
        {
            _AI_Script._rotateSpeed = 0;
            // The early return comes after the spin is zeroed, so an already playing sound only
            // skips the new sound, not the stop.
            if (_audioSource.isPlaying)
            {
                return;
            }
            _audioSource.pitch = Random.Range(0.9f, 1.1f);
            _audioSource.PlayOneShot(_clips[1]);
        }
        else if (collision.collider.name == "Weapon 1")
        {
            // Same handling as above, but for "Weapon 1", using clip 2 as the clash sound.
            _AI_Script._rotateSpeed = 0;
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
            // An impulse of 50 along the weapon's direction of travel; normalizing makes the push
            // size independent of the weapon's speed.
            collision.collider.GetComponent<Rigidbody>().AddForce(_rb.velocity.normalized * 50, ForceMode.Impulse);
            // Expects the PuppetMaster's parent to have a child named "AI" that carries the drunk
            // controller.
            collision.collider.GetComponentInParent<PuppetMaster>().transform.parent.Find("AI").GetComponent<TornadoModeAIDrunkControllerScript>().Death();
            _audioSource.pitch = Random.Range(0.9f, 1.1f);
            _audioSource.PlayOneShot(_clips[0]);
            _bloodFX.Play(true);
        }

        // This return only guards the ragdoll check below; the clash and environment branches
        // above have already run.
        if (!_gamecamera.activeInHierarchy)
        {
            return;
        }
        // The AI always fights "Character 1", so its weapon kills on player 1's ragdoll.
        if (collision.collider.tag == "CharacterRagdoll 1")
        {
            collision.collider.GetComponent<Rigidbody>().AddForce(_rb.velocity.normalized * 50, ForceMode.Impulse);
            // The weapon is dropped before Death runs on the same controller.
            GameObject.FindGameObjectWithTag("Character 1").GetComponent<TornadoModePlayerControllerScript>().DropWeapon();
            GameObject.FindGameObjectWithTag("Character 1").GetComponent<TornadoModePlayerControllerScript>().Death();
            _audioSource.pitch = Random.Range(0.9f, 1.1f);
            _audioSource.PlayOneShot(_clips[0]);
            _bloodFX.Play(true);
        }   
    }

    void OnCollisionExit(Collision collision)
    {
        if (collision.collider.gameObject.layer == 9 || collision.collider.name == "Weapon 1" || collision.collider.name == "Weapon")
        {
            // Spin is set to the fixed value 100, not to whatever value the controller held before
            // the clash.
            _AI_Script._rotateSpeed = 100f;
        }
    }
}
