/// <summary>
/// Uses the base dialog lifecycle with no changes.
/// </summary>
public class DialogCustomizeControlInstruction : BaseGameDialog
{
}
