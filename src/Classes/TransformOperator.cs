/*
 * Pools GameObjects that survive scene loads and keeps them in Main.reader.tOperators. Get hands
 * out the first entry not in use, or creates and registers a new one. Release only clears the
 * in-use flag and unparents the object, while DeleteAll destroys every object and empties the
 * pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class TransformOperator {
	public GameObject tOperator;
	public bool inUse;

	/// <summary>
	/// Returns the transform component of GameObject <see cref="tOperator"/> if it exists.
	/// Returns null otherwise.
	/// </summary>
	public Transform tr {get {
			if(tOperator != null) {
				return tOperator.transform;
			} else {
				return null;
			}
		}}

	/// <summary>
	/// De/Serialization will fail if we use a normal property method.
	/// </summary>
	public static TransformOperator Get() {
		TransformOperator t = null;

		// Without Main.reader nothing is pooled and null is returned.
		if(Main.reader != null) {

			TransformOperator first = null;
			foreach(TransformOperator tEntry in Main.reader.tOperators) {

				if(first == null) {
					if(!tEntry.inUse) {
						first = tEntry;
						break;
					}
				}
			}

			if(first == null) {
				t = new TransformOperator();
				t.tOperator = new GameObject();
				t.tOperator.name = "W Transform Operator";
				t.inUse = true;
				GameObject.DontDestroyOnLoad(t.tOperator);
				Main.reader.tOperators.AddLast(t);
			} else {
				t = first;
				t.inUse = true;
			}

		}

		bool repeated = false;
		// If the reused entry's GameObject was destroyed, the entry is dropped and Get is called
		// again. The repeated call resets the scale itself.
		if(t != null && t.tOperator == null) {
			Main.reader.tOperators.Remove(t);
			t = Get();
			repeated = true;
		}

		if(!repeated && t != null) {
			// Resets scale so a reused operator starts at unit scale.
			t.tOperator.transform.localScale = Vector3.one;
		}
		return t;
	}

	public void Release() {
		if(inUse) {
			inUse = false;
			if(tOperator != null) tOperator.transform.SetParent(null);
		}
	}

	public static void ReleaseAll() {
		if(Main.reader != null && Main.reader.tOperators != null)
			foreach(TransformOperator t in Main.reader.tOperators) {
				t.Release();
			}
	}

	public static void DeleteAll() {
		TransformOperator.ReleaseAll();
		if(Main.reader != null && Main.reader.tOperators != null) {
			foreach(TransformOperator t in Main.reader.tOperators) {
				GameObject.DestroyImmediate(t.tOperator);
			}
			Main.reader.tOperators.Clear();
		}
	}
}
