/// <summary>
/// The youngest age treated as not under age.
/// </summary>
public static class AgeGatePolicy
{
    public const int MIN_AGE = 13;

    public static bool IsValidAge(int age)
    {
        return age >= MIN_AGE;
    }
}
