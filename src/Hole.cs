/*
 * A Mask that accepts pointer hits outside its rectangle and lets hits inside it pass through.
 */
using UnityEngine;
using UnityEngine.UI;

public class Hole : Mask
{
    public override bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {
        if (!isActiveAndEnabled)
            return true;
        return !RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
    }

}
