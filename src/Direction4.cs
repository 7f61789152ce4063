/// <summary>
/// The four joystick directions. The order matches MyJoystick's ANGLES and its button0..4
/// textures; Max selects the image drawn when the pad is not pressed.
/// </summary>
public enum Direction4
{
    Left = 0,
    Up = 1,
    Right = 2,
    Down = 3,
    Max = 4
}
