/*
 * Shows tutorial panels from the keyboard: on each frame Update walks a fixed list of keys,
 * activates the panel of the first key held and records it in tutList, and pressing Escape hides
 * every recorded panel. Keys map in order: digits 1 to 9 to Tutorial0 to Tutorial8, 0 to
 * Tutorial9, Q to P to Tutorial10 to Tutorial19, and A, S, D and F to Tutorial20 to Tutorial23.
 * Start does nothing, so all state lives in tutList.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TutorialScript : MonoBehaviour
{

    public GameObject Tutorial0;
    public GameObject Tutorial1;
    public GameObject Tutorial2;
    public GameObject Tutorial3;
    public GameObject Tutorial4;
    public GameObject Tutorial5;
    public GameObject Tutorial6;
    public GameObject Tutorial7;
    public GameObject Tutorial8;
    public GameObject Tutorial9;
    public GameObject Tutorial10;
    public GameObject Tutorial11;
    public GameObject Tutorial12;
    public GameObject Tutorial13;
    public GameObject Tutorial14;
    public GameObject Tutorial15;
    public GameObject Tutorial16;
    public GameObject Tutorial17;
    public GameObject Tutorial18;
    public GameObject Tutorial19;
    public GameObject Tutorial20;
    public GameObject Tutorial21;
    public GameObject Tutorial22;
    public GameObject Tutorial23;

    /// <summary>
    /// Every panel activated so far, in activation order and possibly with repeats. It is never
    /// cleared, so Escape keeps hiding panels recorded long ago, including any shown again later.
    /// </summary>
    private List<GameObject> tutList = new List<GameObject>();

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {


        // The else-if chain lets only one panel activate per frame: with 1 and Q both held, only
        // Tutorial0 appears until 1 is released, and Tutorial10 follows on the next frame.
        if (Input.GetKey(KeyCode.Alpha1))
        {
            Debug.Log("tutorial0 activated " + Tutorial0);
            // A Tutorial field left unassigned in the Inspector makes SetActive throw here, so
            // that panel is not recorded and the Escape check below is skipped for that frame.
            Tutorial0.SetActive(true);
            // GetKey is true on every frame the key is held, so holding 1 for 30 frames adds
            // Tutorial0 to the list 30 times; Escape still works, because hiding an already hidden
            // object changes nothing.
            tutList.Add(Tutorial0);
        }
        else if (Input.GetKey(KeyCode.Alpha2))
        {
            Debug.Log("tutorial1 activated " + Tutorial1);
            Tutorial1.SetActive(true);
            tutList.Add(Tutorial1);

        }
        else if (Input.GetKey(KeyCode.Alpha3))
        {
            Debug.Log("tutorial2 activated " + Tutorial1);
            Tutorial2.SetActive(true);
            tutList.Add(Tutorial2);

        }
        else if (Input.GetKey(KeyCode.Alpha4))
        {
            Debug.Log("tutorial3 activated " + Tutorial1);
            Tutorial3.SetActive(true);
            tutList.Add(Tutorial3);

        }
        else if (Input.GetKey(KeyCode.Alpha5))
        {
            Debug.Log("tutorial4 activated " + Tutorial1);
            Tutorial4.SetActive(true);
            tutList.Add(Tutorial4);

        }
        else if (Input.GetKey(KeyCode.Alpha6))
        {
            Debug.Log("tutorial5 activated " + Tutorial1);
            Tutorial5.SetActive(true);
            tutList.Add(Tutorial5);

        }
        else if (Input.GetKey(KeyCode.Alpha7))
        {
            Debug.Log("tutorial6 activated " + Tutorial1);
            Tutorial6.SetActive(true);
            tutList.Add(Tutorial6);

        }
        else if (Input.GetKey(KeyCode.Alpha8))
        {
            Debug.Log("tutorial76 activated " + Tutorial1);
            Tutorial7.SetActive(true);
            tutList.Add(Tutorial7);

        }
        else if (Input.GetKey(KeyCode.Alpha9))
        {
            Debug.Log("tutorial8 activated " + Tutorial1);
            Tutorial8.SetActive(true);
            tutList.Add(Tutorial8);

        }
        else if (Input.GetKey(KeyCode.Alpha0))
        {
            // Alpha0 sits after Alpha9, matching the order of the number row, so 0 selects
            // Tutorial9, the tenth panel.
            Debug.Log("tutorial9 activated " + Tutorial1);
            Tutorial9.SetActive(true);
            tutList.Add(Tutorial9);

        }


        else if (Input.GetKey(KeyCode.Q))
        {
            // The top letter row, Q to P, continues the numbering from Tutorial10.
            Debug.Log("tutorial10 activated " + Tutorial1);
            Tutorial10.SetActive(true);
            tutList.Add(Tutorial10);

        }
        else if (Input.GetKey(KeyCode.W))
        {
            Debug.Log("tutorial11 activated " + Tutorial1);
            Tutorial11.SetActive(true);
            tutList.Add(Tutorial11);

        }
        else if (Input.GetKey(KeyCode.E))
        {
            Debug.Log("tutorial12 activated " + Tutorial1);
            Tutorial12.SetActive(true);
            tutList.Add(Tutorial12);

        }
        else if (Input.GetKey(KeyCode.R))
        {
            Debug.Log("tutorial13 activated " + Tutorial1);
            Tutorial13.SetActive(true);
            tutList.Add(Tutorial13);

        }
        else if (Input.GetKey(KeyCode.T))
        {
            Debug.Log("tutorial14 activated " + Tutorial1);
            Tutorial14.SetActive(true);
            tutList.Add(Tutorial14);


        }
        else if (Input.GetKey(KeyCode.Y))
        {
            Debug.Log("tutorial15 activated " + Tutorial1);
            Tutorial15.SetActive(true);
            tutList.Add(Tutorial15);

        }
        else if (Input.GetKey(KeyCode.U))
        {
            Debug.Log("tutorial16 activated " + Tutorial1);
            Tutorial16.SetActive(true);
            tutList.Add(Tutorial16);

        }
        else if (Input.GetKey(KeyCode.I))
        {
            Debug.Log("tutorial17 activated " + Tutorial1);
            Tutorial17.SetActive(true);
            tutList.Add(Tutorial17);

        }
        else if (Input.GetKey(KeyCode.O))
        {
            Debug.Log("tutorial18 activated " + Tutorial1);
            Tutorial18.SetActive(true);
            tutList.Add(Tutorial18);

        }
        else if (Input.GetKey(KeyCode.P))
        {
            Debug.Log("tutorial19 activated " + Tutorial1);
            Tutorial19.SetActive(true);
            tutList.Add(Tutorial19);

        }

        else if (Input.GetKey(KeyCode.A))
        {
            // The home row keys A to F end the mapping at Tutorial23; any other key shows nothing.
            Debug.Log("tutorial20 activated " + Tutorial1);
            Tutorial20.SetActive(true);
            tutList.Add(Tutorial20);

        }
        else if (Input.GetKey(KeyCode.S))
        {
            Debug.Log("tutorial21 activated " + Tutorial1);
            Tutorial21.SetActive(true);
            tutList.Add(Tutorial21);

        }
        else if (Input.GetKey(KeyCode.D))
        {
            Debug.Log("tutorial22 activated " + Tutorial1);
            Tutorial22.SetActive(true);
            tutList.Add(Tutorial22);

        }
        else if (Input.GetKey(KeyCode.F))
        {
            Debug.Log("tutorial23 activated " + Tutorial1);
            Tutorial23.SetActive(true);
            tutList.Add(Tutorial23);
        }


        // This check is separate from the chain and uses GetKeyDown, so it fires once per press; a
        // panel activated earlier in the same frame is already in tutList and is hidden at once.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Debug.Log("cancel all tutorials");
            foreach (GameObject tut in tutList)
            {
                tut.SetActive(false);
            }
        }
    }
}
