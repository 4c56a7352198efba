/*
 * Scrolls the main camera forward and reuses road tiles and traffic cars around it. FixedUpdate
 * eases the camera toward one unit ahead in Z. Every 45 units of camera travel, it hides an older
 * tile, activates a random inactive tile and places it 45 further along. A coroutine activates a
 * random inactive traffic car every 0.5 to 1.5 seconds and puts it 45 units ahead of the camera in
 * one of four lanes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TrafficModeRoadManager : MonoBehaviour
{
    public Transform[] _roadBlocks;
    public GameObject[] _trafficCars;

    private Transform _cameraTransform;

    private int _nextRoadBlockPosition;
    private int _previousRoadBlock;
    private int _currentRoadBlock;
    private int _nextRoadBlock;

    public float _cameraSpeed = 1;
    /// <summary>
    /// The first change fires when the camera reaches z = -11; thresholds then run -11, 34, 79, and
    /// tiles are placed at 45, 90, 135 and so on.
    /// </summary>
    private int _nextCameraPositionToChange= -11;
    private bool _isFirstTime=true;

    private void Start()
    {
        _cameraTransform = Camera.main.transform;
        StartCoroutine(TrafficController());
    }    

    void FixedUpdate()
    {
        // Lerping from z to z+1 with t = fixedDeltaTime * _cameraSpeed moves the camera t units
        // per step, e.g. 0.02 units at 50 Hz, which is 1 unit per second. X is forced to 0.
        _cameraTransform.position = Vector3.Lerp(new Vector3(0,_cameraTransform.position.y,_cameraTransform.position.z),new Vector3(0, _cameraTransform.position.y, _cameraTransform.position.z +1),Time.fixedDeltaTime * _cameraSpeed);

        if(_cameraTransform.position.z >= _nextCameraPositionToChange)
        {
            _nextCameraPositionToChange += 45;
            _nextRoadBlockPosition += 45;
            // On the first change no tile has been placed yet, so nothing is hidden.
            if (_isFirstTime)
            {
                _isFirstTime = false;
            }
            else
            {
                // Hides the tile placed two changes earlier, so the current and the newest tile
                // stay active.
                _roadBlocks[_previousRoadBlock].gameObject.SetActive(false);
            }
            _previousRoadBlock = _nextRoadBlock;
            int i;
            // Picks indexes until it finds an inactive tile, so at least one tile in _roadBlocks
            // must be inactive for the loop to finish.
            do
            {
                i = Random.Range(0, _roadBlocks.Length);
            } while (_roadBlocks[i].gameObject.activeInHierarchy);
            _nextRoadBlock = i;
            _roadBlocks[_nextRoadBlock].gameObject.SetActive(true);            
            _roadBlocks[_nextRoadBlock].localPosition = new Vector3(0,0, _nextRoadBlockPosition);
        }
    }


    IEnumerator TrafficController()
    {        
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(0.5f,1.5f));            
            int rnd;
            do
            {
                // Picks indexes until it finds an inactive car, so at least one car must be
                // inactive for the loop to finish.
                rnd = Random.Range(0, _trafficCars.Length);
            } while (_trafficCars[rnd].activeInHierarchy);
            _trafficCars[rnd].SetActive(true);
            // The integer Range gives 0..3, so the default branch is never taken. Lanes 0 and 1,
            // at x 1 and 4, face forward. Lanes 2 and 3, at x -3 and -6, are turned 180 degrees.
            switch (Random.Range(0,4))
            {
                case 0:
                    _trafficCars[rnd].transform.localEulerAngles = new Vector3(0, 0, 0);
                    _trafficCars[rnd].transform.localPosition = new Vector3(1, 0, _cameraTransform.position.z + 45);
                    break;
                case 1:
                    _trafficCars[rnd].transform.localEulerAngles = new Vector3(0, 0, 0);
                    _trafficCars[rnd].transform.localPosition = new Vector3(4, 0, _cameraTransform.position.z + 45);
                    break;
                case 2:
                    _trafficCars[rnd].transform.localEulerAngles = new Vector3(0, 180, 0);
                    _trafficCars[rnd].transform.localPosition = new Vector3(-3, 0, _cameraTransform.position.z + 45);
                    break;
                case 3:
                    _trafficCars[rnd].transform.localEulerAngles = new Vector3(0, 180, 0);
                    _trafficCars[rnd].transform.localPosition = new Vector3(-6, 0, _cameraTransform.position.z + 45);
                    break;
                default:
                    break;
            }
            yield return null;
        }
    }
}
