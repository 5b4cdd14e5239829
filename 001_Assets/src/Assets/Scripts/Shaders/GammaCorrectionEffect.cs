/*
 * Sets the shader's _Gamma to 100 / Toolbox.gamma and blits through it, e.g. 125 gives 0.8; at
 * exactly 100 the frame is copied unchanged.
 */
using UnityEngine;

[AddComponentMenu("Image Effects/Gamma Correction")]
[ExecuteInEditMode]
public class GammaCorrectionEffect : UnityStandardAssets.ImageEffects.ImageEffectBase {
    private void OnRenderImage(RenderTexture source, RenderTexture destination) {
        if(Toolbox.gamma != 100) {
            material.SetFloat("_Gamma", 1f / ((float)Toolbox.gamma / 100f));
            Graphics.Blit(source, destination, material);
        }
        else {
            Graphics.Blit(source, destination);
        }
    }
}
