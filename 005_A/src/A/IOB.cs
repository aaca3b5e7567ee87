/*
 * Forwards calls to a private helper and leaves MG for subclasses to supply.
 */
namespace A
{
    abstract class IOB : WOB
    { private HOB _helper;

    internal abstract void MG();
    internal IOB(OYF source, GWF context) : base(source, context) {}

    internal void SG() { _helper.GM(); }
    internal bool EG() { return _helper.VM(); }
    internal bool OV() { return _helper.ZM(); }
    internal void MV() { _helper.KM(); }
    /// <summary>
    /// The subclass hook MG runs only when the helper's QM returns true.
    /// </summary>
    internal void NV() { if (_helper.QM()) MG(); } }
}
