/*
 * Resolves a thrown snowball's impacts. Start chooses the opponent from the ball's name, so
 * "Snowball 1" targets "Character 2" and any other name targets "Character 1". If that opponent is
 * named "AI", Start caches its AI controller, otherwise its player controller. On each collision
 * the static _isPricklySnowball switch decides whether the ball bursts, or sticks to the nearest
 * bone of a hit ragdoll, pushes it and freezes. Hitting the opponent's ragdoll or an environment
 * ragdoll kills it, and _isCollide stops later contacts from being handled again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SnowballScript : MonoBehaviour
{
	#region Public variables
	/// <summary>
	/// This is static, so one value applies to every snowball at once.
	/// </summary>
	public static bool _isPricklySnowball = false;
	public ParticleSystem _snowballFX, _bloodFX;
	public AudioSource _audioSource;
	public AudioClip[] _clips;
	#endregion 

	#region Private variables
	SnowballsModePlayerControllerScript _enemyScript;
	SnowballsModeAIControllerScript _AI_ControllerScript;
	Rigidbody _rb;
	bool _playWithAi = false;
	bool _isCollide = false;
	#endregion 

	#region Private methods
	void Start()
    {
		// The opponent is looked up by tag, and Start throws if no object carries it. In the AI
		// case the controller always comes from "Character 2".
		if(GameObject.FindGameObjectWithTag(name == "Snowball 1"? "Character 2" : "Character 1").name == "AI") _playWithAi = true;
		
		_rb = GetComponent<Rigidbody>();
		if(_playWithAi)
		{
			_AI_ControllerScript = GameObject.FindGameObjectWithTag("Character 2").GetComponent<SnowballsModeAIControllerScript>();
		}
		else
		{
			_enemyScript = GameObject.FindGameObjectWithTag(name == "Snowball 1"? "Character 2" : "Character 1").GetComponent<SnowballsModePlayerControllerScript>();
		}
    }

	private void OnCollisionEnter(Collision collision)
    {
		// Contacts are ignored while a hit is being resolved or a deactivation is pending.
		if(_isCollide) return;
		if(collision.gameObject.tag == "Ground")
		{
			// A prickly ball stops, becomes kinematic and stays stuck in the ground for two
			// seconds.
			if(_isPricklySnowball)
			{
				_audioSource.PlayOneShot(_clips[1]);
				_rb.velocity = Vector3.zero;
				_rb.isKinematic = true;
				StartCoroutine(WaitForPricklySnowballDeactivate());	
			}
			else
			{
				// Snowball FX
				_snowballFX.transform.position = transform.position;
				// Play(false) starts this system without its children, and the plain ball is
				// disabled at once.
				_snowballFX.Play(false);
				_audioSource.PlayOneShot(_clips[0]);
				gameObject.SetActive(false);
			}
		}
		else if(collision.gameObject.tag == (name == "Snowball 1"? "CharacterRagdoll 2" : "CharacterRagdoll 1"))
		{
			// The tag matched here mirrors the target choice, so "Snowball 1" only hurts
			// "CharacterRagdoll 2".
			if(_isPricklySnowball)
			{
				// Blood FX
				_bloodFX.transform.position = transform.position;
				_bloodFX.Play(false);
				_audioSource.PlayOneShot(_clips[2]);

				// Select parent
				float minDist = 100;
				// A closer bone re-parents the ball each time one is found, so the loop ends
				// attached to the nearest transform under Root, Root included. If nothing is
				// within 100 units, the parent stays unchanged.
				Transform selectParent = _playWithAi ? _AI_ControllerScript.transform.Find("Root") : _enemyScript.transform.Find("Root");
				foreach (Transform part in selectParent.GetComponentsInChildren<Transform>())
				{
					if(Vector3.Distance(part.position, transform.position) < minDist)
					{
						minDist = Vector3.Distance(part.position, transform.position);
						transform.parent = part.transform;
					}
				}
				// The impulse always has magnitude 50 along the flight direction, whatever the
				// ball's speed.
				collision.gameObject.GetComponent<Rigidbody>().AddForce(_rb.velocity.normalized * 50, ForceMode.Impulse);

				// With its collider off and physics frozen, the ball rides the bone it is attached
				// to.
				transform.GetChild(0).GetComponent<SphereCollider>().enabled = false;
				_rb.isKinematic = true;
			}
			else
			{
				// Snowball FX
				_snowballFX.transform.position = transform.position;
				_snowballFX.Play(false);
				_audioSource.PlayOneShot(_clips[0]);
				// A plain ball lingers for 0.2 s before it is disabled.
				StartCoroutine(WaitForSnowballDeactivate());
			}

			// Player Death
			if(_playWithAi) _AI_ControllerScript.Death();
			else _enemyScript.Death();
			// This prickly branch starts no coroutine, so nothing clears this flag and the ball
			// stays stuck.
			_isCollide = true;
		}
		else if(collision.gameObject.tag == "EnvironmentRagdoll")
		{
			if(_isPricklySnowball)
			{
				// Blood FX
				_bloodFX.transform.position = transform.position;
				_bloodFX.Play(false);
				_audioSource.PlayOneShot(_clips[2]);

				// Select parent
				float minDist = 100;
				// For environment ragdolls the bones are found under "Character/Root", beside the
				// PuppetMaster's parent.
				foreach (Transform part in collision.gameObject.GetComponentInParent<RootMotion.Dynamics.PuppetMaster>().transform.parent.transform.Find("Character/Root").GetComponentsInChildren<Transform>())
				{
					if(Vector3.Distance(part.position, transform.position) < minDist)
					{
						minDist = Vector3.Distance(part.position, transform.position);
						transform.parent = part.transform;
					}
				}
				collision.gameObject.GetComponent<Rigidbody>().AddForce(_rb.velocity.normalized * 50, ForceMode.Impulse);

				transform.GetChild(0).GetComponent<SphereCollider>().enabled = false;
				_rb.isKinematic = true;

				// Deactivate 
				StartCoroutine(WaitForPricklySnowballDeactivate());	
			}
			else
			{
				// Snowball FX
				_snowballFX.transform.position = transform.position;
				_snowballFX.Play(false);
				_audioSource.PlayOneShot(_clips[0]);
				// Either way, the hit environment ragdoll's PuppetMaster is set to Dead after this
				// branch.
				StartCoroutine(WaitForSnowballDeactivate());
			}

			// Player Death
			collision.gameObject.GetComponentInParent<RootMotion.Dynamics.PuppetMaster>().state = RootMotion.Dynamics.PuppetMaster.State.Dead;
		}
    }

	IEnumerator WaitForSnowballDeactivate()
	{
		_isCollide = true;
		// Realtime waits ignore Time.timeScale, so deactivation still happens while the game is
		// paused or slowed.
		yield return new WaitForSecondsRealtime(0.2f);
		_isCollide = false;
		gameObject.SetActive(false);
	}

	/// <summary>
	/// This undoes the sticking: physics and the collider are restored, the ball is detached, the
	/// flag is cleared, and then the ball is disabled.
	/// </summary>
	IEnumerator WaitForPricklySnowballDeactivate()
	{
		_isCollide = true;
		yield return new WaitForSecondsRealtime(2f);
		_isCollide = false;
		_rb.isKinematic = false;
		transform.GetChild(0).GetComponent<SphereCollider>().enabled = true;
		transform.parent = null;
		gameObject.SetActive(false);
	}
    #endregion
}
