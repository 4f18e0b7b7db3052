using System;
using System.Collections.Generic;
using System.Linq;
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
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

/// <summary>
/// Start reads the source mesh from this MeshFilter and then replaces it with the built wall mesh,
/// so the component must exist before Start.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
public class CustomizedWall : MonoBehaviour {
	MeshFilter mask;
	public int id;
	public float sizeX,sizeY;
	public Sprite borderimg;
	GridElement[,] elements;
	Mesh newmsh;
	Mesh dirtFloorMesh;
	Vector3 msize,mextents,mcenter;
	/// <summary>
	/// "Height in world units of the border around walls"
	/// </summary>
	public float borderheight = 0;
	/// <summary>
	/// MeshFilter used for floor where there are no walls
	/// </summary>
	public MeshFilter dirtFloor;
	/// <summary>
	/// "The amount of space 'occupied' in this CustomizedWall"
	/// </summary>
	public float fullness {get {
		float sum = 0;
		for(int x = 0 ; x < elements.GetLength(0) ; x++) {
			for(int y = 0 ; y < elements.GetLength(1) ; y++) {
				sum = sum + (elements[x,y].wallid==-1?0:1);
			}
		}
		// Ratio of cells holding a wall to all cells, from 0 to 1; a 4x5 grid with 5 walls gives
		// 0.25.
		return sum / (elements.GetLength(0) * elements.GetLength(1));
	}}
	
