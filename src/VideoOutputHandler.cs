/*
 * Copies a packed 32-bit image from an int array into a power-of-two byte buffer and uploads it to
 * a texture. Link adopts a caller's array, while Resize allocates a new one. Both size the byte
 * buffer to the next power of two on each side.
 */
using System;
using UnityEngine;

public class VideoOutputHandler : IVideoOutputHandler
{
    public const int TEXTURE_PIXEL_SIZE = 0x4;
    int _WIDTH;
    public int WIDTH
    {
        get
        {
            return _WIDTH;
        }
    }

    int _HEIGHT;
    public int HEIGHT
    {
        get
        {
            return _HEIGHT;
        }
    }

    int[] _IMG;
    public int[] DATA
    {
        get
        {
            return _IMG;
        }
    }

    byte[] _BUFFER;
    public byte[] BUFFER
    {
        get
        {
            return _BUFFER;
        }
    }

    public void Link(int[] buffer, int width, int height)
    {
        _WIDTH = width;
        _HEIGHT = height;
        _IMG = buffer;
        // Example: 320x224 gives 512 x 256 x 4 = 524,288 bytes.
        _BUFFER = new byte[nextPowerOfTwo(width) * TEXTURE_PIXEL_SIZE * nextPowerOfTwo(height)];
    }

    public void Reset()
    {
    }

    public void Resize(int width, int height)
    {
        _WIDTH = width;
        _HEIGHT = height;

        _IMG = new int[_WIDTH * _HEIGHT];
        _BUFFER = new byte[nextPowerOfTwo(width) * TEXTURE_PIXEL_SIZE * nextPowerOfTwo(height)];
    }

    public void SetBuffer(int[] ibuffer, bool filtered)
    {
    }

    public void UpdateTexture(Texture2D curTexture)
    {
        int width = curTexture.width;
        int height = curTexture.height;

        // With a 256-row texture and 224 image rows, fromY is 32, so buffer rows 0 to 31 keep
        // their earlier contents.
        int fromY = height - _HEIGHT;

        for (int i = 0; i < HEIGHT; ++i)
        {
            // BlockCopy counts bytes, so int offsets are multiplied by 4. The destination stride
            // uses the texture width, which must equal the buffer's padded width.
            Buffer.BlockCopy(_IMG, i * WIDTH * TEXTURE_PIXEL_SIZE, _BUFFER, (i + fromY) * width * TEXTURE_PIXEL_SIZE, WIDTH * TEXTURE_PIXEL_SIZE);
        }

        curTexture.LoadRawTextureData(_BUFFER);
        curTexture.Apply();
    }

    int nextPowerOfTwo(int value)
    {
        return Mathf.IsPowerOfTwo(value) ? value : Mathf.NextPowerOfTwo(value);
    }
}
