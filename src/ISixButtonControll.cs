/// <summary>
/// An emulator whose pads can use the X, Y, Z and Mode buttons.
/// </summary>
public interface ISixButtonControll
{
    void EnableSixButtonControll(bool enable);
}
