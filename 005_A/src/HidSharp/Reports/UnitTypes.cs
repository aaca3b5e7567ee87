namespace HidSharp.Reports
{
    // The types of Unit's measurement system and unit properties. Unit reads every value of them
    // from the hidden-value table, so no member is named here.

    public enum UnitSystem
    {
    }

    public enum LengthUnit
    {
    }

    public enum MassUnit
    {
    }

    public enum TimeUnit
    {
    }

    public enum TemperatureUnit
    {
    }

    public enum CurrentUnit
    {
    }

    public enum LuminousIntensityUnit
    {
    }
}
