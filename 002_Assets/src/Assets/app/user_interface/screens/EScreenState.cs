/// <summary>
/// A screen's position: out, in, or moving in or out between the two.
/// </summary>
public enum EScreenState
{
    OUT,
    IN,
    MOVING_IN,
    MOVING_OUT
}
