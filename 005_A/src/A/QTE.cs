/*
 * Internal interface requiring one read-only property NN that returns a PME.
 */
namespace A
{
    interface QTE
    {
        PME NN { get; }
    }
}
