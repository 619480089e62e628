/// <summary>
/// Declares no named values; default(ThrowCuffStyle) is the zero value.
/// </summary>
public enum ThrowCuffStyle
{
}
