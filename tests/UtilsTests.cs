/*
 * Checks the line intersection of Utils on sloped and vertical lines, along with its
 * point-in-polygon and same-side tests.
 */
using UnityEngine;
using Xunit;

public class UtilsTests
{
    [Fact]
    public void IntersectionHandlesVerticalAndSlopedLines()
    {
        Assert.Equal(new Vector2(1, 1), Utils.Intersection(new Vector2(0, 0), new Vector2(2, 2), new Vector2(0, 2), new Vector2(2, 0)));
        // The first line is y = 2x + 1, so it crosses x = 1 at y = 3.
        Assert.Equal(new Vector2(1, 3), Utils.Intersection(new Vector2(0, 1), new Vector2(2, 5), new Vector2(1, -4), new Vector2(1, 9)));
        Assert.Equal(new Vector2(3, 3), Utils.Intersection(new Vector2(3, -1), new Vector2(3, 7), new Vector2(0, 0), new Vector2(1, 1)));
    }

    [Fact]
    public void PointSideAndPolygonTests()
    {
        var square = new[] { new Vector2(0, 0), new Vector2(4, 0), new Vector2(4, 4), new Vector2(0, 4) };
        Assert.True(Utils.IsIn(new Vector2(1, 1), square));
        Assert.False(Utils.IsIn(new Vector2(5, 1), square));
        // The points (2,0) and (5,1) both lie below y = x, which gives true; (1,0) and (3,0) on
        // either side of x = 2 give false.
        Assert.True(Utils.IsInPointSide(new Vector2(0, 0), new Vector2(1, 1), new Vector2(2, 0), new Vector2(5, 1)));
        Assert.False(Utils.IsInPointSide(new Vector2(2, 0), new Vector2(2, 5), new Vector2(1, 0), new Vector2(3, 0)));
    }
}