	/// <summary>
	/// One entry per output triangle in build order, so a triangle index maps straight to its cell;
	/// byte2 limits row and column to what it can hold.
	/// </summary>
	List<byte2> grid_by_tri = new List<byte2>();
	private void Awake() {
		newmsh = new Mesh();
		if(dirtFloor != null) {
			dirtFloorMesh = new Mesh();
			dirtFloor.sharedMesh = dirtFloorMesh;
		}
	}
	/// <summary>
	/// "Gets the grid cell that contains an index into the mesh's triangle array"
	/// </summary>
	public GridElement GetCell(int triIndex) {
		// Indexes past the list give an empty cell with null arrays and wallid 0, not a free cell.
		if(triIndex>=grid_by_tri.Count) return default(GridElement);
		return elements[grid_by_tri[triIndex].x,grid_by_tri[triIndex].y];
	}
	void Start () {
		mask = GetComponent<MeshFilter>();
		var msh = mask.sharedMesh;
		var size = msh.bounds.size;
		var extents = msh.bounds.extents;
		msize = size;
		mextents = extents;
		mcenter = msh.bounds.center;
		// Rows follow mesh depth (z) and columns width (x), rounded up so partial cells at the
		// edge still count: a depth of 10 with sizeY 3 gives 4 rows.
		elements = new GridElement[Mathf.CeilToInt(size.z/sizeY), Mathf.CeilToInt(size.x/sizeX)];
		//Buffers for clipping algorithm
		Vector2[] rect = new Vector2[4];
		Vector2[] BufferA = new Vector2[6];
		Vector2[] BufferB = new Vector2[6];
		Vector2[] tribuffer = new Vector2[3];

		//Just setting a shorter name ontop of these
		Vector3[] srcvert = msh.vertices;
		int[] srctri = msh.triangles;
		//Holder arrays for the tris
		List<Vector3> v = new List<Vector3>();
		List<Vector2> u = new List<Vector2>();
		List<int> t = new List<int>();

		int regions_y = elements.GetLength(0);
		int regions_x = elements.GetLength(1);
		for(int row = 0 ; row < regions_y ; row++) {
			Vector3 rowg = Vector3.up*row*sizeY;
			for(int col = 0 ; col < regions_x ; col++) {
				Vector3 colg = Vector3.right*col*sizeX;
				// The source mesh is flattened to its x/z plane, with mesh z as the 2D y axis and
				// the grid origin at the minimum corner.
				Vector2 corner = (Vector2) (new Vector3(msh.bounds.min.x, msh.bounds.min.z) + colg + rowg);
				rect[0] = corner;
				rect[1] = corner + Vector2.up*sizeY;
				rect[2] = corner + Vector2.up*sizeY + Vector2.right*sizeX;
				rect[3] = corner + Vector2.right*sizeX;

				v.Clear();
				u.Clear();
				t.Clear();
				//Find all triangles that overlap with our area and clip them and then stick them in v
				for(int triind = 0 ; triind < srctri.Length/3 ; triind++) {
					Vector3 buff = srcvert[srctri[triind*3+0]];
					tribuffer[0] = new Vector3(buff.x, buff.z);
					buff = srcvert[srctri[1+triind*3]];
					tribuffer[1] = new Vector2(buff.x, buff.z);
					buff = srcvert[srctri[2+triind*3]];
					tribuffer[2] = new Vector2(buff.x, buff.z);
					int clip_verts = Utils.ClipPolygon(rect, tribuffer, BufferA, BufferB);
					// Triangles outside this cell clip to nothing and add no geometry.
					if(clip_verts <= 0) continue;
					//convert 2d vectors to 3d
					int vert_start = v.Count;
					for(int vps = 0 ; vps < clip_verts ; vps++) {
						v.Add(new Vector3(BufferB[vps].x, 0, BufferB[vps].y));
						// Cell-local UV from 0 to 1 across the cell, later remapped to the chosen
						// wall sprite by MatchUV.
						u.Add(new Vector3(
							Mathf.InverseLerp(corner.x, corner.x+sizeX, BufferB[vps].x),
							Mathf.InverseLerp(corner.y, corner.y+sizeY, BufferB[vps].y)
						));
					}
					// Fan-triangulates the clipped convex polygon: n vertices give n-2 triangles,
					// all sharing the first vertex.
					for(int vps = 0 ; vps < clip_verts-2 ; vps++) {
						t.Add(vert_start);
						t.Add(vert_start + 1 + vps);
						t.Add(vert_start + 2 + vps);
						grid_by_tri.Add(new byte2(row,col));
					}
				}
				// id is the row-major cell number, row*columns+col.
				elements[row,col] = new GridElement(t.ToArray(),v.ToArray(),u.ToArray(),row*regions_x+col);
			}
		}
		// The source mesh must be read fully before this swap; the grid is built once and the
		// original mesh is no longer referenced.
		mask.sharedMesh = newmsh;
		InitMeshCollider();
		UpdateWalls();
	}
	/// <summary>
	/// "Creates the necessary mesh collider for this object"
	/// </summary>
	void InitMeshCollider() {
		MeshCollider collider = GetComponent<MeshCollider>();
		if(collider==null) collider = gameObject.AddComponent<MeshCollider>();
		Mesh col = new Mesh();
		nverts.Clear();
		nuvs.Clear();
		ntris.Clear();
		for(int y = 0 ; y < elements.GetLength(0) ; y++) {
			for(int x = 0 ; x < elements.GetLength(1) ; x++) {
				GridElement ge = elements[y,x];
				// Offsets each cell's local indices by the vertices already batched, since every
				// cell indexes from zero.
				ntris.AddRange(ge.tris.Select(k=>k+nverts.Count));
				nverts.AddRange(ge.verts);
				nuvs.AddRange(ge.moduvs);
			}
		}
		col.vertices = nverts.ToArray();
		col.uv = nuvs.ToArray();
		col.triangles = ntris.ToArray();
		collider.sharedMesh = col;
	}
	void UpdateWalls() {
		newmsh.Clear();
		newmsh.MarkDynamic();
		nverts.Clear();
		nuvs.Clear();
		ntris.Clear();
		for(int y = 0 ; y < elements.GetLength(0) ; y++) {
			for(int x = 0 ; x < elements.GetLength(1) ; x++) {
				GridElement ge = elements[y,x];
				// Empty cells add no wall geometry but still hold their slot in the collider mesh
				// built in InitMeshCollider.
				if(ge.wallid == -1) continue;
				ntris.AddRange(ge.tris.Select(k=>k+nverts.Count));
				nverts.AddRange(ge.verts);
				nuvs.AddRange(ge.moduvs);
			}
		}
		if(borderheight>0) {
			HashSet<Edge> edges = new HashSet<Edge>(new EdgeComparer());
			
			for(int tempy = 0 ; tempy < elements.GetLength(0) ; tempy++) {
				for(int tempx = 0 ; tempx < elements.GetLength(1) ; tempx++) {
					GridElement ge = elements[tempy,tempx];
					if(ge.wallid == -1) continue;
					
					//Gets all edges that are only used once on a GridElement
					Edge[] ces = ge.cornerEdges;
					foreach(var ed in ces) {
						// An edge shared by two walled cells is added twice and so removed; only
						// outline edges remain to get a border.
						if(!edges.Add(ed)) {
							edges.Remove(ed);
						}
					}
				}
			}
			//Add the border on our batched edges
			Vector2[] uvs = borderimg.uv;
			// Two triangles over the quad f, s, f-down, s-down; the order sets which side faces
			// out.
			int[] trispitz = new int[]{2,1,0,1,2,3};
			foreach(var edge in edges) {
				ntris.AddRange(trispitz.Select(m=>m+nverts.Count));
				nverts.Add(edge.f);
				nverts.Add(edge.s);
				nverts.Add(edge.f - Vector3.up*borderheight);
				nverts.Add(edge.s - Vector3.up*borderheight);
				// Assumes the border sprite has exactly four UVs matching the four quad vertices.
				nuvs.AddRange(uvs);
			}
		}
		newmsh.vertices = nverts.ToArray();
		newmsh.triangles = ntris.ToArray();
		newmsh.uv = nuvs.ToArray();
		newmsh.RecalculateNormals();
		//Tiled Floors
		if(dirtFloor == null) return;
		dirtFloorMesh.Clear();
		dirtFloorMesh.MarkDynamic();
		nverts.Clear();
		nuvs.Clear();
		ntris.Clear();
		for(int y = 0 ; y < elements.GetLength(0) ; y++) {
			for(int x = 0 ; x < elements.GetLength(1) ; x++) {
				GridElement ge = elements[y,x];
				// Every cell is drawn in the floor: walled cells just above the surface, empty
				// ones dropped by borderheight so they sit at the bottom of the border.
				ntris.AddRange(ge.tris.Select(k=>k+nverts.Count));
				//Yikes there is a lot of querying here cause of this getter
				if(ge.wallid >= 0)
					ge.verts.Modify(x=>nverts.Add(x+Vector3.up*0.0005f));
				else
					ge.verts.Modify(x=>nverts.Add(x+Vector3.up*(0.0005f-borderheight)));
				//UV Calculation
				ge.verts.Modify(x=>{
					//UVs are between 0 > 1 while extents go -x to x around the centre so we need to transform the range into 0 >1
					var uvos = new Vector2(Mathf.InverseLerp(mcenter.x+mextents.x, mcenter.x-mextents.x, x.x), Mathf.InverseLerp(mcenter.z+mextents.z, mcenter.z-mextents.z, x.z));
					nuvs.Add(uvos);
				});
			}
		}
		dirtFloorMesh.vertices = nverts.ToArray();
		dirtFloorMesh.triangles = ntris.ToArray();
		dirtFloorMesh.uv = nuvs.ToArray();
		dirtFloorMesh.RecalculateNormals();
	}
	//Buffers used while building meshes
	List<Vector3> nverts = new List<Vector3>();
	List<Vector2> nuvs = new List<Vector2>();
	List<int> ntris = new List<int>();
	/// <summary>
	/// "Puts a wall at a specific triangle in the mesh"
	/// </summary>
	public bool PlaceWall(int triIndex, int wallid) {
		//Our triangle index is valid
		if(triIndex>=grid_by_tri.Count) return false;
		//If the wallid assignment fails
		if(!elements[grid_by_tri[triIndex].x,grid_by_tri[triIndex].y].SetWall(wallid)) return false;
		//Updates
		UpdateWalls();
		return true;
	}
	/// <summary>
	/// "Removes a wall from a triangle in the mesh, calling the appropriate functions on the grid element.
	/// "Returns false if this operation fails"
	/// </summary>
	public bool RemoveWall(int triIndex) {
		if(triIndex>=grid_by_tri.Count) return false;
		//If the wallremoval assignment fails
		if(!elements[grid_by_tri[triIndex].x,grid_by_tri[triIndex].y].RemoveWall()) return false;
		UpdateWalls();
		return true;
	}
	/// <summary>
	/// "Struct to be serialized, contains wall ids"
	/// </summary>
	public struct GridElement {
		//Buffer for corneredges algorithm
		static Dictionary<Vector2Int, bool> vertcounter = new Dictionary<Vector2Int, bool>();
		public int wallid;
		public int[] tris;
		public Vector3[] verts;
		Vector2[] uvs;
		public Vector2[] moduvs;
		public Sprite wallImage {get;private set;}
		public Edge[] cornerEdges {get;private set;}
		public Bounds bounds {get;private set;}
		public int id;
		/// <summary>
		/// "Fills a given mesh with this gridelement data. the target mesh's uvs match the FINAL wall material, with all uv arrangement being taken care of."
		/// </summary>
		public void FillMesh(Mesh targetMesh, int wlid) {
			targetMesh.Clear();
			targetMesh.MarkDynamic();
			//Re-center vertices'
			Vector3[] newvec = new Vector3[verts.Length];
			//Our bounds is 2d because of how it was calculated
			Vector3 center = new Vector3(bounds.center.x, 0, bounds.center.y);
			// Vertices are centred on the cell so the preview mesh sits at its own origin.
			verts.Modify((x,y)=>newvec[y]=x-center);
			//UV Matching
			Vector2[] newUv = new Vector2[uvs.Length];
			MatchUV(uvs, newUv, wlid);
			//Stick em on there
			targetMesh.vertices = newvec;
			targetMesh.uv = newUv;
			targetMesh.triangles = tris;
		}
		/// <summary>
		/// "Takes in data to create a grid element"
		/// </summary>
		/// <param name="tris">tris</param>
		/// <param name="verts">verts</param>
		/// <param name="uvs">uv</param>
		/// <param name="id">id</param>
		public GridElement(int[] tris, Vector3[] verts, Vector2[] uvs, int id) {
			this.id = id;
			// Duplicate vertices left by clipping neighbouring triangles are merged within 0.001
			// units, with their UVs kept in step.
			List<Vector3> nverts = new List<Vector3>(verts);
			List<Vector2> nuvs = new List<Vector2>(uvs);
			//NOTE: We could use a better solution for this, since this involves totally re-generating uv and verts quite a lot
			//Because of clipping we have a lot of verts with SIMILAR per coordinates, we want to find and eliminate all
			for(int vertind1 = 0 ; vertind1 < nverts.Count-1 ; vertind1++) {
				for(int vertind2 = vertind1+1 ; vertind2 < nverts.Count ; vertind2++) {
					//If length between two verts is less than 0.001, we delete one of them out
					if((nverts[vertind1]-nverts[vertind2]).magnitude > 0.001f) continue;
					nverts.RemoveAt(vertind2);
					nuvs.RemoveAt(vertind2);
					// Steps back so the element shifted into the removed slot is checked too.
					vertind2--;
				}
			}
			for(int tri = 0 ; tri < tris.Length ; tri++) {
				//All tri indexes are then redirected to guarantee that if any verts are moved, they are made to point to the correct index again
				for(int verti = 0 ; verti < nverts.Count ; verti++) {
					// Each triangle index is remapped by position against the original verts, so
					// tris must still index the unmerged array here; the passed array is changed
					// in place.
					if((verts[tris[tri]] - nverts[verti]).magnitude > 0.001f) continue;
					tris[tri] = verti;
					break;
				}
			}
			//We then set our "final" list to this newly consumed version
			this.verts = nverts.ToArray();
			//Then calculate the bounds of the mesh
			float miny = 100, minx = 100,maxy = -100,maxx = -100;
			this.verts.Modify(x=>{
				maxx = Mathf.Max(x.x, maxx);
				maxy = Mathf.Max(x.z, maxy);
				minx = Mathf.Min(x.x, minx);
				miny = Mathf.Min(x.z, miny);
			});
			var bc = new Vector2(Mathf.Lerp(minx,maxx,0.5f), Mathf.Lerp(miny, maxy, 0.5f));
			// Bounds are 2D (x, z stored as x, y), which is why FillMesh rebuilds the 3D centre
			// from center.y.
			this.bounds = new Bounds(bc, new Vector2(maxx-minx, maxy-miny));
			//Finalized arrays of uv and tris
			this.uvs = nuvs.ToArray();
			this.tris = tris;
			//Sane defaults
			wallid = -1;
			wallImage = null;
			moduvs = new Vector2[this.uvs.Length];
			// Sized for GetCornerEdges, which fills this array.
			cornerEdges = new Edge[this.tris.Length/3 + 2];
			Utils.GetCornerEdges(this.tris, this.verts, cornerEdges, vertcounter);
		}
		/// <summary>
		/// "Removes a wall from this object. returns if this operation suceeded"
		/// </summary>
		public bool RemoveWall() {
			if(wallid == -1) return false; //Operation failed because wall is already removed  
			wallid = -1;
			return true;
		}
		/// <summary>
		/// "Matches a set of global uvs to the uvs of the resultant wall"
		/// </summary>
		public static void MatchUV(Vector2[] rootuv, Vector2[] moduvs, int id) {
			var wall = Sing<GlobalLoader>.get.clubWalls[id];
			var resuv = wall.uv;
			for(int x = 0 ; x < rootuv.Length ; x++) {
				// The sprite's UV corners set the range: index 0 to 1 across, 2 to 0 up.
				moduvs[x] = new Vector2(Mathf.Lerp(resuv[0].x,resuv[1].x,rootuv[x].x),Mathf.Lerp(resuv[2].y,resuv[0].y,rootuv[x].y));
			}
		}
		/// <summary>
		/// "Sets a wall to this object. returns if this operation suceeded"
		/// </summary>
		public bool SetWall(int id) {
			// Fails on a cell that already has a wall, so walls must be removed before being
			// replaced.
			if(wallid >= 0) return false;
			if(id < 0) return false; //Cannot place an invalid wall
			wallid = id;
			wallImage = Sing<GlobalLoader>.get.clubWalls[wallid];
			MatchUV(uvs, moduvs, wallid);
			return true;
		}
	}

	public struct ClubSaveData {
		CustomizedWall wall;
		public ClubSaveData(CustomizedWall wall) {
			this.wall = wall;
		}
		public void SetWallIds(int[,] ids) {
			for(int x = 0 ; x < wall.elements.GetLength(0) ; x++) {
				for(int y = 0 ; y < wall.elements.GetLength(1) ; y++) {
					// Loaded ids of -1 are rejected by SetWall, leaving those cells empty; cells
					// already walled keep their wall.
					wall.elements[x,y].SetWall(ids[x,y]);
				}
			}
			wall.UpdateWalls();
		}
		public int[,] GetWallIds() {
			int[,] returnInfo = new int[wall.elements.GetLength(0),wall.elements.GetLength(1)];
			for(int x = 0 ; x < wall.elements.GetLength(0) ; x++) {
				for(int y = 0 ; y < wall.elements.GetLength(1) ; y++) {
					returnInfo[x,y] = wall.elements[x,y].wallid;
				}
			}
			return returnInfo;
		}
	}
}
