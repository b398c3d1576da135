/*
 * Nine named colour choices, White through LightBlue, as an enum.
 */
using UnityEngine;

public enum HRDColorID
{
    White,
    Red,
    Blue,
    Green,
    Yellow,
    Orange,
    Pink,
    Purple,
    LightBlue
}
