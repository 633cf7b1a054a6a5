using System;
using UnityEngine;

/// <summary>
/// Reads each pad's keys every frame into PlayerKeys (up, down, left, right, A, B, C, start, X,
/// Y, Z, mode; 1 while held) and calls the callback when a byte changes.
/// </summary>
public class GameInputController : MonoBehaviour
{
    public static GameInputController Instance;

    private static readonly KeyCode[][] keyMap =
    {
        new[] { KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.Z, KeyCode.X,
            KeyCode.C, KeyCode.Return, KeyCode.A, KeyCode.S, KeyCode.D, KeyCode.Q },
        new[] { KeyCode.I, KeyCode.K, KeyCode.J, KeyCode.L, KeyCode.V, KeyCode.B,
            KeyCode.N, KeyCode.Space, KeyCode.F, KeyCode.G, KeyCode.H, KeyCode.R }
    };

    public byte[][] PlayerKeys = { new byte[12], new byte[12] };
    public bool isEnableUpdate = true;
    private Action cbInputHasChange;

    void Awake()
    {
        Instance = this;
    }

    public void SetCBInputHasChange(Action callback)
    {
        cbInputHasChange = callback;
    }

    void Update()
    {
        if (!isEnableUpdate)
        {
            return;
        }
        bool changed = false;
        for (int pad = 0; pad < keyMap.Length; pad++)
        {
            for (int i = 0; i < keyMap[pad].Length; i++)
            {
                byte value = (byte)(Input.GetKey(keyMap[pad][i]) ? 1 : 0);
                changed |= PlayerKeys[pad][i] != value;
                PlayerKeys[pad][i] = value;
            }
        }
        if (changed && cbInputHasChange != null)
        {
            cbInputHasChange();
        }
    }
}
