using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

/// <summary>
/// VedorArea/empty/slot <-이 컴포넌트
/// VedorArea 의 EmptyArea/PetInfoCard 
/// VedorArea 의 EmptyArea/Status
/// 이 오브젝트들이 하나의 씬에 있는 상황이면 여러개의 컴포넌트가 돌아가지 않아 버거움.
/// </summary>
public class Old_PetInfoCardCellView : TableViewCell
{
}
