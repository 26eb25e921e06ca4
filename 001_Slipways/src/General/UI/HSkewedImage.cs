/*
 * Image whose mesh is sheared sideways. After the normal mesh is built, each vertex is moved right
 * in proportion to its height within the rect. The bottom edge stays in place, and the top edge
 * moves by height times tan(degreesSkewX).
 */
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI;

public class HSkewedImage : Image
{
    public float degreesSkewX = 20f;

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        base.OnPopulateMesh(vh);

        float height = rectTransform.rect.height;
        float width = rectTransform.rect.width;
        // Example: height 100 and 20 degrees gives tan ≈ 0.364, so the top edge moves about 36.4
        // units; negative degrees move it left.
        float offset = height * Mathf.Tan(degreesSkewX * Mathf.Deg2Rad);

        float yMin = rectTransform.rect.yMin;
        float xMin = rectTransform.rect.xMin;

        var v = new UIVertex();

        for (int i = 0; i < vh.currentVertCount; i++)
        {
            vh.PopulateUIVertex(ref v, i);
            // A vertex at half height gets half the offset.
            v.position += new Vector3(
                Mathf.Lerp(0, offset, (v.position.y-yMin) / height), 
                0, 0);
            vh.SetUIVertex(v, i);
        }
    }
}
