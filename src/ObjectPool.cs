using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The tiles of the stair. A hidden tile is free; each tile has a material of its own, so that
/// GroundAlpha can fade one tile without touching the others.
/// </summary>
public class ObjectPool {

	private GameObject prefab;
	private Material material;
	private Transform parent;
	private List<GameObject> itemList = new List<GameObject>();

	public void Create(GameObject prefab, int count, Material material, Transform parent) {
		this.prefab = prefab;
		this.material = material;
		this.parent = parent;
		for (int a = 0; a < count; a++) {
			AddItem ();
		}
	}

	GameObject AddItem() {
		GameObject item = GameObject.Instantiate (prefab, parent);
		item.GetComponent<Renderer> ().material = new Material (material);
		RemoveItem (item);
		itemList.Add (item);
		return item;
	}

	/// <summary>
	/// Shows a free tile at position in color with alpha 0, so that GroundAlpha fades it in. When
	/// every tile is in use, one more is made.
	/// </summary>
	public GameObject NewItem(Vector3 position, Color color) {
		GameObject item = itemList.Find (x => !x.activeSelf);
		if (item == null) {
			item = AddItem ();
		}
		item.transform.localPosition = position;
		color.a = 0f;
		MaterialReturn (item).color = color;
		item.SetActive (true);
		return item;
	}

	public Material MaterialReturn(GameObject item) {
		return item.GetComponent<Renderer> ().material;
	}

	public void TweenDown(GameObject item) {
		TweenPosition tween = item.GetComponent<TweenPosition> ();
		tween.from = item.transform.localPosition;
		tween.to = tween.from + Vector3.down;
		tween.ResetToBeginning ();
		tween.PlayForward ();
	}

	public void RemoveItem(GameObject item) {
		item.GetComponent<TweenPosition> ().enabled = false;
		item.SetActive (false);
	}

	public void ClearItem() {
		itemList.ForEach (RemoveItem);
	}

	public void Dispose() {
		itemList.ForEach (GameObject.Destroy);
		itemList.Clear ();
	}
}
