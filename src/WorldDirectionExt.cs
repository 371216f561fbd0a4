/// <summary>
/// Direction helpers for world-map navigation. IsVertical is simply the negation of IsHorizontal,
/// so any value other than left or right counts as vertical. Invert swaps each direction for its
/// opposite. Dir turns the four arrow buttons into directions. Any value that neither switch
/// handles falls back to left.
/// </summary>
public static class WorldDirectionExt
{
    public static bool IsHorizontal(this WorldDirection direction)
        => direction == WorldDirection.left || direction == WorldDirection.right;
    public static bool IsVertical(this WorldDirection direction) => !IsHorizontal(direction);

    public static WorldDirection Invert(this WorldDirection direction)
    {
        switch (direction)
        {
            case WorldDirection.left:
                return WorldDirection.right;
            case WorldDirection.right:
                return WorldDirection.left;
            case WorldDirection.up:
                return WorldDirection.down;
            case WorldDirection.down:
                return WorldDirection.up;
        }
        return WorldDirection.left;
    }

    public static WorldDirection Dir(this CButton button)
    {
        switch (button)
        {
            case CButton.Left:
                return WorldDirection.left;
            case CButton.Right:
                return WorldDirection.right;
            case CButton.Up:
                return WorldDirection.up;
            case CButton.Down:
                return WorldDirection.down;
        }
        return WorldDirection.left;
    }
}
