/*
 * Drives a pickable treat box that plays sounds, briefly swaps its sprite on landing, and spawns
 * treat prefabs when clicked. Start loads the sprites, then after a delay loads the audio clips if
 * the AudioManager has an AudioSource, and canPlaySFX gates every sound. A landing shows sprite 1,
 * then resetFood restores sprite 0 and sets canSpawnTreat. From then on each click spawns a treat
 * until doPickUp clears the flag. Trigger contacts with objects tagged "Treatz" destroy those
 * objects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TreatBoxAI : MonoBehaviour
{
    /// <summary>
    /// Indices used are 0 (resting), 1 (landing), 3 and 4 (treat variants), so the loaded set needs
    /// at least five sprites.
    /// </summary>
    private Sprite[] foodSprites;
    private SpriteRenderer foodState;

    private bool didPickUp = false;

    private AudioClip sfxPickup;
    private AudioClip sfxDropland;
    private AudioClip sfxDestroy;

    private bool canPlaySFX = false;

    public GameObject treat2spawn;
    private bool canSpawnTreat = false;

    // Start is called before the first frame update
    void Start()
    {
        foodSprites = Resources.LoadAll<Sprite>("Sprites/toyz/toy_treatbone");
        foodState = GetComponentInChildren<SpriteRenderer>();

        // Until this delay passes, canPlaySFX stays false and pickups or landings are silent.
        StartCoroutine(startSFX(0.5f));
    }

    IEnumerator startSFX(float time2wait)
    {
        yield return new WaitForSeconds(time2wait);

        if (AudioManager.Instance.GetComponent<AudioSource>() != null)
        {
            sfxPickup = Resources.Load<AudioClip>("Sound/toysfx/sfxpickuptreatbox");
            sfxDropland = Resources.Load<AudioClip>("Sound/toysfx/sfxdroplandtreatbox");
            sfxDestroy = Resources.Load<AudioClip>("Sound/toysfx/sfxdestroytreat");
            canPlaySFX = true;
        }
    }


    void Update()
    {
    }


    public void doPickUp(GameObject obj)
    {
        // While held, the box cannot spawn treats until it lands and resetFood runs again.
        canSpawnTreat = false;

        didPickUp = true;
        this.transform.tag = "Toyz";

        if (canPlaySFX)
        {
            AudioManager.Instance.GetComponent<AudioSource>().PlayOneShot(sfxPickup, 0.25f);
        }
    }

    public void doDrop(GameObject obj)
    {
        didPickUp = false;
    }


    private void OnMouseDown()
    {
        if (canSpawnTreat)
        {
            Vector3 spawnPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // X follows the mouse, while Y sits 1.2 above the box and Z is 0.5 less than the
            // box's.
            spawnPos.y = this.transform.position.y + 1.2f;
            spawnPos.z = this.transform.position.z - 0.5f;

            GameObject myTreat = Instantiate(treat2spawn, spawnPos, Quaternion.identity, this.transform.parent);

            // Two independent rolls apply. Sprite 3 has about a 33% chance. Otherwise a second
            // roll picks sprite 4, so 0.67 × 0.33 ≈ 22% overall. The remaining ≈45% keep the
            // prefab's own sprite.
            if (Random.value <= 0.33)
            {
                SpriteRenderer treatSprite = myTreat.GetComponentInChildren<SpriteRenderer>();
                treatSprite.sprite = foodSprites[3];
            }
            else if (Random.value <= 0.33)
            {
                SpriteRenderer treatSprite = myTreat.GetComponentInChildren<SpriteRenderer>();
                treatSprite.sprite = foodSprites[4];
            }

            // Drops the "(Clone)" suffix Unity adds, so the copy's name matches the prefab's.
            myTreat.name = treat2spawn.name;

            myTreat.SetActive(true);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // play thump on Y-axis collisions
        if (collision.contacts[0].normal.y > 0)
        {
            if (canPlaySFX)
            {
                AudioManager.Instance.GetComponent<AudioSource>().PlayOneShot(sfxDropland, 0.6f);
            }

            // Shows the landing sprite for 0.15 seconds, after which resetFood reverts it.
            foodState.sprite = foodSprites[1];
            StartCoroutine(resetFood(0.15f));
        }

    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Treatz")
        {
            Destroy(other.gameObject);

            if (canPlaySFX)
            {
                AudioManager.Instance.GetComponent<AudioSource>().PlayOneShot(sfxDestroy, 0.3f);
            }
        }
    }

    IEnumerator resetFood(float time2wait)
    {
        yield return new WaitForSeconds(time2wait);

        foodState.sprite = foodSprites[0];

        // Also resets the child renderer's tilt to 45 degrees about X.
        foodState.transform.rotation = Quaternion.Euler(45, 0, 0);

        canSpawnTreat = true;
    }

    IEnumerator spawnTreat(float time2wait)
    {
        yield return new WaitForSeconds(time2wait);
        Debug.Log("spawntreat says didpickup " + didPickUp);
        // Checked after the wait, so a box picked up during the delay spawns nothing.
        if (!didPickUp)
        {
            Vector3 spawnPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            spawnPos.y = this.transform.position.y + 1.2f;
            spawnPos.z = this.transform.position.z - 0.5f;

            GameObject treatInstance = Instantiate(treat2spawn, spawnPos, Quaternion.identity, this.transform.parent);
            if (Random.value <= 0.33)
            {
                SpriteRenderer treatSprite = treatInstance.GetComponentInChildren<SpriteRenderer>();
                treatSprite.sprite = foodSprites[3];
            }
            else if (Random.value <= 0.33)
            {
                SpriteRenderer treatSprite = treatInstance.GetComponentInChildren<SpriteRenderer>();
                treatSprite.sprite = foodSprites[4];
            }

            treatInstance.name = treat2spawn.name;

            treatInstance.SetActive(true);
        }
    }
}
