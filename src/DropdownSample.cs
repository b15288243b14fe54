/*
 * Shows both dropdowns' selected indices in the label when the button is clicked, or an error if
 * nothing is chosen.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class DropdownSample : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI text;

    [SerializeField]
    TMP_Dropdown dropdownWithoutPlaceholder;
    [SerializeField]
    TMP_Dropdown dropdownWithPlaceholder;

    public void OnButtonClick()
    {
        // Only the placeholder dropdown is checked; a value of -1 counts as no selection.
        text.text = dropdownWithPlaceholder.value > -1 ? "Selected values:" + "\n" + dropdownWithoutPlaceholder.value + " - " + dropdownWithPlaceholder.value : "Error: Please make a selection";
    }

}
