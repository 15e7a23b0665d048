/*
 * Makes a shelf interactable. An instant interaction shows the shared customization canvas, points
 * the ColorPicker on its first child at this shelf and frees the cursor. Holding and custom
 * interactions do nothing.
 */
using System;
using UnityEngine;

namespace ZenneRel.SIMFirstMod;

public class SCTag : MonoBehaviour, IInteractable
{
    public bool InstantInteract()
    {
        var scCanvas = StoreCustomizationMod.ScCanvas;
        if (scCanvas == null)
        {
            Debug.Log("StoreCustomizer: InstantInteract did not found SC Canvas");
            return false;
        }

        scCanvas.SetActive(true);
        var colorPicker = scCanvas.transform.GetChild(0).GetComponent<ColorPicker>();
        // Setting CurrentShelf loads this shelf's color into the sliders and makes the picker's
        // Update recolor this shelf.
        colorPicker.CurrentShelf = gameObject;
        colorPicker.Open();
        return true;
    }

    public bool HoldingInteract()
    {
        return false;
    }

    public bool CustomInteract()
    {
        return false;
    }

    public InteractactableType Type => InteractactableType.Custom;
    public bool ContinousInteraction => true;
    public InteractionType InteractionType => InteractionType.Instant;
    public string InstantInteractionHint => "_showScPainter";
    public string HoldingInteractionHint => "";
    public string SecondInteractionHint { get; }
}
