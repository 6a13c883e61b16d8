/// <summary>
/// A bonus-reel item. The value indexes ItemCollector's item textures (0 to 24), and from
/// SpriteType5 on it is exactly 3 below its BeamKind (CountdownScreen casts carriedItem + 3).
/// QuestionMark asks ItemCollector.GrabItem for a random available item.
/// </summary>
public enum ItemKind
{
    SpriteType0,
    SpriteType1,
    SpriteType2,
    SpriteType3,
    SpriteType4,
    SpriteType5,
    SpriteType6,
    SpriteType7,
    SpriteType8,
    SpriteType9,
    SpriteType10,
    SpriteType11,
    SpriteType12,
    SpriteType13,
    SpriteType14,
    SpriteType15,
    SpriteType16,
    SpriteType17,
    SpriteType18,
    SpriteType19,
    SpriteType20,
    SpriteType21,
    SpriteType22,
    SpriteType23,
    SpriteType24,
    QuestionMark
}
