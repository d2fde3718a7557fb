using System;
using UnityEngine;

/// <summary>
/// One curve per axis, sampled separately along a flight.
/// </summary>
[Serializable]
public class Vector3AnimationCurve {
    public AnimationCurve X;
    public AnimationCurve Y;
    public AnimationCurve Z;
}
