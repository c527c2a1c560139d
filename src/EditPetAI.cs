/*
 * Finds the Animator on this object or a child at Start and clears the action flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditPetAI : MonoBehaviour
{
	Animator anim;
	AnimatorClipInfo[] animClip;

	bool doingAction;
	public EditPetViewController masterToolHelper;

	Vector3 oldPos;
	bool didStartPos;

	void Start ()
	{
		anim = gameObject.GetComponentInChildren<Animator> ();
		doingAction = false;
	}

	void Update ()
	{
		
	}
}
