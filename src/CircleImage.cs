/*
 * Replaces the Image's usual quad with a triangle fan: one center vertex plus fillPercent ×
 * segements points on a circle. The circle's radius is half the shorter side of the rect, and the
 * drawn sector grows counterclockwise from the positive x axis as fillPercent rises. Unity calls
 * OnPopulateMesh whenever the graphic is rebuilt. Each vertex's UV maps its position into the
 * sprite's outer UV rectangle, measured from that rectangle's center.
 */
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;

//生成进度条的基类
public class CircleImage : Image
{
    //定义每个余弦扇形的片数
    public int segements = 40;
    //定义进度条当前百分比
    public float fillPercent = 1;
    //UGUI 在重绘制的时候会执行该方法
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        //清空 UGUI 自身顶点的缓存数据
        vh.Clear();
        //获取当前 图片对应的 RectTransfrom 区域的宽度
        float width = this.rectTransform.rect.width;
        //获取当前 图片对应的 RectTransfrom 区域的高度
        float height = this.rectTransform.rect.height;
        //以宽高中较低数值为半径
        float radius = 0.5f * Mathf.Min(width, height);
        //将 360度 分成 segements 块，计算出弧度制每次变化多少，确保每次三角形的边长相等
        float du = 2.0f * Mathf.PI / segements;
        //计算需要重绘弧线对应的扇形的数量
        int pc = (int)(fillPercent * segements);
        //获取图片未留白的区域，为 UV 映射坐标做准备
        var uv = overrideSprite != null ? DataUtility.GetOuterUV(overrideSprite) : Vector4.zero;
        //获取未被留白的 UV X 坐标的中点（正中心）
        float uvCenterX = (uv.x + uv.z) * 0.5f;
        //获取未被留白的 UV Y 坐标的中点（正中心）
        float uvCenterY = (uv.y + uv.w) * 0.5f;
        //获取未被留白的宽（UV X 轴的坐标为标准1）
        float uvWidth = (uv.z - uv.x) / width;
        //获取未被留白的高（UV Y 轴的坐标为标准1）
        float uvHeight = (uv.w - uv.y) / height;
        //定义光标的偏移位置
        float currentRad = 0.0f;
        //创建添加到 Mesh 模型中的 UGUI 的顶点属性 
        UIVertex v;
        //定义添加到 Mesh 模型中的正余弦扇形坐标点 
        Vector2 vecPos = Vector2.zero;
        //定义顶点数量
        int len = pc + 1;
        //定义添加到 Mesh 模型中的 UGUI 的顶点属性 
        v = new UIVertex();
        v.color = this.color;
        v.position = vecPos;
        //确保图片比较大的情况下贴图不会模糊
        v.uv0 = new Vector2(vecPos.x * uvWidth + uvCenterX, vecPos.y * uvHeight + uvCenterY);
        // Vertex 0 is the fan's center at the local origin, and every triangle added below shares
        // it.
        vh.AddVert(v);
        for (int i = 1; i < len; i++)
        {
            //计算当前弧度制对应的余弦值
            float x = Mathf.Cos(currentRad);
            //计算当前弧度制对应的正弦值
            float y = Mathf.Sin(currentRad);
            //计算出扇形点弧线位置的坐标值
            vecPos = new Vector2(x * radius, y * radius);
            //弧线偏移
            currentRad += du;
            //构建顶点对象
            v = new UIVertex();
            v.color = this.color;
            v.position = vecPos;
            //确保图片比较大的情况下贴图不会模糊
            v.uv0 = new Vector2(vecPos.x * uvWidth + uvCenterX, vecPos.y * uvHeight + uvCenterY);
            //将顶点对象添加到渲染对象中
            vh.AddVert(v);
        }
        //构建三角形
        int l = pc * 3;
        // Each pass joins arc vertices vIdx and vIdx+1 to the center, giving pc-1 triangles; for
        // example segements 40 and fillPercent 0.5 give pc 20, 21 vertices, l 60 and 19 triangles
        // spanning 0° to 171°.
        for (int i = 0, vIdx = 1; i < l - 3; i += 3, vIdx++)
        {
            vh.AddTriangle(vIdx, 0, vIdx + 1);
        }
        // Only an exact 1 closes the ring with a triangle from the last arc vertex back to vertex
        // 1; with 40 segements that last vertex sits at 351°.
        if (fillPercent == 1f)
        {
            vh.AddTriangle(len - 1, 0, 1);
        }
    }
}
