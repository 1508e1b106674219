/*
 * Asset of gradients and curves that turn normalized weather values into colors and intensities.
 */
using UnityEngine;

public class WeatherVisualData : ScriptableObject
{
	public Gradient sunColor;
	public AnimationCurve sunIntensity;
	public Gradient ambientColor;
	public AnimationCurve ambientIntensity;
	public Gradient topColor;
	public Gradient bottomColor;
}
