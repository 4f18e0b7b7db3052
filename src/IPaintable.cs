/*
 * Paint target that gives a CommandBuffer per tool, has StartPaint, Painting and EndPaint hooks,
 * and answers whether it can draw.
 */
using UnityEngine;
using UnityEngine.Rendering;

public interface IPaintable
{
    CommandBuffer GetPaintBuffer(Tool tool);
    GameObject gmObj { get; }
    void StartPaint(Tool tool);
    void Painting(Tool tool);
    void EndPaint(Tool tool);
    bool RequestDraw(Tool tool);
}
