/*
 * Tints a set of materials toward a bright red while a short timer runs, then restores their
 * snapshotted colours once it expires. SetMaterials must be called before Update, and the owner
 * calls Update each frame; while ImpactDetected stays true the timer restarts every frame, since
 * nothing here clears it.
 */
using UnityEngine;

/// <summary>
/// Flashes the materials red for a short time when an impact is detected.
/// </summary>
public class HRDImpactFeedback
{
    private Color[] _originalColors;
    private readonly float HitTime = 0.02f;
    private float _currentHitTime;
    private Material[] _materials;
    private readonly float ColorFactor = 2.5f;

    public bool ImpactDetected;

    public HRDImpactFeedback()
    {

    }

    public void SetMaterials(Material[] materials)
    {
        _materials = materials;
        int lmats = _materials.Length;
        _originalColors = new Color[lmats];
        for (int i = 0; i < lmats; ++i)
        {
            Material mat = _materials[i];
            _originalColors[i] = mat.color;
        }
    }

    private void SetColor(float colorfactor)
    {
        int lmats = _materials.Length;
        if (colorfactor == 0)
        {
            for (int i = 0; i < lmats; ++i)
            {
                Material mat = _materials[i];
                mat.color = _originalColors[i];
            }
        }
        else
        {
            for (int i = 0; i < lmats; ++i)
            {
                Material mat = _materials[i];
                // Only 0 or 1 is passed in, so this gives exactly Color.red scaled by 2.5, an
                // over-bright red.
                mat.color = Color.Lerp(_originalColors[i], Color.red * ColorFactor, colorfactor);
            }
        }
    }

    public void Update()
    {
        if (ImpactDetected)
        {
            _currentHitTime = HitTime;
        }
        if (_currentHitTime > 0)
        {
            _currentHitTime -= Time.deltaTime;
            SetColor(1);
        }
        else
        {
            SetColor(0);
        }
    }
}
