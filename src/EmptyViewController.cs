using UnityEngine;
using UIWidgets;

/// <summary>
/// Placeholder behaviour whose Start and Update are empty, so attaching it to a screen adds no
/// logic.
/// </summary>
public class EmptyViewController : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
}
