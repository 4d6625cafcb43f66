/*
 * Holds an HSV selection window and a multiply-add transform for each channel. A caller tests a
 * color with Matches and, when it falls inside, remaps it either in place with ApplyHSV or into an
 * RGB Color with ApplyModifier.
 */
using UnityEngine;

[CreateAssetMenu(fileName ="VertexFilterSettings")]
public class VertexFilterSettings : ScriptableObject
{
    [Header("Input Values")]
    [Range(0f, 1f)] public float hueMin = 0.145f;
    [Range(0f, 1f)] public float hueMax = 0.249f;
    [Range(0f, 1f)] public float satMin = 0.6999999f;
    [Range(0f, 1f)] public float satMax = 1f;
    [Range(0f, 1f)] public float valMin = 0.1725f;
    [Range(0f, 1f)] public float valMax = 0.718f;

    [Header("Output Values")]
    public float hueMul = 1f;
    public float hueAdd = 0f;
    public float satMul = 1f;
    public float satAdd = 0f;
    public float valMul = 1f;
    public float valAdd = 0f;

    // Test for matching HSV values.
    public bool Matches(float hue, float sat, float val)
    {
        // All six bounds are inclusive, so a value equal to a min or max still matches.
        return hue >= hueMin && hue <= hueMax &&
               sat >= satMin && sat <= satMax &&
               val >= valMin && val <= valMax;
    }

    // Apply the modifier based on in-place hsv.
    public void ApplyHSV(ref float hue, ref float sat, ref float val)
    {
        // Hue wraps into [0,1): hue 0.9 with hueAdd 0.2 gives 1.1, which repeats to 0.1. Sat and
        // val are not clamped.
        hue = Mathf.Repeat(hue * hueMul + hueAdd, 1f);
        sat = sat * satMul + satAdd;
        val = val * valMul + valAdd;
    }

    // Apply a modifier without changing the original values.
    public Color ApplyModifier(float hue, float sat, float val)
    {
        return Color.HSVToRGB(Mathf.Repeat(hue * hueMul + hueAdd, 1f), sat * satMul + satAdd, val * valMul + valAdd);
    }
}
