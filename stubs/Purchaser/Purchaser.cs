// Stand-in for the in-app purchase (billing) component the game's scenes hold. It never pays:
// every purchase answers unpaid and grants nothing. Only a test's own call to PayForTests may make
// it answer paid.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Purchaser : MonoBehaviour
{
	readonly List<string> requested = new List<string>();
	bool pays;

	/// <summary>The product ids asked for, oldest first.</summary>
	public List<string> Requested() { lock (requested) return new List<string>(requested); }

	/// <summary>For tests only: makes later purchases answer paid.</summary>
	public void PayForTests(bool paid) { pays = paid; }

	/// <summary>Asks the store for a product; the answer (paid or not, and the id) goes to onFinish.</summary>
	public void purchaseProduct(Action<bool, string> onFinish, string productId)
	{
		lock (requested) requested.Add(productId);
		Debug.Log("Purchaser::purchaseProduct " + productId + (pays ? " paid" : " not paid: no store here"));
		if (onFinish != null) onFinish(pays, productId);
	}
}
