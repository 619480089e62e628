/// <summary>
/// The two directions a jump can take: vertical or horizontal.
/// </summary>
public enum JumpDirection
{
	Vertical,
	Horizontal
}
