namespace DudesCabConfig.Interfaces;

/// <summary>Command code of the board protocol; codes are given as integers.</summary>
public enum CommandCode
{
}
