using Stores.Cloud;
using UnityEngine;
using Stores.Views;
using Stores.Models;
using UIWidgets;
using Stores;
using Stores.Controllers;
using Stores.Managers;
using DG.Tweening;
using Stores.Networking.Stores;
using PlayFab.ClientModels;
using Stores.Networking.Playfab;

/// <summary>
/// Placeholder behaviour whose Start and Update are empty, so attaching it to a screen adds no
/// logic.
/// </summary>
public class EmptyViewController : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
}
