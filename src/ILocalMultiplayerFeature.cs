/// <summary>
/// An emulator that plays two players over the local network.
/// </summary>
public interface ILocalMultiplayerFeature
{
    void SendQuitMessage();
    bool IsInMultiplayerMode();
    void ClientReconnect();
}
