// Stand-in for the LoopScrollRect package's base class (UnityEngine.UI.LoopScrollRect), which the
// game's LoopVerticalScrollRect and LoopHorizontalScrollRect derive from. There is no viewport to
// fill here: the list keeps a live cell for every index from its first one to totalCount, each
// taken from the prefab pool and handed its index through the data source; refreshing hands the
// indexes out again and adds or returns cells to match totalCount.
using System.Collections.Generic;
using SG;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class LoopScrollRect : UIBehaviour
	{
		public LoopScrollPrefabSource prefabSource = new LoopScrollPrefabSource();
		public int totalCount;
		public LoopScrollDataSource dataSource = LoopScrollSendIndexSource.Instance;
		public float threshold = 0;
		public RectTransform content;
		public RectTransform viewport;

		protected float contentSpacing = -1;
		protected GridLayoutGroup m_GridLayout = null;
		protected int directionSign = 0;
		protected int itemTypeStart = 0;
		protected int itemTypeEnd = 0;

		protected abstract float GetSize(RectTransform item);
		protected abstract float GetDimension(Vector2 vector);
		protected abstract Vector2 GetVector(float value);
		protected abstract bool UpdateItems(Bounds viewBounds, Bounds contentBounds);

		/// <summary>The live cells, first index first.</summary>
		public List<Transform> Cells()
		{
			List<Transform> cells = new List<Transform>();
			if (content != null) foreach (Transform cell in content) cells.Add(cell);
			return cells;
		}

		protected virtual void Awake()
		{
			if (content == null) content = (RectTransform)transform;
			m_GridLayout = content.GetComponent<GridLayoutGroup>();
			HorizontalOrVerticalLayoutGroup line = content.GetComponent<HorizontalOrVerticalLayoutGroup>();
			contentSpacing = m_GridLayout != null ? (directionSign == 1 ? m_GridLayout.spacing.x : m_GridLayout.spacing.y) : line != null ? line.spacing : 0f;
		}

		int CellsPerStep { get { return m_GridLayout != null && m_GridLayout.constraint != GridLayoutGroup.Constraint.Flexible ? m_GridLayout.constraintCount : 1; } }

		/// <summary>Returns every cell to the pool and makes the cells from offset to totalCount.</summary>
		public void RefillCells(int offset = 0)
		{
			foreach (Transform cell in Cells()) ReturnCell(cell);
			itemTypeStart = itemTypeEnd = Mathf.Max(0, offset);
			while (NewItemAtEnd() > 0) { }
			LayoutRebuilder.ForceRebuildLayoutImmediate(content);
		}

		/// <summary>Hands every live cell its index again, then makes or returns cells to match totalCount.</summary>
		public void RefreshCells()
		{
			while (itemTypeEnd > itemTypeStart && itemTypeEnd > totalCount) DeleteItemAtEnd();
			List<Transform> cells = Cells();
			for (int i = 0; i < cells.Count; i++) dataSource.ProvideData(cells[i], itemTypeStart + i);
			while (NewItemAtEnd() > 0) { }
			LayoutRebuilder.ForceRebuildLayoutImmediate(content);
		}

		public void SetDirtyPublic() { }

		RectTransform MakeCell(int index, bool atStart)
		{
			RectTransform cell = prefabSource.GetObject().transform as RectTransform;
			cell.SetParent(content, false);
			if (atStart) cell.SetAsFirstSibling(); else cell.SetAsLastSibling();
			dataSource.ProvideData(cell, index);
			return cell;
		}

		static void ReturnCell(Transform cell) { ResourceManager.Instance.ReturnObjectToPool(cell.gameObject); }

		protected float NewItemAtStart()
		{
			float size = 0;
			for (int i = 0; i < CellsPerStep && itemTypeStart > 0; i++)
			{
				itemTypeStart--;
				size = Mathf.Max(size, GetSize(MakeCell(itemTypeStart, true)));
			}
			return size;
		}

		protected float NewItemAtEnd()
		{
			float size = 0;
			for (int i = 0; i < CellsPerStep && itemTypeEnd < totalCount; i++)
			{
				size = Mathf.Max(size, GetSize(MakeCell(itemTypeEnd, false)));
				itemTypeEnd++;
			}
			return size;
		}

		protected float DeleteItemAtStart()
		{
			float size = 0;
			for (int i = 0; i < CellsPerStep && itemTypeEnd > itemTypeStart; i++)
			{
				Transform cell = Cells()[0];
				size = Mathf.Max(size, GetSize((RectTransform)cell));
				ReturnCell(cell);
				itemTypeStart++;
			}
			return size;
		}

		protected float DeleteItemAtEnd()
		{
			float size = 0;
			for (int i = 0; i < CellsPerStep && itemTypeEnd > itemTypeStart; i++)
			{
				List<Transform> cells = Cells();
				Transform cell = cells[cells.Count - 1];
				size = Mathf.Max(size, GetSize((RectTransform)cell));
				ReturnCell(cell);
				itemTypeEnd--;
			}
			return size;
		}
	}
}
