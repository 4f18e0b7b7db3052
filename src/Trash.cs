/*
 * Every 5 seconds of time fed by GlobalLoader's SecondUpdater, destroys Item objects on the hand
 * layer inside the renderer bounds, but only while the spot is out of view and over 12 units from
 * the camera.
 */
using UnityEngine;

public class Trash : MonoBehaviour {
	[SerializeField] private MeshRenderer rend;
	private float timer = 0f;
	private Player pl;
	private Collider[] cachedCollids;
	private void Start() {
		Sing<GlobalLoader>.get.SecondUpdater(CheckItems);
		pl = Sing<Player>.get;
		cachedCollids = new Collider[20];
	}
	private bool CheckItems(float x) {
		timer += x;
		if(timer >= 5f) {
			if(!Utils.IsVisible(transform.position, pl.cam) && (transform.position - pl.cam.transform.position).magnitude > 12f) {
				Bounds bnd = rend.bounds;
				int count = Physics.OverlapBoxNonAlloc(bnd.center, bnd.extents, cachedCollids, Quaternion.identity, 1 << CachedLayers.hand);
				count = Mathf.Min(count, cachedCollids.Length);
				GameObject go;
				for(int i = 0; i < count; i++) {
					if((go = cachedCollids[i].gameObject).GetComponent<Item>() != null) {
						Destroy(go);
					}
				}
			}
			timer = 0f;
		}
		return false;
	}
}
