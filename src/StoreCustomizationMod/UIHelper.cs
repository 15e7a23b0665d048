/*
 * Builds a TextMeshPro color dropdown by cloning a template dropdown under a parent. Each entry in
 * the chosen name-to-color table becomes an option with a solid 20×20 sprite. A new caption image
 * shows the selected color. The default color is selected without firing change events, the Title
 * text is set, and the clone is moved by an offset. The clone, its dropdown and its caption image
 * are returned together.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZenneRel.SIMFirstMod;

public class SC_UIHelper
{
    /// <summary>
    /// Chooses the color table: WALL_COLORS uses WallColorsNames and any other value uses
    /// ColorNames.
    /// </summary>
    public enum ColorDropdownType
    {
        BASE_COLORS,
        WALL_COLORS
    }
    
    public static ColorDropdownResult CreateColorDropdown
        (GameObject parent, GameObject instantiateFromDropdown, Color defaultColor, string dropdownLabelText, ColorDropdownType colorDropdownType, Vector3 localPositionToAdd)
    {
        // Passing true keeps the template's world position, and the offset at the end is added to
        // the resulting local position.
        var dropdownGameObject = Object.Instantiate(instantiateFromDropdown, parent.transform, true);
        var dropdown = dropdownGameObject.GetComponent<TMP_Dropdown>();
        var nameToColor = colorDropdownType == ColorDropdownType.WALL_COLORS
            ? StoreCustomizationMod.WallColorsNames
            : StoreCustomizationMod.ColorNames;
        
        var optionDataList = new System.Collections.Generic.List<TMP_Dropdown.OptionData>();

        foreach (var kvPair in nameToColor)
        {
            // GetPixels on the new texture returns 400 entries, one for each pixel; all of them
            // are filled with the entry's color, and Apply uploads them.
            var texture2D = new Texture2D(20, 20);
            var fillColorArray = texture2D.GetPixels();
            for (var i = 0; i < fillColorArray.Length; ++i)
                fillColorArray[i] = kvPair.Value;

            texture2D.SetPixels(fillColorArray);
            texture2D.Apply();

            var sprite = Sprite.Create(texture2D, new Rect(0.0f, 0.0f, texture2D.width, texture2D.height),
                new Vector2(0, 0));
            
            // Options follow the table's enumeration order, and the default-index lookup below
            // depends on that order.
            optionDataList.Add(new TMP_Dropdown.OptionData(kvPair.Key, sprite));
        }

        dropdown.options = optionDataList;

        var captionImageGameObject = new GameObject
        {
            transform =
            {
                parent = dropdownGameObject.transform
            }
        }; 
        
        captionImageGameObject.name = "Caption Image";
        var captionImage = captionImageGameObject.AddComponent<Image>();
        var imageTransform = captionImage.transform;
        
        // The world position is set first and then replaced by localPosition relative to the
        // dropdown, so only the local value is kept.
        imageTransform.position = new Vector3(-0.5211f, 1.4091f, 6.9381f);
        imageTransform.localPosition = new Vector3(48.0734f, -0.0749f, -0.0118f);
        imageTransform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
        imageTransform.rotation = new Quaternion(0f, 0, 0, 0f);
        
        captionImage.color = defaultColor;
        
        
        dropdown.captionImage = captionImage;
        
        // Matches on Color equality; if defaultColor is not in the table, FindIndex returns -1.
        var defaultColorIndex = nameToColor.Values.ToList()
            .FindIndex(c => c == defaultColor);
        // Selects the default option without calling onValueChanged listeners.
        dropdown.SetValueWithoutNotify(defaultColorIndex);

        var dropdownTitle = dropdownGameObject.transform.Find("Title").gameObject;
        var textMeshProUGUI = dropdownTitle.GetComponent<TextMeshProUGUI>();
        textMeshProUGUI.text = dropdownLabelText;

        var dropdownResult = new ColorDropdownResult(dropdownGameObject, dropdown, captionImage);

        var localPosition = dropdownGameObject.transform.localPosition;
        // Adds the offset one axis at a time; local (10, 5, 0) plus (0, -30, 0) gives (10, -25,
        // 0).
        dropdownGameObject.transform.localPosition = new Vector3(localPosition.x + localPositionToAdd.x,
            localPosition.y + localPositionToAdd.y, localPosition.z + localPositionToAdd.z);
        
        return dropdownResult;
    }

    /// <summary>
    /// Read-only bundle of the created dropdown object, its TMP_Dropdown component and its caption
    /// image.
    /// </summary>
    public class ColorDropdownResult
    {
        public GameObject DropdownGameObject { get; }
        public TMP_Dropdown DropdownComponent { get; }
        public Image CaptionImage { get; }

        public ColorDropdownResult(GameObject dropdownGameObject, TMP_Dropdown dropdownComponent, Image captionImage)
        {
            DropdownGameObject = dropdownGameObject;
            DropdownComponent = dropdownComponent;
            CaptionImage = captionImage;
        }
    }
}
