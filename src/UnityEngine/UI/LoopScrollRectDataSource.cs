/*
 * Fills a scroll cell given its transform and index: one source sends the index itself, the other
 * sends the matching array element.
 */
using UnityEngine;

namespace UnityEngine.UI
{
	public abstract class LoopScrollDataSource
	{
		public abstract void ProvideData (Transform transform, int idx);
	}

	public class LoopScrollSendIndexSource : LoopScrollDataSource
	{
		public static readonly LoopScrollSendIndexSource Instance = new LoopScrollSendIndexSource ();

		// Providing data by calling transform.SendMessage("ScrollCellIndex", idx).
		private LoopScrollSendIndexSource ()
		{}

		public override void ProvideData (Transform transform, int idx)
		{
			// SendMessage calls ScrollCellIndex on every component of the cell's object.
			transform.SendMessage ("ScrollCellIndex", idx);
		}
	}

	public class LoopScrollArraySource<T> : LoopScrollDataSource
	{
		private T[] objectsToFill;

		public LoopScrollArraySource(T[] objectsToFill)
		{
			this.objectsToFill = objectsToFill;
		}

		// Providing data by calling transform.SendMessage("ScrollCellContent", objectsToFill[idx]).
		public override void ProvideData (Transform transform, int idx)
		{
			// idx must lie within the array; the element, not the index, is sent.
			transform.SendMessage ("ScrollCellContent", objectsToFill[idx]);
		}
	}
}
