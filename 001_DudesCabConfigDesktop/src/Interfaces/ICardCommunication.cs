namespace DudesCabConfig.Interfaces;

/// <summary>Link to a DudesCab board (HID, or serial for debugging).</summary>
public interface ICardCommunication
{
}
