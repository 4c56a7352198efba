/*
 * Drives a computer-controlled knife fighter that walks toward the object tagged Character 1 and
 * swings when it stands still. Update turns the direction to that target into two walk values.
 * FixedUpdate turns them into Rigidbody velocity. LateUpdate faces the eye anchor at the target
 * and starts a DOTween swing once both values are zero. Touching the target runs a hit-exchange
 * coroutine that sets _isStopped, so Update stops overwriting the zeroed walk values and swings
 * follow; each swing's OnComplete chain returns the hands and re-arms the weapon.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using RootMotion.Dynamics;

public class KnifeModeAIControllerScript : MonoBehaviour {

	private Rigidbody _AI_Rigidbody;
	private KnifeModePlayerControllerScriptUpd _enemyScript;
	private GameManager _gameManager;

	private Transform _centerEyeAnchor;
	private Transform _enemyTransform;

	[HideInInspector]
	public KnifeModeAIWeaponScript _weaponScript;
	[HideInInspector]
	public Transform _hands;
	[HideInInspector]
	public AudioSource _audioSource;
	public AudioClip[] _clips;
	public PuppetMaster _puppetMaster;
	public PuppetMaster.StateSettings _stateSettings;

	public float _walkSpeed;
	/// <summary>
	/// The walk values are written by AI_MakeWaypoint or the coroutines and read by all three frame
	/// methods. When both are exactly zero the fighter is standing, and that is what starts a
	/// swing.
	/// </summary>
	private float _horizontalWalk;
	private float _verticalWalk;

	private bool _isStopped;
	private bool _isFirstTime = true;
	private bool _isLayerChanged;
	/// <summary>
	/// Allows the next swing. It is cleared when a swing starts, and LateUpdate sets it again only
	/// while moving and after the last swing tween has stopped playing.
	/// </summary>
	private bool _isMoved = true;
	private bool _isAttacked;
	private DG.Tweening.Tweener _tweener;
	[HideInInspector]
	public bool _isSwordHit;
	private bool _isEnemyNear;

	private Coroutine _coroutine;

	private Vector3 _handsPostionAttackState = new Vector3 (0, -0.6f, 0.2f);
	private Vector3 _handsRotationAttackState = new Vector3 (140, 0, 0);

	public float _minPosZ = 0.15f;
	public float _maxPosZ = 0.75f;

	void Start () {
		Physics.IgnoreLayerCollision (8, 8, false);
		_gameManager = GameObject.Find ("GameManager").GetComponent<GameManager> ();
		_audioSource = GetComponent<AudioSource> ();
		_AI_Rigidbody = GetComponent<Rigidbody> ();
		_centerEyeAnchor = transform.Find ("CenterEyeAnchor");
		_hands = _centerEyeAnchor.Find ("Hands");
		_enemyTransform = GameObject.FindGameObjectWithTag ("Character 1").transform;
		_enemyScript = _enemyTransform.GetComponent<KnifeModePlayerControllerScriptUpd> ();
		_weaponScript = GetComponentInChildren<KnifeModeAIWeaponScript> ();
	}

	void FixedUpdate() {
		PhysicsProcess ();
	}

	void Update () {
		AI_MakeWaypoint ();
	}

	void LateUpdate() {
		TransfromProcess ();
	}

	private void PhysicsProcess() {
		// Keeps the current vertical velocity so gravity still acts; a negative _walkSpeed turns
		// the same direction into backing away.
		_AI_Rigidbody.velocity = new Vector3 (_horizontalWalk * _walkSpeed, _AI_Rigidbody.velocity.y, _verticalWalk * _walkSpeed);
	}	

	private void AI_MakeWaypoint() {
		if (_gameManager._isGameEnd) {
			_horizontalWalk = 0;
			_verticalWalk = 0;
			return;
		}
		
		if (_isStopped) {
			return;
		}
		
		// Normalizing makes speed independent of distance: a target 3 m along x and 4 m along z
		// gives 0.6 and 0.8. Equal positions give a zero vector, so both values become 0.
		_horizontalWalk = (_enemyTransform.position - transform.position).normalized.x;
		_verticalWalk = (_enemyTransform.position - transform.position).normalized.z;
	}

	private void TransfromProcess() {
		
		if (_gameManager._isGameEnd) {
			return;
		}
		if (!_isLayerChanged) {
			_weaponScript.gameObject.layer = 11;
			_isLayerChanged = true;
		}
		
		if (Mathf.Abs (_horizontalWalk) > 0 || Mathf.Abs (_verticalWalk) > 0) {	

			_centerEyeAnchor.LookAt (_enemyTransform);
			// Scaling the Euler angles by Vector3.up keeps only the yaw, so the anchor turns
			// toward the target without tilting.
			_centerEyeAnchor.eulerAngles = Vector3.Scale (_centerEyeAnchor.eulerAngles, Vector3.up);	
			_isFirstTime = false;
			if (_tweener != null && !_tweener.IsPlaying ()) {
				_isMoved = true;
			}	
		}
		
		if (_horizontalWalk == 0 && _verticalWalk == 0 && !_isFirstTime && !_isAttacked && _isMoved) {
			_isSwordHit = false;
			// The move down takes 0.5 s and then calls ResetToNormalState. _isSwordHit was just
			// cleared, so the slow 1.5 s return is chosen unless something sets it during the
			// swing.
			_tweener = _hands.DOLocalMove (_handsPostionAttackState, 0.5f, false).OnComplete (ResetToNormalState);
			_hands.DOLocalRotate (_handsRotationAttackState, 0.3f, RotateMode.Fast);
			_isAttacked = true;
			_isMoved = false;
			StartCoroutine (WaitForSwordDown());
		}
	}

	public void ResetToNormalState() {
		if (_tweener != null && _tweener.IsPlaying ()) {
			return;
		}
		if (_isSwordHit) {
			_tweener = _hands.DOLocalMove (Vector3.zero, 0.6f, false).OnComplete (EndAttack);
			_hands.DOLocalRotate (Vector3.zero, 0.4f, RotateMode.Fast);
			_weaponScript._canKill = false;
		} else {
			_tweener = _hands.DOLocalMove (Vector3.zero, 1.5f, false).SetEase (Ease.InOutQuart).OnComplete (EndAttack);
			_hands.DOLocalRotate (Vector3.zero, 1.3f, RotateMode.Fast).SetEase (Ease.InOutQuart);
			_weaponScript._canKill = false;
		}
	}

	private void EndAttack() {
		_isAttacked = false;
		_weaponScript._canKill = true;
	}	

	public void DropWeapon() {
		_weaponScript.transform.parent = null;
		_weaponScript.GetComponent<Rigidbody> ().isKinematic = false;
		_weaponScript.GetComponent<BoxCollider> ().isTrigger = false;
		_weaponScript.transform.parent = null;
		_weaponScript.enabled = false;
	}

	public void Death() {
		// Death deactivates GameCamera, and GameObject.Find skips inactive objects, so later calls
		// return here without declaring a second win.
		if (GameObject.Find ("GameCamera") == null) {
			return;
		}
		GameObject.Find ("GameCamera").SetActive (false);
		_gameManager.FirstPlayerWin ();	
		_puppetMaster.Kill (PuppetMaster.StateSettings.Default);
	}

	public void FootStep() {
		_audioSource.pitch = Random.Range (0.9f, 1.1f);
		_audioSource.PlayOneShot (_clips [0]);
	}	

	void OnTriggerEnter(Collider other) {
		if (other.tag == "DeathTrigger") {
			Death ();
		} else if (other.tag == "Character 1") {
			_isEnemyNear = true;
			StartCoroutine (WaitForSwordHit());
		} else if (other.name == "Bound Trigger") {
			_walkSpeed *= -1;
		}
	}

	void OnTriggerExit(Collider other) {
		if (other.tag == "Character 1") {
			_isEnemyNear = false;
		}
	}

	/// <summary>
	/// After an optional wait of up to 0.3 s, the fighter stands still for 1 to 4 rounds; the int
	/// maximum of Random.Range is excluded. Each round pauses, drifts 0.05 on x and may start a
	/// watcher that halts the drift while the target attacks. Leaving the trigger ends the rounds
	/// early.
	/// </summary>
	IEnumerator WaitForSwordHit () {
		if (!_enemyScript._isAttacked) {
			yield return new WaitForSeconds (Random.Range (0f, 0.3f));
		}
		_walkSpeed *= -1;
		_isStopped = true;
		_horizontalWalk = 0;
		_verticalWalk = 0;
		int countOfHits = Random.Range (1, 5);
		while (countOfHits > 0) {
			yield return new WaitForSeconds (Random.Range (0.2f, 1.0f));
			if (!_isEnemyNear) {
				break;
			}
			--countOfHits;
			_horizontalWalk = 0.05f;
			if (Random.Range (0, 2) == 1) {
				_coroutine = StartCoroutine (WaitForPlayerSwordHit ());
			}
			yield return new WaitForSeconds (Random.Range (0.2f, 1.0f));
			// The watcher never ends by itself, so it is stopped here; otherwise it would keep
			// zeroing the walk values in every later frame.
			if (_coroutine != null) {
				StopCoroutine (_coroutine);
			}
			_horizontalWalk = 0;
			_verticalWalk = 0;
		}
		_isStopped = false;
	}
	
	IEnumerator WaitForPlayerSwordHit() {
		while (true) {
			if (_enemyScript._isAttacked) {
				_horizontalWalk = 0;
				_verticalWalk = 0;
			}
			yield return null;
		}		
	}

	IEnumerator WaitForSwordDown() {
		// A hit exchange already holds the fighter still, and releases it itself when it ends.
		if (_isStopped) {
			yield break;
		}
		_isStopped = true;
		yield return new WaitForSeconds (0.6f);
		_isStopped = false;
	}
}
