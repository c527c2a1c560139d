/*
 * Feeds a collection view with up to six trade pet cells. SetPetList stores the list, the owner id
 * and the edit flag, then reloads the view. Each cell's TradePetView gets the pet at its index, or
 * null past the list's end, along with the stored owner and flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UIWidgets;
using System.Linq;


public class TradePetCollectionView : CollectionViewController
{
    List<PetInfo> list;
    string ListUserId;
    bool IsEditMode;

    public void SetPetList(List<PetInfo> _list, string ListOwner, bool isEditMode)
    {
        list = _list;
        ListUserId = ListOwner;
        IsEditMode = isEditMode;
        view.ReloadData();
    }


    public override int GetNumberOfCells(CollectionView view)
    {

        if (list == null)
        {
            return 0;
        }

        int count = list.Count;
        // A null list gives no cells, and a longer list shows only its first six pets.
        return count > 6 ? 6 : count;
    }

    public override CollectionViewCell GetCellView(CollectionView view, int dataIndex)
    {
        var item = view.GetCellView(GetCell(dataIndex));
        item.gameObject.SetActive(true);

        TradePetView tradeView = item.GetComponent<TradePetView>();

        if (dataIndex < list.Count)
        {
            tradeView.SetPet(list[dataIndex], ListUserId, IsEditMode);
        }
        else
        {
            tradeView.SetPet(null, ListUserId, IsEditMode);
        }

        return item;
    }




}
