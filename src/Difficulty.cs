/// <summary>
/// Four difficulty levels with explicit values, from Normal at 0 up to Master at 3.
/// </summary>
public enum Difficulty
{
	Normal = 0,
	Hard = 1,
	Insane = 2,
	Master = 3,
}
