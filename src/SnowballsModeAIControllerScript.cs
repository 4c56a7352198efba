/*
 * Runs a computer-controlled snowball thrower on a NavMeshAgent. Update sends the agent to a
 * random point inside the min/max box, or to the opponent's hips once a snowball is held, and
 * copies the agent's velocity into the walk values. LateUpdate acts as a small state machine:
 * standing still without a snowball starts a timed collection that fills the UI bar, and standing
 * still after moving with one starts the throw. FixedUpdate halts the agent when a raycast sees
 * the opponent within 7 m. The throw coroutine later lifts that halt and picks a new random point.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.AI;
using DG.Tweening;
using RootMotion.Dynamics;

public class SnowballsModeAIControllerScript : MonoBehaviour {

	private Animator _animator;
	private AudioSource _audioSource;
	private Image _snowballIndicator;
	private Text _snowballText;
	private MeshRenderer _decorateSnowballMeshRenderer;
	private Rigidbody _snowballRigidbody;
	private GameManager _gameManager;
	private NavMeshAgent _agent;

	public AudioClip[] _clips;
	public PuppetMaster _puppetMaster;
	public PuppetMaster.StateSettings _stateSettings;

	public float _walkSpeed;
	public float _snowballCollectSpeed = 1f;
	public float _snowballThrowSpeed = 10f;

	private bool _isSnowballTaken;
	private bool _isReadyForThrow;
	private bool _isSnowbalThrowing;
	private bool _isFalling;
	private bool _isFirstTime = true;

	private float _horizontalWalk;
	private float _verticalWalk;

	private bool _isStopped;

	public float _maxPosX;
	public float _minPosX;
	public float _maxPosZ;
	public float _minPosZ;
	private Vector3 _destination;

	private float angleVel;
	private Coroutine _snowballCoroutine;
	private Transform _enemyTransformBodyPos;

	void Start () {
		Physics.IgnoreLayerCollision(8, 8, true);
		_agent = GetComponent<NavMeshAgent> ();
		_agent.speed = _walkSpeed;
		_animator = GetComponent<Animator> ();
		_audioSource = GetComponent<AudioSource> ();
		_snowballIndicator = GameObject.Find ("Player 2 CollectBar").GetComponent<Image> ();
		_snowballText = _snowballIndicator.transform.Find ("Text").GetComponent<Text> ();
		_gameManager = GameObject.Find ("GameManager").GetComponent<GameManager> ();
		_enemyTransformBodyPos = GameObject.FindGameObjectWithTag ("Character 1").transform.parent.Find ("PuppetMaster/Hips");
		_snowballRigidbody = GetComponentInChildren<SnowballScript> ().GetComponent<Rigidbody> ();
		_snowballRigidbody.gameObject.SetActive (false);
		// Detaching the snowball lets it fly in world space apart from the thrower; it stays
		// inactive until a throw places it.
		_snowballRigidbody.transform.parent = null;
		foreach (MeshRenderer renderer in transform.GetComponentsInChildren<MeshRenderer> ()) {
			if (renderer.name == "Snowball Decorate") {
				_decorateSnowballMeshRenderer = renderer;
			}
		}
		_decorateSnowballMeshRenderer.enabled = false;
	}

	void FixedUpdate() {
		PhysicsProcess ();
	}

	void Update () {
		MakeAiWapoint ();
	}

	void LateUpdate() {
		TransfromProcess ();
	}

	private void PhysicsProcess() {
		if ((_horizontalWalk == 0 && _verticalWalk == 0) || _isSnowbalThrowing || _isFalling) {
			return;
		}
		if (_isSnowballTaken) {
			RaycastHit hit;
			// The ray starts 1 m up and 1 m ahead of the AI, aims along the line from 0.5 m above
			// its origin to the opponent's hips, and reaches 100 m.
			if (Physics.Raycast (transform.TransformPoint(new Vector3 (0, 1, 1)), (_enemyTransformBodyPos.position - transform.position - Vector3.up * 0.5f).normalized * 10, out hit, 100f)) {
				// Only a clear line to the opponent within 7 m counts; otherwise the agent keeps
				// walking toward the hips.
				if (hit.collider.tag != "Character 1" || Vector3.Distance (transform.position, _enemyTransformBodyPos.position) > 7f) {
					return;
				}			
				// Zeroing the walk values lets the next LateUpdate see a standing thrower with an
				// armed snowball, which starts the throw. _isStopped keeps Update from restarting
				// the agent until SnowballThrowing clears it.
				_isStopped = true;
				_agent.ResetPath ();
				_horizontalWalk = 0;
				_verticalWalk = 0;
				transform.DOLookAt (Vector3.Scale (_enemyTransformBodyPos.position, new Vector3(1, 0, 1)), 0.2f, AxisConstraint.None);
			}
		}
	}

	private void MakeAiWapoint() {
		if (_isStopped) {
			return;
		}
		if (_isFirstTime) {
			// Until the first movement, a new random point is rolled every frame.
			CreateDestination ();
		}	
		_agent.SetDestination (_isSnowballTaken ? _enemyTransformBodyPos.position : _destination);
		_horizontalWalk = _agent.velocity.x;
		_verticalWalk = _agent.velocity.z;
		_animator.SetFloat ("speed", _agent.velocity.magnitude);
	}

	private void CreateDestination() {
		_destination = new Vector3 (Random.Range (_minPosX, _maxPosX), 0, Random.Range (_minPosZ, _maxPosZ));
	}	

	private void TransfromProcess() {
		if (_isSnowbalThrowing || _isFalling) {
			return;
		}
		
		if (_horizontalWalk == 0 && _verticalWalk == 0) {
			if (_isFirstTime) {
				return;
			}
			if (!_isSnowballTaken) {
				if (_snowballCoroutine != null) {
					return;
				}
				_snowballCoroutine = StartCoroutine (WaitForSnowballCollecting());
			} else if (_isReadyForThrow) {
				StartCoroutine (SnowballThrowing());
				_animator.SetTrigger ("throwSnowball");
				_isReadyForThrow = false;
				_isSnowballTaken = false;
				// The collection has already finished here, because _isSnowballTaken is set only
				// at its end. Clearing the handle lets the next stand-still start a fresh
				// collection.
				StopCoroutine (_snowballCoroutine);
				_snowballCoroutine = null;
				_snowballIndicator.fillAmount = 0;
				_snowballText.color = new Color (0, 0, 0, 0);
				_decorateSnowballMeshRenderer.enabled = false;
			}
			return;
		}
		if (_isSnowballTaken) {
			// The throw is armed only by moving while holding a snowball, so a thrower that
			// collects and never moves never throws.
			_isReadyForThrow = true;
		}
		
		// Moving before collection finishes cancels it and resets the bar, the label and the
		// held-snowball model.
		if ((_snowballCoroutine != null) && (!_isSnowballTaken)) {
			StopCoroutine (_snowballCoroutine);
			_snowballCoroutine = null;
			_animator.SetBool ("collectSnowball", false);
			_snowballIndicator.fillAmount = 0;
			_snowballText.color = new Color (0, 0, 0, 0);
			_decorateSnowballMeshRenderer.enabled = false;
		}
		
		_isFirstTime = false;
		// The walk values are the agent's world-space velocity, so they give the heading as they are.
		Vector3 worldDirection = new Vector3 (_horizontalWalk, 0, _verticalWalk);
		// Both headings are yaw angles measured from +z toward +x. SmoothDampAngle eases across
		// the ±180° wrap in about 0.1 s, and angleVel carries the turn speed between frames.
		float currentRotation = Mathf.Atan2 (transform.forward.x, transform.forward.z) * Mathf.Rad2Deg;
		float targetRotation = Mathf.Atan2(worldDirection.x, worldDirection.z) * Mathf.Rad2Deg;
		var smooth = Mathf.SmoothDampAngle (currentRotation, targetRotation, ref angleVel, 0.1f);
		transform.rotation = Quaternion.AngleAxis (smooth, Vector3.up);
	}

	public void Death() {
		if (GameObject.Find ("GameCamera") == null) {
			return;
		}
		_isFalling = true;
		GameObject.Find ("GameCamera").SetActive (false);
		_gameManager.FirstPlayerWin ();	
		_puppetMaster.Kill (_stateSettings);
		_puppetMaster.muscleDamper = 10;
		_animator.SetTrigger ("dead");
	}

	public void OnFalling() {
		_isFalling = true;
		_audioSource.pitch = Random.Range (0.8f, 1.2f);
		_audioSource.PlayOneShot (_clips [2]);
		if ((_snowballCoroutine != null) && (!_isSnowballTaken)) {
			StopCoroutine (_snowballCoroutine);
			_snowballCoroutine = null;
			_animator.SetBool ("collectSnowball", false);
			_snowballIndicator.fillAmount = 0;
			_snowballText.color = new Color (0, 0, 0, 0);
			_decorateSnowballMeshRenderer.enabled = false;
		}
	}

	public void OnGetUp() {
		_isFalling = false;
		// A fresh random point keeps the agent from resuming its old route after getting up.
		CreateDestination ();
	}

	public void FootStepSound(int moveType) {
		if (moveType == 0) {
			if (_agent.velocity.magnitude > _walkSpeed / 2) {
				return;
			}
		}
		_audioSource.pitch = Random.Range (0.9f, 1.1f);
		_audioSource.PlayOneShot (_clips [0]);
	}

	void OnTriggerEnter(Collider other) {
		if (other.tag == "DeathTrigger") {
			Death ();
		}
	}

	/// <summary>
	/// Progress climbs from 0 to 1 at _snowballCollectSpeed per second, so the default of 1 takes
	/// about 1 s after the 0.2 s delay. The bar fill and the label alpha follow it each frame.
	/// </summary>
	IEnumerator WaitForSnowballCollecting() {
		_animator.SetBool ("collectSnowball", true);
		yield return new WaitForSeconds (0.2f);
		_audioSource.pitch = Random.Range (0.9f, 1.1f);
		_audioSource.PlayOneShot (_clips [1]);

		float progress = 0f;

		while (progress < 1f) {
			_snowballIndicator.fillAmount = progress;
			_snowballText.color = new Color (0, 0, 0, progress);
			progress += Time.deltaTime * _snowballCollectSpeed;
			yield return null;
		}
		_decorateSnowballMeshRenderer.enabled = true;
		_animator.SetBool ("collectSnowball", false);
		_isSnowballTaken = true;
	}	

	/// <summary>
	/// After 0.5 s the snowball appears 0.7 m ahead and 1.5 m up. Its velocity is the vertical part
	/// of the unit direction to the hips plus the flat forward direction, times
	/// _snowballThrowSpeed; hips level with the release point give a flat throw at full speed. A
	/// fallen thrower skips the release but still waits the second 0.5 s.
	/// </summary>
	IEnumerator SnowballThrowing() {
		_isSnowbalThrowing = true;
		yield return new WaitForSeconds (0.5f);
		if (!_isFalling) {
			_snowballRigidbody.transform.position = 
				this.transform.position + this.transform.TransformDirection (Vector3.forward * 0.7f + Vector3.up * 1.5f);
			_snowballRigidbody.gameObject.SetActive (true);
			_snowballRigidbody.isKinematic = false;
			_snowballRigidbody.velocity =
				(Vector3.Scale((_enemyTransformBodyPos.position - _snowballRigidbody.transform.position).normalized, Vector3.up) + 
					new Vector3 (this.transform.TransformDirection (Vector3.forward).normalized.x, 0, this.transform.TransformDirection (Vector3.forward).normalized.z)) * _snowballThrowSpeed;
		}
		yield return new WaitForSeconds (0.5f);
		_isSnowbalThrowing = false;
		_isStopped = false;
		CreateDestination ();
	}	
}
