/*
 * Builds a Unity Gradient fluently: each SetColor call records a color key and an alpha key at the
 * same time, and reading gradient turns all recorded keys into a Gradient.
 */
using System.Collections.Generic;
using UnityEngine;

public class GradientUtil {

    private List<GradientColorKey> colors;
    private List<GradientAlphaKey> alphas;

    public GradientUtil() {
        colors = new List<GradientColorKey>();
        alphas = new List<GradientAlphaKey>();
    }

    public static GradientUtil Create() {
        return new GradientUtil();
    }

    public GradientUtil SetColor(Color32 color, float time) {
        colors.Add(new GradientColorKey() { color = color, time = time });
        // Alpha is taken from the Color32 byte, so a = 128 gives about 0.502.
        alphas.Add(new GradientAlphaKey() { alpha = color.a / 255f, time = time });
        return this;
    }

    /// <summary>
    /// A new Gradient is built on every read, so later SetColor calls do not change gradients
    /// already returned.
    /// </summary>
    public Gradient gradient {
        get {
            var g = new Gradient();
            g.SetKeys(colors.ToArray(), alphas.ToArray());
            return g;
        }
    }
}
