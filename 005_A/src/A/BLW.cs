/*
 * Defines BLW, an enum of five members with values zero through four.
 */
namespace A {
public enum BLW
{
    II = 0,
    AI = 1,
    FI = 2,
    SI = 3,
    MI = 4,
}
}
