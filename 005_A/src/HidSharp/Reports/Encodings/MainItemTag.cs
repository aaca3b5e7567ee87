/*
 * Byte-backed main item tags, numbered consecutively from Input at 8 to EndCollection at 12.
 */
namespace HidSharp.Reports.Encodings
{
    public enum MainItemTag : byte
    {
        Input = 8,
        Output = 9,
        Collection = 10,
        Feature = 11,
        EndCollection = 12,
    }
}
