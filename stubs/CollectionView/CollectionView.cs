// Stand-in for the CollectionView/TableView UI package: a CollectionView asks its delegate for the
// number of cells and for each cell (ReloadData), and lends the delegate cells made from a prefab
// (reused when a reload returns them); cells are laid out in the view's layout group. Nothing is
// drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public interface ICollectionViewDelegate
{
	float GetCellViewSize(CollectionView view, int dataIndex);
	int GetNumberOfCells(CollectionView view);
	CollectionViewCell GetCellView(CollectionView view, int dataIndex);
}

/// <summary>A cell: its fixed width or height (0 for none) and its aspect ratio.</summary>
public class CollectionViewCell : MonoBehaviour
{
	public float width;
	public float height;
	public float aspectRatio = 1f;
	internal CollectionViewCell prefab;
}

public class CollectionView : MonoBehaviour
{
	public enum LayoutDirectionEnum { Vertical, Horizontal }

	public LayoutDirectionEnum layoutDirection = LayoutDirectionEnum.Vertical;
	public ICollectionViewDelegate Delegate { get; set; }

	[SerializeField] HorizontalOrVerticalLayoutGroup m_LayoutGroup;
	readonly List<CollectionViewCell> live = new List<CollectionViewCell>();
	readonly List<CollectionViewCell> spare = new List<CollectionViewCell>();

	/// <summary>The group the cells sit in (made on this object when the scene set none).</summary>
	public HorizontalOrVerticalLayoutGroup LayoutGroup
	{
		get
		{
			if (m_LayoutGroup == null)
			{
				m_LayoutGroup = GetComponent<HorizontalOrVerticalLayoutGroup>();
				if (m_LayoutGroup == null) m_LayoutGroup = layoutDirection == LayoutDirectionEnum.Horizontal ? (HorizontalOrVerticalLayoutGroup)gameObject.AddComponent<HorizontalLayoutGroup>() : gameObject.AddComponent<VerticalLayoutGroup>();
			}
			return m_LayoutGroup;
		}
	}

	/// <summary>The cells shown, in order.</summary>
	public List<CollectionViewCell> Cells() { return new List<CollectionViewCell>(live); }

	/// <summary>Returns every cell, then asks the delegate for the count and for each cell and its size.</summary>
	public void ReloadData()
	{
		foreach (CollectionViewCell cell in live)
		{
			if (cell == null) continue;
			cell.gameObject.SetActive(false);
			spare.Add(cell);
		}
		live.Clear();
		if (Delegate == null) return;
		int count = Delegate.GetNumberOfCells(this);
		for (int i = 0; i < count; i++)
		{
			float size = Delegate.GetCellViewSize(this, i);
			CollectionViewCell cell = Delegate.GetCellView(this, i);
			RectTransform rt = (RectTransform)cell.transform;
			rt.SetParent(LayoutGroup.transform, false);
			rt.SetAsLastSibling();
			if (layoutDirection == LayoutDirectionEnum.Horizontal) rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size);
			else rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size);
			live.Add(cell);
		}
		LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)LayoutGroup.transform);
	}

	/// <summary>A cell made from the prefab: a returned one when there is, else a new copy.</summary>
	public CollectionViewCell GetCellView(CollectionViewCell cellPrefab)
	{
		CollectionViewCell cell = spare.Find(c => c != null && c.prefab == cellPrefab);
		if (cell != null)
		{
			spare.Remove(cell);
			return cell;
		}
		cell = Instantiate(cellPrefab, LayoutGroup.transform);
		cell.prefab = cellPrefab;
		return cell;
	}
}

/// <summary>A behaviour that feeds a CollectionView: it becomes the view's delegate when it wakes.</summary>
public class CollectionViewController : MonoBehaviour, ICollectionViewDelegate
{
	public CollectionView view;
	public List<CollectionViewCell> cellViewPrefabs = new List<CollectionViewCell>();

	protected virtual void Awake()
	{
		if (view != null) view.Delegate = this;
	}

	protected virtual CollectionViewCell GetCell(int dataIndex) { return cellViewPrefabs[0]; }

	public virtual int GetNumberOfCells(CollectionView view) { return 0; }

	public virtual CollectionViewCell GetCellView(CollectionView view, int dataIndex) { return view.GetCellView(GetCell(dataIndex)); }

	public virtual float GetCellViewSize(CollectionView view, int dataIndex)
	{
		CollectionViewCell cell = GetCell(dataIndex);
		return view.layoutDirection == CollectionView.LayoutDirectionEnum.Horizontal ? cell.width : cell.height;
	}
}

/// <summary>A row of a table view.</summary>
public class TableViewCell : MonoBehaviour
{
	public int dataIndex { get; set; }
}
