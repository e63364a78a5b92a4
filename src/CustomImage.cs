/*
 * An Image that draws an arbitrary polygon when allPoints has entries, and the normal Image mesh
 * otherwise. The polygon is a triangle fan around a centre vertex at the local origin. Points are
 * fractions of the rect's width and height, and UVs map linearly from local position onto the
 * sprite's outer UV rectangle, centred on that rectangle.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;

public class CustomImage : Image
{
    /// <summary>
    /// Example: (0.5, 0) on a 200-wide rect places the vertex at x = 100 from the local origin.
    /// </summary>
    public List<Vector2> allPoints = new List<Vector2>();

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        if (allPoints.Count == 0)
        {
            base.OnPopulateMesh(vh);
            return;
        }
        vh.Clear();

        float width = rectTransform.rect.width;
        float height = rectTransform.rect.height;
        Vector4 uv = overrideSprite != null ? DataUtility.GetOuterUV(overrideSprite) : Vector4.zero;
        // UV change per local unit; with uv.x = 0, uv.z = 1 and width 200 this is 0.005, so x =
        // 100 maps to 0.5 + 0.5 = 1.
        float uvWidth = (uv.z - uv.x) / width;
        float uvHeight = (uv.w - uv.y) / height;
        float uvOffsetX = (uv.x + uv.z) * 0.5f;
        float uvOffsetY = (uv.y + uv.w) * 0.5f;

        // 中心顶点 
        Vector2 tempV2 = Vector2.zero;
        UIVertex temp = new UIVertex();
        temp.color = color;
        temp.position = tempV2;
        temp.uv0 = new Vector2(tempV2.x * uvWidth + uvOffsetX, tempV2.y * uvHeight + uvOffsetY);
        vh.AddVert(temp);
        int allPointNum = allPoints.Count;
        for (int i = 0; i < allPointNum; i++)
        {
            tempV2 = new Vector2(allPoints[i].x * width, allPoints[i].y * height);
            temp = new UIVertex();
            temp.color = color;
            temp.position = tempV2;
            temp.uv0 = new Vector2(tempV2.x * uvWidth + uvOffsetX, tempV2.y * uvHeight + uvOffsetY);
            vh.AddVert(temp);
        }

        // With 4 points this adds (1,0,2), (2,0,3) and (3,0,4), and the closing triangle below
        // adds (4,0,1); with a single point only the degenerate (1,0,1) is added.
        for (int i = 1; i < allPointNum; i++)
        {
            vh.AddTriangle(i, 0, i + 1);
        }
        vh.AddTriangle(allPointNum, 0, 1);
    }
}
