using UnityEngine;

/// <summary>
/// The scene's sound player: the tools play their sounds on the AudioSource of its object, and
/// AudioSource1 plays sounds over them (the object's own source unless another is set).
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class AudioManager : MonoBehaviour
{
	public static AudioManager Instance;

	public AudioSource AudioSource1;

	void Awake()
	{
		Instance = this;
		if (AudioSource1 == null)
		{
			AudioSource1 = GetComponent<AudioSource>();
		}
	}
}
