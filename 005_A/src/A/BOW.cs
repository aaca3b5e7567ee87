/*
 * Defines BOW, an enum of three members with values zero, one and two.
 */
namespace A {
public enum BOW
{
    II = 0,
    AI = 1,
    FI = 2,
}
}
