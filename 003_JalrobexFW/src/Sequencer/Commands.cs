namespace Jalrobex.FW.Sequencer
{
    /// <summary>Step commands, listed in this order in a step's combo; None (0) is a new step's default.</summary>
    public enum Commands
    {
        None = 0,
        Delay,
        Pause,
        Goto,
        Repeat
    }
}
