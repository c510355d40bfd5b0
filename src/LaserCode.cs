namespace KSArmory;

/// <summary>Laser codes: a 4 digit number from 1111 to 1788 with each digit 1-8.</summary>
public static class LaserCode
{
    public const int Default = 1688;

    public static bool IsValid(int code)
    {
        // The range check already fixes the thousands digit at 1; 1690 fails on its 0 units digit.
        if (code < 1111 || code > 1788)
        {
            return false;
        }
        var hundreds = code / 100 % 10;
        var tens = code / 10 % 10;
        var units = code % 10;
        return hundreds is >= 1 and <= 7 && tens is >= 1 and <= 8 && units is >= 1 and <= 8;
    }
}
