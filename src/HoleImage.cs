/*
 * An Image whose stencil material, when it sits under a mask and has no active Mask of its own,
 * draws only where the stencil differs from the enclosing mask's value. This makes it render
 * outside the parent mask's area, which produces a cut-out effect.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class HoleImage : Image
{
    public override Material GetModifiedMaterial(Material baseMaterial)
    {
        var toUse = baseMaterial;

        if (m_ShouldRecalculateStencil)
        {
            var rootCanvas = MaskUtilities.FindRootSortOverrideCanvas(transform);
            // Non-maskable images get depth 0, so the base material is returned unchanged.
            m_StencilValue = maskable ? MaskUtilities.GetStencilDepth(transform, rootCanvas) : 0;
            m_ShouldRecalculateStencil = false;
        }

        var maskComponent = GetComponent<Mask>();
        if (m_StencilValue > 0)
        {
            if (maskComponent == null || !maskComponent.IsActive())
            {
                // The reference and read mask are (1 << depth) - 1; for example depth 2 gives 3.
                // Keep leaves the stencil buffer untouched.
                var maskMat = StencilMaterial.Add(toUse, (1 << m_StencilValue) - 1, StencilOp.Keep, CompareFunction.NotEqual, ColorWriteMask.All, (1 << m_StencilValue) - 1, 0);
                // The previous stencil material is released before being replaced, so the shared
                // material counts stay balanced.
                StencilMaterial.Remove(m_MaskMaterial);
                m_MaskMaterial = maskMat;
                toUse = m_MaskMaterial;
            }
        }

        return toUse;
    }

}
