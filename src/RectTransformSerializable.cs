/*
 * Copies a RectTransform's anchors, position, size, pivot, offsets and scale into plain fields
 * that can be serialized, for storing a layout apart from the live object.
 */
using System;
using UnityEngine;

[System.Serializable]
public class RectTransformSerializable {
	public Vector2 aMin, aMax, aPos, sDelta, pivot, offsetMin, offsetMax;
    public Vector3 Scale;

	public RectTransformSerializable () {
	}

	public RectTransformSerializable (RectTransform rt) {
		aMin = rt.anchorMin;
		aMax = rt.anchorMax;
		aPos = rt.anchoredPosition;
		sDelta = rt.sizeDelta;
		pivot = rt.pivot;
		offsetMin = rt.offsetMin;
		offsetMax = rt.offsetMax;
		Scale = rt.localScale;
	}
}
