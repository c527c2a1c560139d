/*
 * Opens the pet clothing pop-up and, once it reports a choice, shows the chosen sprite on each
 * tagged clothing area whose object name matches the clothing type. Start caches those areas, so
 * dressPet depends on Start having run first. A "nochange" result leaves the pet as it is.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ClothesClosetViewController : ViewController {

    /// <summary>
    /// Filled once in Start, so objects tagged "Clothing" that appear later are not included.
    /// </summary>
    GameObject[] allClothingAreas;

    // Use this for initialization
    void Start() {
        allClothingAreas = GameObject.FindGameObjectsWithTag("Clothing");
    }

    public void openClothesCloset() {
        System.Action<string, string> onPopUpDestroyed = (clothingType, clothingItem) => {
            if (clothingType == "nochange")
                return;

            dressPet(clothingType, clothingItem);
        };
        LoadPopUpScene(eScene.PetClothing_Popup, onPopUpDestroyed);
    }

    void dressPet(string clothingType, string clothingItem) {
        Debug.Log("initial dress pet");
        List<Image> petImages = new List<Image>();

        string spritePath = "Sprites/samplepetz/clothing/" + clothingType;
        // For a type such as "hats", this loads every sprite under
        // Sprites/samplepetz/clothing/hats in Resources.
        Sprite[] sprites = Resources.LoadAll<Sprite>(spritePath);
        for (int i = 0; i < allClothingAreas.Length; i++) {
            if (allClothingAreas[i].name == clothingType) {
                petImages.Add(allClothingAreas[i].GetComponent<Image>());
            }
        }

        string spriteName = clothingItem; // so linq doesn't complain
        // Single throws if no sprite, or more than one, has this name.
        Sprite sprite = sprites.Single(s => s.name == spriteName);

        Debug.Log("spritePath is " + spritePath + ", spriteName is " + spriteName);

        for (int i = 0; i < petImages.Count; i++) {
            petImages[i].sprite = sprite;
            // White removes any tint, so the sprite shows in its own colours.
            petImages[i].color = Color.white;
        }
    }
    

    // Update is called once per frame
    void Update() {

    }
}
