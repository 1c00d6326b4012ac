/*
 * A UI mesh effect that shades a Graphic vertically, blending from `bottomColor` at the lowest
 * vertex to `topColor` at the highest. It rebuilds the mesh with the recoloured vertices.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/Effects/Gradient")]
public class Gradient : BaseMeshEffect
{
    [SerializeField]
    private Color32 topColor = Color.white;

    [SerializeField]
    private Color32 bottomColor = Color.black;

    /// <summary>
    /// Inactive components leave the mesh untouched. The vertex stream lists three vertices per
    /// triangle, so it is rebuilt as a triangle stream after recolouring.
    /// </summary>
    public override void ModifyMesh(VertexHelper vh)
    {
        if (!this.IsActive())
        {
            return;
        }
        List<UIVertex> list = new List<UIVertex>();
        vh.GetUIVertexStream(list);
        this.ApplyGradient(list, 0, list.Count);
        vh.Clear();
        vh.AddUIVertexTriangleStream(list);
    }

    private void ApplyGradient(List<UIVertex> vertexList, int start, int end)
    {
        if (vertexList.Count == 0)
        {
            return;
        }
        // Finds the vertical extent of the range, seeded from the first vertex.
        float bottomY = vertexList[0].position.y;
        float topY = vertexList[0].position.y;
        for (int i = start; i < end; i++)
        {
            float y2 = vertexList[i].position.y;
            if (y2 > topY)
            {
                topY = y2;
            }
            else if (y2 < bottomY)
            {
                bottomY = y2;
            }
        }
        float height = topY - bottomY;
        for (int j = start; j < end; j++)
        {
            UIVertex value = vertexList[j];
            // The blend factor is the vertex's height above the bottom, divided by the total
            // height. For example, with a bottom of 0, a top of 100 and y = 25, the colour is a
            // quarter of the way from bottom to top.
            value.color = Color32.Lerp(this.bottomColor, this.topColor, (value.position.y - bottomY) / height);
            vertexList[j] = value;
        }
    }
}
