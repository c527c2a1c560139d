// Stand-in for the UIWidgets plug-in, as far as the game uses it: ListViewItem, IViewData<T>,
// ObservableList<T> (raises OnChange after EndUpdate), a list view that keeps one item component a
// data element and hands each its element through SetData, and ScrollRectEvents (pull events).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UIWidgets
{
	public interface IViewData<T>
	{
		void SetData(T item);
	}

	public class ListViewItem : MonoBehaviour
	{
		public int Index { get; set; } = -1;

		protected virtual void Awake() { }
	}

	/// <summary>A list whose changes, made between BeginUpdate and EndUpdate, raise OnChange once at the end.</summary>
	public class ObservableList<T> : IList<T>
	{
		readonly List<T> items = new List<T>();
		int updating;
		bool changed;

		public event Action OnChange;

		public ObservableList() { }
		public ObservableList(IEnumerable<T> collection) { items.AddRange(collection); }

		public void BeginUpdate() { updating++; }

		public void EndUpdate()
		{
			if (updating > 0) updating--;
			if (updating == 0 && changed) { changed = false; if (OnChange != null) OnChange(); }
		}

		void Changed()
		{
			changed = true;
			if (updating == 0) { changed = false; if (OnChange != null) OnChange(); }
		}

		public T this[int index] { get { return items[index]; } set { items[index] = value; Changed(); } }
		public int Count { get { return items.Count; } }
		public bool IsReadOnly { get { return false; } }
		public void Add(T item) { items.Add(item); Changed(); }
		public void AddRange(IEnumerable<T> collection) { items.AddRange(collection); Changed(); }
		public void Clear() { items.Clear(); Changed(); }
		public bool Contains(T item) { return items.Contains(item); }
		public void CopyTo(T[] array, int arrayIndex) { items.CopyTo(array, arrayIndex); }
		public int IndexOf(T item) { return items.IndexOf(item); }
		public void Insert(int index, T item) { items.Insert(index, item); Changed(); }
		public bool Remove(T item) { bool r = items.Remove(item); if (r) Changed(); return r; }
		public void RemoveAt(int index) { items.RemoveAt(index); Changed(); }
		public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
	}

	/// <summary>The list view: one copy of DefaultItem under Container for each element of DataSource,
	/// each given its element through SetData whenever the data source changes.</summary>
	public class ListViewCustom<TComponent, TItem> : MonoBehaviour where TComponent : ListViewItem
	{
		public TComponent DefaultItem;
		public Transform Container;
		public ScrollRect ScrollRect;

		ObservableList<TItem> dataSource;
		readonly List<TComponent> components = new List<TComponent>();

		public ObservableList<TItem> DataSource
		{
			get
			{
				if (dataSource == null) { dataSource = new ObservableList<TItem>(); dataSource.OnChange += UpdateView; }
				return dataSource;
			}
			set
			{
				if (dataSource != null) dataSource.OnChange -= UpdateView;
				dataSource = value;
				dataSource.OnChange += UpdateView;
				UpdateView();
			}
		}

		/// <summary>The item components shown, in order.</summary>
		public List<TComponent> Components { get { return components.FindAll(c => c != null && c.gameObject.activeSelf); } }

		public virtual void Init()
		{
			if (DefaultItem != null) DefaultItem.gameObject.SetActive(false);
			if (Container == null) Container = transform;
		}

		public virtual void UpdateView()
		{
			List<TItem> items = new List<TItem>(DataSource);
			while (components.Count < items.Count)
			{
				TComponent c = Instantiate(DefaultItem, Container);
				components.Add(c);
			}
			for (int i = 0; i < components.Count; i++)
			{
				bool used = i < items.Count;
				components[i].gameObject.SetActive(used);
				if (!used) continue;
				components[i].Index = i;
				SetData(components[i], items[i]);
			}
		}

		protected virtual void SetData(TComponent component, TItem item)
		{
			if (component is IViewData<TItem> view) view.SetData(item);
		}
	}

	/// <summary>The pull-to-refresh events of a ScrollRect (none is raised here).</summary>
	public class ScrollRectEvents : MonoBehaviour
	{
	}
}
