using UnityEngine;

/// <summary>
/// The page bar at the bottom of the screens; it knows the screen it belongs to.
/// </summary>
public class BottomPageBarView : MonoBehaviour
{
	ViewController viewController;

	public void SetViewController(ViewController vc)
	{
		viewController = vc;
	}
}

/// <summary>
/// Screen controller with no behaviour of its own beyond ViewController.
/// </summary>
public class HomePageNewFeedTableViewController : ViewController { }

/// <summary>
/// Screen controller with no behaviour of its own beyond ViewController.
/// </summary>
public class PetBrowserTableViewController : ViewController { }

/// <summary>
/// Screen controller with no behaviour of its own beyond ViewController.
/// </summary>
public class EditPetViewController : ViewController { }
