/*
 * Draws a pulsing outline on a sprite, also in the editor: enabling swaps in the glow material and
 * starts an endless alpha tween on glowColor, every frame pushes the outline values into the
 * renderer's property block, and disabling restores the default material and stops the tween.
 */
using DG.Tweening;
using UnityEngine;

[ExecuteInEditMode]
public class SpriteGlow : MonoBehaviour {
    public Material glowMaterial;
    public Material defaultMaterial;

    [ColorUsage(true, true, 0f, 8f, 0.125f, 3f)]
    public Color glowColor = Color.white;
    [Range(0, 20)]
    public int outlineWidth = 3;

    [Range(0f, 20f)]
    public float blindTime = 0.5f;
    [Range(0f, 1f)]
    public float alphaFrom = 0.3f;
    [Range(0f, 1f)]
    public float alphaTo = 0.6f;

    private SpriteRenderer _spriteRenderer;
    private Tweener _tweener;

    private void OnEnable() {
        _spriteRenderer = GetComponent<SpriteRenderer>();
        _spriteRenderer.material = glowMaterial;

        UpdateOutline(true);
        Blind(alphaFrom);
    }

    private void Blind(float endValue) {
        // Each finished tween starts the next toward the other end: ending at 0.3 with alphaTo 0.6
        // heads to 0.6, and ending at 0.6 heads back to alphaFrom 0.3.
        _tweener = DOTween.ToAlpha(() => glowColor, x => glowColor = x, endValue, blindTime)
            .OnComplete(() => Blind(endValue < alphaTo ? alphaTo : alphaFrom));
    }

    private void OnDisable(){
        _spriteRenderer.material = defaultMaterial;
        UpdateOutline(false);
        // Killed without completing, so OnComplete does not fire and no new tween starts.
        _tweener.Kill(false);
    }

    private void Update () {
        // The tween only changes the glowColor field, so the colour has to be copied into the
        // renderer every frame.
        UpdateOutline(true);
	}

    private void UpdateOutline(bool outline) {
        MaterialPropertyBlock mpb = new MaterialPropertyBlock();
        // Reads the existing block first so other per-renderer properties survive.
        _spriteRenderer.GetPropertyBlock(mpb);
        mpb.SetFloat("_Outline", outline ? 1f : 0f);
        mpb.SetColor("_OutlineColor", glowColor);
        mpb.SetFloat("_OutlineSize", outlineWidth);
        _spriteRenderer.SetPropertyBlock(mpb);
    }
}
