/*
 * Turns rocket particle hits into damage. When a particle of this system hits a collider, the
 * scene's shared "Explosion_FX" effect is moved to the hit point and played, this object's sound
 * plays, and the car script on the struck collider's parent takes rocket damage.
 */
using System.Collections.Generic;
using UnityEngine;

public class RocketScript : MonoBehaviour
{
    private ParticleSystem _explosionFX;
    /// <summary>
    /// The same list is passed to GetCollisionEvents on every collision, so no new list is built
    /// per call.
    /// </summary>
    private List<ParticleCollisionEvent> _collisionEvents;
    private AudioSource _audioSource;

    void Start()
    {
        _explosionFX = GameObject.Find("Explosion_FX").GetComponent<ParticleSystem>();
        _collisionEvents = new List<ParticleCollisionEvent>();
        _audioSource = GetComponent<AudioSource>();
    }

    void OnParticleCollision(GameObject other)
    {
        GetComponent<ParticleSystem>().GetCollisionEvents(other, _collisionEvents);

        // Only the first event from this call is used, even when several particles hit the same
        // object.
        _explosionFX.transform.position = _collisionEvents[0].intersection;
        _explosionFX.Play(true);
        _audioSource.Play();
        
        // The car script is looked up on the parent of the struck collider, so the collider must
        // sit on a child of the car object; a collider on a root object damages nothing.
        if (_collisionEvents[0].colliderComponent.transform.parent == null)
            return;
        // Scripts are checked in the order player, CarWarsModeAIControllerScript, police; only the
        // first one found gets the hit's velocity and point as damage.
        if(_collisionEvents[0].colliderComponent.transform.parent.GetComponent<CarWarsModePlayerControllerScript>() != null || _collisionEvents[0].colliderComponent.transform.parent.GetComponent<CarWarsModeAIControllerScript>() != null)
        {
            if (_collisionEvents[0].colliderComponent.transform.parent.GetComponent<CarWarsModePlayerControllerScript>() != null)
                _collisionEvents[0].colliderComponent.transform.parent.GetComponent<CarWarsModePlayerControllerScript>().GetRocketDamage(_collisionEvents[0].velocity, _collisionEvents[0].intersection);
            else if (_collisionEvents[0].colliderComponent.transform.parent.GetComponent<CarWarsModeAIControllerScript>() != null)
                _collisionEvents[0].colliderComponent.transform.parent.GetComponent<CarWarsModeAIControllerScript>().GetRocketDamage(_collisionEvents[0].velocity, _collisionEvents[0].intersection);
        }
        else if (_collisionEvents[0].colliderComponent.transform.parent.GetComponent<CarWarsModePoliceCarAIControllerScript>() != null)
            _collisionEvents[0].colliderComponent.transform.parent.GetComponent<CarWarsModePoliceCarAIControllerScript>().GetRocketDamage(_collisionEvents[0].velocity, _collisionEvents[0].intersection);
    }
}
