/*
 * Extension methods that copy RectTransform layout, either from a serializable record or from
 * another RectTransform. SetBabyRectTransform applies a stored layout and then shifts and rescales
 * the result by a fixed amount chosen by the holder name. Position offsets are in
 * anchored-position units, and scale factors multiply the stored scale.
 */
using UnityEngine;

public static class RectTransformCache
{
    /// <summary>
    /// Anchors, position and size are set first, then offsetMin and offsetMax. In Unity the offsets
    /// reset anchoredPosition and sizeDelta, so the offset values decide the final edges. Scale is
    /// set last.
    /// </summary>
    public static void SetRectTransform(this RectTransform rectTransform, RectTransformSerializable rectTransformSerializable)
    {
        rectTransform.anchorMin = rectTransformSerializable.aMin;
        rectTransform.anchorMax = rectTransformSerializable.aMax;
        rectTransform.anchoredPosition = rectTransformSerializable.aPos;
        rectTransform.sizeDelta = rectTransformSerializable.sDelta;
        rectTransform.pivot = rectTransformSerializable.pivot;
        rectTransform.offsetMin = rectTransformSerializable.offsetMin;
        rectTransform.offsetMax = rectTransformSerializable.offsetMax;

        rectTransform.localScale = rectTransformSerializable.Scale;
    }

    /// <summary>
    /// Copies the same properties in the same order from a live RectTransform.
    /// </summary>
    public static void SetRectTransform(this RectTransform rectTransform, RectTransform rectTransformData)
    {
        rectTransform.anchorMin = rectTransformData.anchorMin;
        rectTransform.anchorMax = rectTransformData.anchorMax;
        rectTransform.anchoredPosition = rectTransformData.anchoredPosition;
        rectTransform.sizeDelta = rectTransformData.sizeDelta;
        rectTransform.pivot = rectTransformData.pivot;
        rectTransform.offsetMin = rectTransformData.offsetMin;
        rectTransform.offsetMax = rectTransformData.offsetMax;

        rectTransform.localScale = rectTransformData.localScale;
    }

    /// <summary>
    /// Applies the stored layout first, so every adjustment below is relative to the final copied
    /// position and scale.
    /// </summary>
    public static void SetBabyRectTransform(this RectTransform rectTransform, RectTransformSerializable rectTransformSerializable, string bodyPart)
    {
        rectTransform.anchorMin = rectTransformSerializable.aMin;
        rectTransform.anchorMax = rectTransformSerializable.aMax;
        rectTransform.anchoredPosition = rectTransformSerializable.aPos;
        rectTransform.sizeDelta = rectTransformSerializable.sDelta;
        rectTransform.pivot = rectTransformSerializable.pivot;
        rectTransform.offsetMin = rectTransformSerializable.offsetMin;
        rectTransform.offsetMax = rectTransformSerializable.offsetMax;

        rectTransform.localScale = rectTransformSerializable.Scale;

        // The position and scale are read back after the copy, so the offsets add to whatever the
        // offsets and anchors produced.
        var asymPosition = rectTransform.anchoredPosition;
        var asymScale = rectTransform.localScale;
        if (bodyPart == "TailHolder")
        {
            asymPosition.x -= 1;
            asymPosition.y -= 1.5f;
        }
        else if (bodyPart == "LegLHolder" ||
            bodyPart == "LegRHolder")
        {
            asymPosition.x -= 2;
            asymPosition.y += 0.5f;
            asymScale.x *= 1.2f;
        }
        else if (bodyPart == "ArmLHolder" ||
            bodyPart == "ArmRHolder")
        {
            asymPosition.x -= 2;
            asymPosition.y += 0.5f;
            asymScale.x *= 1.3f;
        }
        else if (bodyPart == "BodyHolder")
        {
            asymScale.y *= 1.3f;
        }
        else if (bodyPart == "HeadHolder")
        {
            asymPosition.x += 1;
            asymPosition.y += 2;

            // Multiplying the whole vector also scales z. A head at (10, 20) with scale 1 ends at
            // (11, 22) with scale 1.1.
            asymScale *= 1.1f;
        }
        else if (bodyPart == "EarLHolder")
        {
            asymPosition.x -= 1;
            asymPosition.y -= 1;
            asymScale *= 1.2f;
        }
        else if (bodyPart == "EarRHolder")
        {
            asymPosition.x += 1;
            asymPosition.y -= 1;
            asymScale *= 1.2f;
        }
        else if (bodyPart == "FaceHolder")
        {
            asymScale *= 1.2f;
        }
        else if (bodyPart == "EyeballLHolder")
        {
            asymPosition.x -= 2.5f;
            asymPosition.y -= 1.5f;

            asymScale *= 1.6f;
        }
        else if (bodyPart == "EyeballRHolder")
        {
            asymPosition.x += 2;
            asymPosition.y -= 1.5f;

            asymScale *= 1.6f;
        }
        else if (bodyPart == "MouthHolder")
        {
            asymPosition.y -= 1;
        }

        // A holder name not listed above gets the plain copied layout, because the copied values
        // are written back unchanged.
        rectTransform.anchoredPosition = asymPosition;
        rectTransform.localScale = asymScale;   
    }
}
