using UnityEngine;

/// <summary>
/// Copies an emulator's pixel image into a texture.
/// </summary>
public interface IVideoOutputHandler
{
    void Link(int[] buffer, int width, int height);
    void Reset();
    void Resize(int width, int height);
    void SetBuffer(int[] ibuffer, bool filtered);
    void UpdateTexture(Texture2D curTexture);
}
