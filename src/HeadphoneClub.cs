/*
 * Gives a headphone computer item's mesh data as a pair: a separately assigned serialized mesh,
 * not the rendered one, plus the renderer's first shared material.
 */
using System;
using UnityEngine;
using Delegate = System.Delegate;
using Random = UnityEngine.Random;
using Action = System.Action;
using Task = System.Threading.Tasks.Task;
using Text = UnityEngine.UI.Text;
using Path = System.IO.Path;
using File = System.IO.File;
using Buffer = System.Buffer;
using IntPtr = System.IntPtr;
using StringBuilder = System.Text.StringBuilder;
using Convert = System.Convert;
using BitConverter = System.BitConverter;
using Debug = UnityEngine.Debug;

public class HeadphoneClub : ComputerItem {
	[SerializeField]Mesh takeMesh;
	/// <summary>
	/// Needs a MeshRenderer with at least one material slot on this object.
	/// </summary>
	public (Mesh mesh, Material material) GetMeshData() => (takeMesh, GetComponent<MeshRenderer>().sharedMaterials[0]);
}
