/*
 * Stream-derived base whose plain byte Read and Write are blocked, so data moves only through
 * report and feature transfers that subclasses supply in the abstract NS, TS, CS, HS and AS
 * methods. The shorter overloads fill in the settings from the SX property, or the offset and
 * length for a whole buffer, and then call the abstract versions. QS/VS and IS/KS turn the CS
 * write and the RS status query into begin/end pairs through IQV. GX and FX read and write a
 * 16-bit status through the feature that a report's XF lookup yields.
 */
using System;
using System.Runtime.CompilerServices;

namespace A
{
    public abstract class IZV : WJV
    {
        private GTV boundSource;
        private XUV settingsOverride;
        public abstract byte[] NS(NAV report, XUV settings);
        public abstract void TS(NAV report, byte[] buffer, int offset, int count, XUV settings);
        public abstract void CS(NAV report, byte[] buffer, int offset, int count, XUV settings);
        public abstract byte[] HS(CQV feature, XUV settings);
        public abstract void AS(CQV feature, byte[] buffer, int offset, int count, XUV settings);
        
        public abstract bool ZS();
        public abstract NUV RS();

        protected IZV(LTV owner, GTV source) : base(owner)
        {
            // The source goes through two LHV checks: one on the source itself, and one that its
            // TF property is the same object as owner, compared by reference. Only then is it
            // bound, and the read and write timeouts are set from YUV constants.
            WHV check = LHV.GF(LHV.DF<GTV>(WHV.get_GF(), source), (object)source.get_TF() == (object)owner); set_DX(source); ReadTimeout = YUV.DF(4396); WriteTimeout = YUV.DF(4400);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public sealed override void Flush()
        {
            /* No buffering is implemented. */
        }
        
        /// <summary>
        /// Plain stream reads and writes always throw, so callers must use the report-based TS/CS
        /// or the feature-based HS/AS methods.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public sealed override int Read(byte[] buffer, int offset, int count)
        {
            throw new InvalidOperationException();
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public sealed override void Write(byte[] buffer, int offset, int count)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Overloads without settings pass get_SX(). The constructor never sets SX, so the abstract
        /// method receives null until set_SX is called.
        /// </summary>
        public byte[] NS(NAV report)
        {
            return NS(report, get_SX());
        }
        
        public void TS(NAV report, byte[] buffer)
        {
            // The buffer is checked before buffer.Length is read. The count covers the whole
            // array, starting from a constant offset.
            WHV check = LHV.DF<byte[]>(WHV.get_GF(), buffer, LUV.FF(3363)); TS(report, buffer, YUV.DF(4308), buffer.Length);
        }
        
        public void TS(NAV report, byte[] buffer, int offset, int count)
        {
            TS(report, buffer, offset, count, get_SX());
        }
        
        public void CS(NAV report, byte[] buffer)
        {
            WHV check = LHV.DF<byte[]>(WHV.get_GF(), buffer, LUV.FF(3363)); CS(report, buffer, YUV.DF(4312), buffer.Length);
        }
        
        public void CS(NAV report, byte[] buffer, int offset, int count)
        {
            CS(report, buffer, offset, count, get_SX());
        }
        
        public IAsyncResult QS(NAV report, byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            return QS(report, buffer, offset, count, get_SX(), callback, state);
        }
        
        public virtual IAsyncResult QS(NAV report, byte[] buffer, int offset, int count, XUV settings, AsyncCallback callback, object state)
        {
            // The delegate runs CS with the settings captured at call time. Its int result matters
            // only to IQV, because VS throws it away.
            return IQV<int>.TF(delegate { CS(report, buffer, offset, count, settings); return YUV.DF(7504); }, callback, state);
        }
        
        public virtual void VS(IAsyncResult result)
        {
            // The result must be the one QS returned. IQV<int>.CF ends the operation, and the int
            // it yields is ignored.
            int _ = IQV<int>.CF(result);
        }

        public byte[] HS(CQV feature)
        {
            return HS(feature, get_SX());
        }
        
        public void AS(CQV feature, byte[] buffer)
        {
            WHV check = LHV.DF<byte[]>(WHV.get_GF(), buffer, LUV.FF(3363)); AS(feature, buffer, YUV.DF(4316), buffer.Length);
        }
        
        public void AS(CQV feature, byte[] buffer, int offset, int count)
        {
            AS(feature, buffer, offset, count, get_SX());
        }

        private NUV GetStatus()
        {
            return RS();
        }
        
        public virtual IAsyncResult IS(AsyncCallback callback, object state)
        {
            // The same begin/end pattern as QS/VS, but the delegate carries the NUV from RS back
            // to KS.
            return IQV<NUV>.TF(delegate { return GetStatus(); }, callback, state);
        }
        
        public virtual NUV KS(IAsyncResult result)
        {
            return IQV<NUV>.CF(result);
        }

        public QVV GX(NAV report)
        {
            return GX(report, get_SX());
        }
        
        public QVV GX(NAV report, XUV settings)
        {
            // If the report has no feature under SKV.GF, the report is logged through PKV.PF and a
            // constant status is returned without reading anything. Otherwise the feature bytes
            // are read with HS and the status starts at a default.
            CQV feature; if (!report.XF(SKV.GF, out feature)) { PKV.PF(LUV.FF(8251), (object)report); return (QVV)YUV.DF(4320); } byte[] data = HS(feature, settings); QVV status = (QVV)YUV.DF(4324);
            // Each test checks the length before indexing, so a short reply leaves the status
            // unchanged instead of throwing.
            if (data.Length >= YUV.DF(4328) && data[YUV.DF(4332)] == YUV.DF(4336)) { status = (QVV)YUV.DF(4340); }
            // This test runs after the previous one, so when both match, this status wins.
            if (data.Length >= YUV.DF(4344) && data[YUV.DF(4348)] == YUV.DF(4352)) { status = (QVV)YUV.DF(4356); }
            return status;
        }

        public void FX(NAV report, QVV status)
        {
            FX(report, status, get_SX());
        }
        
        public void FX(NAV report, QVV status, XUV settings)
        {
            // When the report lacks the feature, the report and the status are logged together,
            // and nothing is written.
            WHV check = LHV.DF<NAV>(WHV.get_GF(), report, LUV.FF(8383)); CQV feature; byte[] data; if (!report.XF(SKV.GF, out feature)) { object[] args = new object[YUV.DF(4360)]; args[YUV.DF(4364)] = report; args[YUV.DF(4368)] = status; PKV.PF(LUV.FF(8412), args); return; }
            // For two specific status values, the report's AF or ZF value is passed to PKV.DF with
            // a message before the write.
            if ((ushort)status == YUV.DF(4372)) { PKV.DF(report.get_AF(), LUV.FF(8552)); }
            if ((ushort)status == YUV.DF(4376)) { PKV.DF(report.get_ZF(), LUV.FF(8629)); }
            // The ushort status is split across the buffer: one element gets its low byte, and
            // another gets the value shifted right by a constant.
            data = new byte[YUV.DF(4380)]; data[YUV.DF(4384)] = (byte)(ushort)status; data[YUV.DF(4388)] = (byte)((ushort)status >> YUV.DF(4392));
            // The explicit settings argument is used here, not SX, so callers of this overload
            // bypass the default.
            AS(feature, data, YUV.DF(4316), data.Length, settings);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public new LTV get_YS() { return (LTV)(object)base.get_YS(); }

        [System.Runtime.CompilerServices.SpecialName]
        public GTV get_DX() { return boundSource; }
        [System.Runtime.CompilerServices.SpecialName]
        void set_DX(GTV value) { boundSource = value; }

        /// <summary>
        /// The default settings for every overload without settings. The public setter lets this
        /// change between calls.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public XUV get_SX() { return settingsOverride; }
        [System.Runtime.CompilerServices.SpecialName]
        public void set_SX(XUV value) { settingsOverride = value; }
    }
}
