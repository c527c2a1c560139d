using UnityEngine;
using UnityEngine.UI;

namespace SG
{
	// Refill cells on start. Can only attach to object with a LoopScrollRect component
	[RequireComponent(typeof(LoopScrollRect))]
	[DisallowMultipleComponent]
	public class InitOnStart : MonoBehaviour {
		void Start () {
			// RequireComponent ensures the component exists, so the cells fill on the first frame.
			GetComponent<LoopScrollRect> ().RefillCells ();
		}
	}
}
