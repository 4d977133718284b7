// Stand-in for the purchaser script (CompleteProject.Purchaser) and its store (billing). Not the store:
// it answers unpaid, so a purchase fails and grants nothing.
using System;
using UnityEngine;

namespace CompleteProject {

	public class Purchaser : MonoBehaviour {
		public const string productNoADS = "NoADS";

		public void BuyNonConsumable () {
			Console.WriteLine ("Purchase failed: " + productNoADS + ", the store answered unpaid");
		}

		// The store's answer for a paid purchase. Only a test's own call makes it; no start, setting
		// or command does.
		public void ProcessPurchase (string productId) {
			if (productId.Equals (productNoADS)) {
				PlayerPrefs.SetInt ("NoADS", 1);
			}
		}
	}
}
