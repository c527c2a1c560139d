using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SelfDestroy : MonoBehaviour {

    /// <summary>
    /// Delay in seconds before this object is removed.
    /// </summary>
    public float timeToDestroy;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        StartCoroutine(Destroy());
	}

    IEnumerator Destroy()
    {
        // WaitForSeconds counts scaled time, so a timeScale of 0 holds off the destroy.
        yield return new WaitForSeconds(timeToDestroy);
        Destroy(gameObject);
    }
}
