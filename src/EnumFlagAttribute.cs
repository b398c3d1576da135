using UnityEngine;

/// <summary>
/// Marks a [Flags] enum field so the inspector edits it as a mask.
/// </summary>
public class EnumFlagAttribute : PropertyAttribute {
}
