/*
 * Controls a human-driven snowball thrower whose walk values come from the CnControls axes. When
 * the object is named Player 2, it uses axis names with a _2 suffix and targets the other player.
 * Update reads input, FixedUpdate turns it into Rigidbody velocity, and LateUpdate turns the
 * character relative to the main camera and runs the collect-and-throw cycle. Letting go of the
 * stick without a snowball starts a timed collection, and letting go after moving with one throws
 * it toward the opponent's hips.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using RootMotion.Dynamics;

public class SnowballsModePlayerControllerScript : MonoBehaviour {

	private Rigidbody _rb;
	private Animator _animator;
	private AudioSource _audioSource;
	private Image _snowballIndicator;
	private Text _snowballText;
	private MeshRenderer _decorateSnowballMeshRenderer;
	private Rigidbody _snowballRigidbody;
	private GameManager _gameManager;

	public AudioClip[] _clips;
	public PuppetMaster _puppetMaster;
	public PuppetMaster.StateSettings _stateSettings;

	public float _walkSpeed;
	public float _snowballCollectSpeed;
	public float _snowballThrowSpeed;

	private bool _isSecondPlayer;
	private bool _isSnowballTaken;
	private bool _isReadyForThrow;
	private bool _isSnowbalThrowing;
	private bool _isFirstTime = true;
	private bool _isFalling;

	private string _secondPlayerPostfix;

	private float _horizontalWalk;
	private float _verticalWalk;

	private float angleVel;
	private Coroutine _snowballCoroutine;
	private Transform _enemyTransformBodyPos;

	void Start () {
		Physics.IgnoreLayerCollision (8, 8, true);
		_rb = GetComponent<Rigidbody> ();
		_animator = GetComponent<Animator> ();
		_audioSource = GetComponent<AudioSource> ();
		// This flag picks the input axis suffix, the collect bar, the opponent's tag and which
		// player wins when this one dies.
		_isSecondPlayer = name == "Player 2" ? true : false;
		_secondPlayerPostfix = _isSecondPlayer ? "_2" : string.Empty;
		_snowballIndicator = GameObject.Find ("Player " + (_isSecondPlayer ? "2" : "1") + " CollectBar").GetComponent<Image> ();
		_snowballText = _snowballIndicator.transform.Find ("Text").GetComponent<Text> ();
		_gameManager = GameObject.Find ("GameManager").GetComponent<GameManager> ();
		_enemyTransformBodyPos = GameObject.FindGameObjectWithTag ("Character " + (_isSecondPlayer ? "1" : "2")).transform.parent.Find ("PuppetMaster/Hips");
		_snowballRigidbody = GetComponentInChildren<SnowballScript> ().GetComponent<Rigidbody> ();
		_snowballRigidbody.gameObject.SetActive (false);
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
		Input ();
	}

	void LateUpdate() {
		TransfromProcess ();
	}

	private void PhysicsProcess() {
		if ((_horizontalWalk == 0 && _verticalWalk == 0) || _isSnowbalThrowing || _isFalling) {
			// Zeroing the horizontal velocity while idle, throwing or falling stops the character
			// at once, while gravity keeps acting.
			_rb.velocity = new Vector3(0, _rb.velocity.y, 0);
			return;
		}
		_rb.velocity = new Vector3 (_horizontalWalk * _walkSpeed, _rb.velocity.y, _verticalWalk * _walkSpeed);
	}

	private void Input() {		
		// Velocity is the axis value times _walkSpeed, so an axis value of 0.5 gives half speed;
		// the animator speed is the length of the input vector.
		_horizontalWalk = CnControls.CnInputManager.GetAxis ("Horizontal" + _secondPlayerPostfix);
		_verticalWalk = CnControls.CnInputManager.GetAxis ("Vertical" + _secondPlayerPostfix);
		_animator.SetFloat ("speed", new Vector3 (_horizontalWalk, 0, _verticalWalk).magnitude);
	}

	private void TransfromProcess() {
		if (_isSnowbalThrowing || _isFalling) {
			return;
		}
		
		// Only exact zeros on both axes count as standing. Nothing starts before the first
		// movement clears _isFirstTime.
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
				// The collecting coroutine has already ended, since only its last step sets
				// _isSnowballTaken; dropping the handle allows the next collection.
				StopCoroutine (_snowballCoroutine);
				_snowballCoroutine = null;
				_snowballIndicator.fillAmount = 0;
				_snowballText.color = new Color (0, 0, 0, 0);
				_decorateSnowballMeshRenderer.enabled = false;
			}
			return;
		}
		if (_isSnowballTaken) {
			_isReadyForThrow = true;
		}

		if ((_snowballCoroutine != null) && (!_isSnowballTaken)) {
			StopCoroutine (_snowballCoroutine);
			_snowballCoroutine = null;
			_animator.SetBool ("collectSnowball", false);
			_snowballIndicator.fillAmount = 0;
			_snowballText.color = new Color (0, 0, 0, 0);
			_decorateSnowballMeshRenderer.enabled = false;
		}

		_isFirstTime = false;
		// Rotating the input by the camera makes pushing up mean away from the camera. Only the
		// yaw of the result feeds the heading, while the velocity in PhysicsProcess uses the raw
		// axes along world x and z.
		Vector3 worldDirection = Camera.main.transform.rotation * new Vector3 (_horizontalWalk, 0, _verticalWalk);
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
		// The dead player's opponent is declared the winner.
		if (_isSecondPlayer) {
			_gameManager.FirstPlayerWin ();
		} else {
			_gameManager.SecondPlayerWin ();
		}		
		_puppetMaster.Kill (_stateSettings);
		_puppetMaster.muscleDamper = 10;
		_animator.SetTrigger ("dead");
	}

	public void OnFalling() {
		_isFalling = true;
		_audioSource.pitch = Random.Range (0.8f, 1.2f);
		_audioSource.PlayOneShot (_clips [2]);
		// A fall cancels an unfinished collection and resets its UI; a snowball already held is
		// kept.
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
	}

	public void FootStepSound(int moveType) {
		if (moveType == 0) {
			// moveType 0 plays a step only at up to half the walk speed; other types always play.
			if (_rb.velocity.magnitude > _walkSpeed / 2) {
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

	IEnumerator WaitForSnowballCollecting() {
		_animator.SetBool ("collectSnowball", true);
		yield return new WaitForSeconds (0.2f);
		_audioSource.pitch = Random.Range (0.9f, 1.1f);
		_audioSource.PlayOneShot (_clips [1]);

		float progress = 0f;
		
		while (progress < 1f) {
			_snowballIndicator.fillAmount = progress;
			_snowballText.color = new Color (0, 0, 0, progress);
			// With _snowballCollectSpeed at 2, progress reaches 1 in about 0.5 s after the 0.2 s
			// delay.
			progress += Time.deltaTime * _snowballCollectSpeed;
			yield return null;
		}
		_decorateSnowballMeshRenderer.enabled = true;
		_animator.SetBool ("collectSnowball", false);
		_isSnowballTaken = true;
	}	
	
	IEnumerator SnowballThrowing() {
		_isSnowbalThrowing = true;
		yield return new WaitForSeconds (0.5f);
		if (!_isFalling) {
			_snowballRigidbody.transform.position = 
				this.transform.position + this.transform.TransformDirection (Vector3.forward * 0.7f + Vector3.up * 1.5f);
			_snowballRigidbody.gameObject.SetActive (true);
			_snowballRigidbody.isKinematic = false;
			// Only the vertical part of the unit direction to the opponent's hips is kept, added
			// to the flat forward direction; an opponent lower than the release point gives a
			// downward component.
			_snowballRigidbody.velocity =
				(Vector3.Scale((_enemyTransformBodyPos.position - _snowballRigidbody.transform.position).normalized, Vector3.up) + 
				 new Vector3 (this.transform.TransformDirection (Vector3.forward).normalized.x, 0, this.transform.TransformDirection (Vector3.forward).normalized.z)) * _snowballThrowSpeed;
		}
		yield return new WaitForSeconds (0.5f);
		// Only the throw flag is released here, because this controller has no stop state.
		_isSnowbalThrowing = false;
	}
}
