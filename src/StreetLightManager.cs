/*
 * Collects mesh renderers, optionally by copying template objects onto every pivot child, and
 * enables each one only while the camera is within distance. The check covers stepcount renderers
 * per physics step, and the whole object is switched off by day.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StreetLightManager : MonoBehaviour
{
	public bool arrange = true;
	public float distance = 33f;
	Transform mainInstance;
	public GameObject[] instanceObjects;
	public Transform pivot;
	int stepcount = 20;
	List<MeshRenderer> objs = new List<MeshRenderer>();
	int currstep = 0;
	Transform cam;
	public Material[] emitMats;

	void OnDayNightChange(bool day)
	{
		// Deactivating the GameObject by day also stops its FixedUpdate; the emission keyword on
		// the listed materials is toggled to match.
		Utils.LateStart(2, () =>
		{
			gameObject.SetActive(!day);
			if (day)
				Utils.Modify(emitMats, x => x.DisableKeyword("_EMISSION"));
			else
				Utils.Modify(emitMats, x => x.EnableKeyword("_EMISSION"));
		});
	}

	void Start()
	{
		cam = Sing<Player>.get.cam.transform;
		Sing<DayCycle>.get.DayNightChange += OnDayNightChange;

		if (arrange)
		{
			// The templates sit around the first child, so copies go only to children from index 1
			// and child 0 keeps the originals.
			mainInstance = pivot.GetChild(0);
			Vector3[] locposes = new Vector3[instanceObjects.Length];
			Quaternion[] deltarots = new Quaternion[instanceObjects.Length];
			Transform creationParent = instanceObjects[0].transform.parent;

			Utils.Modify(instanceObjects, x => objs.Add(x.transform.GetComponent<MeshRenderer>()));

			for (int c = 0; c < locposes.Length; c++)
			{
				// Stores each template's offset relative to the first child so the same placement
				// can be rebuilt on any other child.
				locposes[c] = mainInstance.InverseTransformPoint(instanceObjects[c].transform.position);
				deltarots[c] = Quaternion.Inverse(mainInstance.rotation) * instanceObjects[c].transform.rotation;
			}

			//instance others
			for (int i = 1; i < pivot.childCount; i++)
			{
				Utils.Modify(instanceObjects, (x, y) =>
				{
					Transform obj = Instantiate(x, creationParent).transform;
					obj.position = pivot.GetChild(i).TransformPoint(locposes[y]);
					obj.rotation = pivot.GetChild(i).rotation * deltarots[y];

					objs.Add(obj.GetComponent<MeshRenderer>());
				});
			}
		}
		else
			Utils.Edit(pivot.transform, (x, y) => objs.Add(x.GetComponent<MeshRenderer>()));
	}

	/// <summary>
	/// Handles one slice per call: with 50 renderers the slices are 0–19, 20–39 and 40–49, then 3 *
	/// 20 = 60 ≥ 50 resets currstep to 0.
	/// </summary>
	void FixedUpdate()
	{
		//updates
		for (int i = (currstep+1)*stepcount, c = currstep*stepcount; c < Mathf.Min(i, objs.Count); c++)
		{
			bool shouldBeActive = (objs[c].transform.position - cam.transform.position).magnitude <= distance;
			if (shouldBeActive != objs[c].enabled)
				objs[c].enabled = shouldBeActive;
		}

		currstep++;
		if (currstep * stepcount >= objs.Count)
			currstep = 0;
	}
}
