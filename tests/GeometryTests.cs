/*
 * Checks that BinPacking places MeshRenderer footprints inside a rectangular area starting at the
 * given origin, and that it hands back the renderers it could not place. Each test builds
 * unit-footprint boxes, runs Start and then PackItems, and reads the resulting transforms and
 * bounds.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class GeometryTests : TestBase
{
    [Fact]
    public void BinPackingPutsFootprintsSideBySideAndReportsWhatDoesNotFit()
    {
        var a = Scenery.Box("a", new Vector3(1, 1, 1), new Vector3(10, 0, 10));
        var b = Scenery.Box("b", new Vector3(1, 1, 1), new Vector3(20, 0, 10));
        var c = Scenery.Box("c", new Vector3(1, 1, 1), new Vector3(30, 0, 10));
        var packing = new BinPacking();
        // A 2 x 1 area holds two 1 x 1 footprints, so exactly one of the three boxes is expected
        // in left.
        packing.Start(Vector3.zero, 1.5f, new Vector2(2, 1), new[] { a, b, c });
        packing.PackItems(out List<MeshRenderer> left, out _);
        Assert.Single(left);
        var placed = new List<MeshRenderer> { a, b, c };
        placed.Remove(left[0]);
        // A unit cube resting on the y = 0 floor has its centre at half its height, 0.5.
        Assert.Equal(0.5f, placed[0].transform.position.y, 3);
        // Side by side means the centres of the two placed boxes are one footprint width, 1, apart
        // along x.
        Assert.Equal(1f, Mathf.Abs(placed[0].transform.position.x - placed[1].transform.position.x), 3);
        foreach (var r in placed)
        {
            Assert.InRange(r.bounds.min.x, -0.001f, 2.001f);
            Assert.InRange(r.bounds.max.z, 0, 1.001f);
        }
    }

    [Fact]
    public void BinPackingStacksShortPropsOfOneMeshIntoAColumn()
    {
        var a = Scenery.Box("a", new Vector3(1, 0.4f, 1), new Vector3(10, 0, 10));
        // Instantiate copies a, so both renderers share one mesh.
        var b = Object.Instantiate(a.gameObject).GetComponent<MeshRenderer>();
        var packing = new BinPacking();
        // A 1 x 1 area holds only one footprint on the floor, so the pair fits only if b sits on
        // a. Their y values then differ by the 0.4 height and their x values match.
        packing.Start(Vector3.zero, 1f, new Vector2(1, 1), new[] { a, b });
        packing.PackItems(out List<MeshRenderer> left, out _);
        Assert.Empty(left);
        Assert.Equal(0.4f, Mathf.Abs(a.transform.position.y - b.transform.position.y), 3);
        Assert.Equal(a.transform.position.x, b.transform.position.x, 3);
    }
}
