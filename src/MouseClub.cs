/*
 * Gives a mouse computer item's mesh data as a pair: the mesh from its own MeshFilter and its
 * renderer's first shared material.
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

public class MouseClub : ComputerItem {
	/// <summary>
	/// Both components must be on this same object.
	/// </summary>
	public (Mesh mesh, Material material) GetMeshData() => (GetComponent<MeshFilter>().sharedMesh,GetComponent<MeshRenderer>().sharedMaterials[0]);
}
