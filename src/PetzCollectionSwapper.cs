/*
 * Shows a popup listing the pets stored in one of four boxes and lets the player pick one to place
 * in the 3D home. Enabling it freezes the camera, adds one to the home view's popup count, sorts
 * the collection's pet ids into per-box lists and shows box 1. Box buttons call SpawnPetBox, which
 * replaces the old pet views with new ones filled in by async lookups. Clicking a view closes the
 * popup and spawns that pet in the home. Closing by button or Escape undoes the freeze and the
 * count.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PetzCollectionSwapper : MonoBehaviour {

    [Header("Navigation")]
    public Button closeSwapper;

    public GameObject emptyPet;
    public Transform PetPool;
    public GameObject PetInCagePrefab;
    public MyHomeViewController MyHome3D;

    public Button[] BoxButtons;

    private bool isSpawningPetz = false;

    [Header("Pet Cage")]
    private List<int> activePetz = new List<int>();
    private List<List<int>> boxPetz = new List<List<int>>();
    private List<PetView> CachePetBox = new List<PetView>();

    private Dictionary<int, int> petBox = new Dictionary<int, int>();

    void Start() {
        closeSwapper.onClick.AddListener(new UnityEngine.Events.UnityAction(doCloseSwapper));
    }
    void OnEnable() {
        Camera.main.GetComponent<InputManager>().freezeCam = true;
        MyHome3D.HavePopups += 1;

        initSpawnPetBox();
        SpawnPetBox(1);
    }

    void initSpawnPetBox() {
        boxPetz.Clear();
        activePetz.Clear();

        // Five lists let box numbers 1 to 4 be used as indexes.
        for (int i = 0; i < 5; i++) {
            boxPetz.Add(new List<int>());
        }

        petBox = DBPetMgr.Instance.SelfPetCollection.PetIdDict;

        // Box value 0 goes to the active list, 2 and 3 keep their index, 98 goes to index 4, and
        // any other value goes to box 1.
        foreach (int item in petBox.Keys) {
            if (petBox[item] == 0) {
                if (activePetz.Count < 3) {
                    activePetz.Add(item);
                }
            } else if (petBox[item] == 2) {
                boxPetz[2].Add(item);
            } else if (petBox[item] == 3) {
                boxPetz[3].Add(item);
            } else if (petBox[item] == 98) {
                Debug.Log("add pet in petbox 98 ID# " + item);
                boxPetz[4].Add(item);
            } else {
                boxPetz[1].Add(item);
            }
        }

        foreach (List<int> item in boxPetz) {
            item.Reverse();
        }
    }
    public void doCloseSwapper() {
        // Returns early when the camera is not frozen, so a second close does not take HavePopups
        // below its matching increment.
        if (!Camera.main.GetComponent<InputManager>().freezeCam)
            return;

        MyHome3D.HavePopups -= 1;
        Camera.main.GetComponent<InputManager>().freezeCam = false;

        this.gameObject.SetActive(false);
    }

    void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            doCloseSwapper();
        }
    }

    public void SpawnPetBox(int boxId) {
        Debug.Log("spawnpetbox boxid " + boxId);
        // The flag is cleared before this method returns, while the GetOnePet callbacks may run
        // later.
        if (isSpawningPetz) {
            return;
        }
        isSpawningPetz = true;
        // The button at boxId minus one is disabled and the rest are enabled. Any other boxId
        // leaves the buttons as they are.
        if (boxId == 1) {
            BoxButtons[0].interactable = false;
            BoxButtons[1].interactable = true;
            BoxButtons[2].interactable = true;
            BoxButtons[3].interactable = true;
        } else if (boxId == 2) {
            BoxButtons[1].interactable = false;
            BoxButtons[0].interactable = true;
            BoxButtons[2].interactable = true;
            BoxButtons[3].interactable = true;
        } else if (boxId == 3) {
            BoxButtons[2].interactable = false;
            BoxButtons[0].interactable = true;
            BoxButtons[1].interactable = true;
            BoxButtons[3].interactable = true;
        } else if (boxId == 4) {
            BoxButtons[3].interactable = false;
            BoxButtons[0].interactable = true;
            BoxButtons[1].interactable = true;
            BoxButtons[2].interactable = true;
        }

        for (int cachePet = 0; cachePet < CachePetBox.Count; cachePet++) {
            Destroy(CachePetBox[cachePet].gameObject);
        }
        CachePetBox.Clear();

        // The placeholder stays visible unless some lookup returns a pet that is owned by the
        // player and not working.
        emptyPet.SetActive(true);

        for (int index = 0; index < boxPetz[boxId].Count; index++) {
            DBPetMgr.Instance.GetOnePet(boxPetz[boxId][index], false, (petInfo) => {
                if (petInfo.CurrentOwner == DBUserMgr.Instance.SelfUserId && !petInfo.IsWorking) {
                    if (emptyPet.activeSelf) {
                        emptyPet.SetActive(false);
                    }
                    GameObject petObj = Instantiate(PetInCagePrefab, Vector3.zero, Quaternion.identity, PetPool);
                    PetView petView = petObj.GetComponent<PetView>();
                    CachePetBox.Add(petView);
                    petView.SetPet(petInfo);
                    petView.GetComponentInChildren<Button>().onClick.AddListener(() => {
                        doCloseSwapper();

                        // The id moves out of the box list only in memory. The next OnEnable
                        // rebuilds the lists from the collection.
                        boxPetz[boxId].Remove(petInfo.PetId);
                        activePetz.Add(petInfo.PetId);
                        MyHome3D.SpawnSinglePet3D(petInfo);
                    });
                }
            });
        }
        isSpawningPetz = false;
    }
}
