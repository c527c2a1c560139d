/*
 * Horizontal form of LoopScrollRect: it supplies the x-axis sizes and offsets the base class works
 * with and decides when cells must be added or removed at either end as the view moves. Awake sets
 * directionSign to 1 and logs an error if the content has a GridLayoutGroup not constrained by row
 * count.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
	// Simple horizontal ScrollRect with infinite scroll implemented
	[AddComponentMenu("UI/Loop Horizontal Scroll Rect", 50)]
	[DisallowMultipleComponent]
	public class LoopHorizontalScrollRect : LoopScrollRect
	{
		public LoopHorizontalScrollRect ()
		{}

		protected override float GetSize (RectTransform item)
		{
			// An item's size is the spacing plus the grid cell width, or its preferred width when
			// the content has no grid layout.
			float size = contentSpacing;
			if (m_GridLayout != null)
			{
				size += m_GridLayout.cellSize.x;
			}
			else
			{
				size += LayoutUtility.GetPreferredWidth(item);
			}
			return size;
		}

		protected override float GetDimension (Vector2 vector)
		{
			return vector.x;
		}

		protected override Vector2 GetVector (float value)
		{
			return new Vector2 (-value, 0);
		}

		protected override void Awake ()
		{
			base.Awake ();

			directionSign = 1;

			GridLayoutGroup layout = content.GetComponent<GridLayoutGroup> ();
			if (layout != null && layout.constraint != GridLayoutGroup.Constraint.FixedRowCount) {
				Debug.LogError( "[LoopHorizontalScrollRect] unsupported GridLayoutGroup constraint" );
			}
		}

		// Adjust the cached content size, and return true if we need to reposition the cells.
		protected override bool UpdateItems(Bounds viewBounds, Bounds contentBounds)
		{
			bool changed = false;
			if (viewBounds.max.x > contentBounds.max.x)
			{
				float size = NewItemAtEnd();
				float totalSize = size;
				// Keeps adding cells at the end until their total width covers the gap to the
				// view's right edge; a size of 0 stops the loop. E.g. a 250 gap with 100-wide
				// cells adds three cells.
				while (size > 0 && viewBounds.max.x > contentBounds.max.x + totalSize) {
					size = NewItemAtEnd();
					totalSize += size;
				}
				if (totalSize > 0) {
					changed = true;
				}
			} else if (viewBounds.max.x < contentBounds.max.x - threshold)
			{
				// Cells are removed only when the content overhangs the view by more than
				// threshold, so small moves inside that margin remove nothing.
				float size = DeleteItemAtEnd();
				float totalSize = size;
				while (size > 0 && viewBounds.max.x < contentBounds.max.x - threshold - totalSize) {
					size = DeleteItemAtEnd();
					totalSize += size;
				}
				if (totalSize > 0) {
					changed = true;
				}
			}

			// The start edge is checked on its own in the same way, so both ends can change in one
			// call.
			if (viewBounds.min.x < contentBounds.min.x)
			{
				float size = NewItemAtStart();
				float totalSize = size;
				while (size > 0 && viewBounds.min.x < contentBounds.min.x - totalSize) {
					size = NewItemAtStart();
					totalSize += size;
				}
				if (totalSize > 0) {
					changed = true;
				}
			} else if (viewBounds.min.x > contentBounds.min.x + threshold)
			{
				float size = DeleteItemAtStart();
				float totalSize = size;
				while (size > 0 && viewBounds.min.x > contentBounds.min.x + threshold + totalSize) {
					size = DeleteItemAtStart();
					totalSize += size;
				}
				if (totalSize > 0) {
					changed = true;
				}
			}

			// True tells the caller that cells were added or removed and need repositioning.
			return changed;
		}
	}
}
