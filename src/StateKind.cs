/// <summary>
/// A floor cell's kind. The value is the second index of TileSprite's texture table, which has
/// five columns: column 0 holds the floor pieces picked at random, column 4 the eight wall pieces
/// that SelectFrame chooses between.
/// </summary>
public enum StateKind
{
    Fire,
    Pit,
    Liquid,
    Dead,
    Wall
}
