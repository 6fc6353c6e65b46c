using System;
using UnityEngine;

/// <summary>
/// A sprite with the colour that goes with it (e.g. a card's art and the tint of its light).
/// </summary>
[Serializable]
public struct SpriteWithData
{
    public Sprite Sprite;
    public Color Color;
}
