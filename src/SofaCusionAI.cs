/*
 * Plays the "sofacushion" animation on this object's Animator whenever anything collides with it.
 */
using UnityEngine;

public class SofaCusionAI : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}

    void OnCollisionEnter(Collision collision)
    {
        gameObject.GetComponent<Animator>().Play("sofacushion");
    }
}
