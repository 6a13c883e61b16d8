/*
 * Sprite that also carries a single public float value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed class ValueSprite : XNSprite
{
	public float Value;
}
