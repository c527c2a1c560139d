/*
 * Holds inspector references for a pet option panel: a title, a description and two pet images,
 * with no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

/// <summary>
/// PetTank/Title
/// PetTank/Description
/// PetTank/PetImage
/// PetTank/PetImage (1)
/// </summary>
public class OptionPetView : MonoBehaviour
{
    [Header("PetOption")]
    public Text Title;
    public Text Description;
    public Image PetImage32;
    public Image PetImage64;
}
