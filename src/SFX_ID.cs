/// <summary>
/// Identifies three sound effects by name: SELECT, CANCEL and CLOSE.
/// </summary>
public enum SFX_ID
{
    SELECT,
    CANCEL,
    CLOSE
}
