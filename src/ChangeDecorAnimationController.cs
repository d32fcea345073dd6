/*
 * Pulses a luminance offset on the renderers of one decor object at a time, so the piece being
 * changed stands out. Animate first calls Stop. It then takes the first SkinnedMeshRenderer among
 * the decor's children or, if there is none, every child SpriteRenderer whose material has
 * "_LuminanceOffset". It starts a coroutine on the MainBehavior singleton that rewrites that float
 * each frame. The static fields hold the single running coroutine and its targets, and Stop writes
 * 0 back to them and clears them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChangeDecorAnimationController {
    /// <summary>
    /// Peak scale for the sine wave, so the offset stays within a small range around zero.
    /// </summary>
    private const float SPRITE_MAX_OFFSET = 0.215f;
    private const float MESH_MAX_OFFSET = 0.215f;

    private static Coroutine _animation;

    private static SkinnedMeshRenderer _mesh;
    private static List<SpriteRenderer> _sprites = new List<SpriteRenderer>();

    public static void Animate(Transform decor) {
        ChangeDecorAnimationController.Stop();

        SkinnedMeshRenderer mesh = decor.GetComponentInChildren<SkinnedMeshRenderer>();

        if (mesh) {
            ChangeDecorAnimationController._mesh = mesh;

            // A mesh whose material lacks the property is still kept in _mesh, so Stop will write
            // 0 to it even though no coroutine ran.
            if (ChangeDecorAnimationController._mesh.material.HasProperty("_LuminanceOffset")) {
                ChangeDecorAnimationController._animation = SingletonBehavior<MainBehavior>.Instance.StartCoroutine(
                    ChangeDecorAnimationController.AnimateMeshDecor());
            }
        } else {
            SpriteRenderer[] sprites = decor.GetComponentsInChildren<SpriteRenderer>();

            for (int i = 0; i < sprites.Length; ++i) {
                if (sprites[i].material.HasProperty("_LuminanceOffset")) {
                    ChangeDecorAnimationController._sprites.Add(sprites[i]);
                }
            }

            if (ChangeDecorAnimationController._sprites.Count > 0) {
                ChangeDecorAnimationController._animation = SingletonBehavior<MainBehavior>.Instance.StartCoroutine(
                    ChangeDecorAnimationController.AnimateSpriteDecor());
            }
        }
    }

    public static IEnumerator AnimateMeshDecor() {
        while (true) {
            // Dividing by 15 makes one full sine cycle last about 2π × 15 ≈ 94 frames, tied to
            // frame count rather than elapsed time.
            float frames = Time.frameCount / 15f;
            // Sin lies in -1..1, so adding 0.1 and scaling by 0.215 gives about -0.19 to 0.24,
            // slightly biased toward brighter.
            float sin = (Mathf.Sin(frames) + 0.1f) * ChangeDecorAnimationController.MESH_MAX_OFFSET;

            // Checked every frame because the mesh can be destroyed while the coroutine runs; this
            // ends the coroutine.
            if (ChangeDecorAnimationController._mesh == null) {
                yield break;
            }

            ChangeDecorAnimationController.SetMaterialLuminance(ChangeDecorAnimationController._mesh, sin);

            yield return null;
        }
    }

    public static IEnumerator AnimateSpriteDecor() {
        while (true) {
            float frames = Time.frameCount / 15f;
            float sin = (Mathf.Sin(frames) + 0.1f) * ChangeDecorAnimationController.SPRITE_MAX_OFFSET;

            foreach (SpriteRenderer spr in ChangeDecorAnimationController._sprites) {
                // One destroyed sprite ends the whole animation rather than just being skipped.
                if (spr == null) {
                    yield break;
                }

                ChangeDecorAnimationController.SetMaterialLuminance(spr, sin);
            }

            yield return null;
        }
    }

    private static void SetMaterialLuminance(Renderer targetRenderer, float lumValue) {
        if (targetRenderer == null) {
            Debug.LogWarning("Can't set luminance material, targetRenderer not exists");
            return;
        }
        if (targetRenderer.material == null) {
            Debug.LogWarning("Can't set luminance material, targetRenderer not include material component");
            return;
        }

        targetRenderer.material.SetFloat("_LuminanceOffset", lumValue);
    }

    public static void Stop() {
        if (ChangeDecorAnimationController._animation != null) {
            SingletonBehavior<MainBehavior>.Instance.StopCoroutine(ChangeDecorAnimationController._animation);
        }

        // The luminance is reset before the references are dropped, so no decor is left partly
        // lit.
        if (ChangeDecorAnimationController._mesh) {
            ChangeDecorAnimationController.SetMaterialLuminance(ChangeDecorAnimationController._mesh, 0f);
        }
        foreach (SpriteRenderer spr in ChangeDecorAnimationController._sprites) {
            ChangeDecorAnimationController.SetMaterialLuminance(spr, 0f);
        }

        ChangeDecorAnimationController._mesh = null;
        // Animate only adds to this list, so clearing here is what keeps sprites from an earlier
        // decor out of the next animation.
        ChangeDecorAnimationController._sprites.Clear();
    }
}
