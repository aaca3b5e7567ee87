/*
 * Lays out bit-packed records in byte buffers. FIO is one field of DF elements, each TF bits wide.
 * DIO owns an ordered list of fields and walks a buffer field after field, handing each field to a
 * callback through ZFO.AI. ZIO separately parses and writes variable-length items, each a header
 * byte followed by data bytes. DIO's collection sets each field's GS back-reference on insert and
 * clears it on removal. Any change to a field's DF or TF, or to the list, calls DIO.JI, which sets
 * the flag EnsureSize tests before recomputing WI.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace A
{
  public sealed class FIO : RHW
  {
    /// <summary>
    /// Setting TS here already runs UpdateScaling, while FS and SS are still zero.
    /// </summary>
    public FIO()
    {
      TS = PAO.FI(6100);
    }

    public int KA(byte[] buffer, int bitOffset, int elementIndex)
    {
      // With VF off, the raw bits are reinterpreted unchecked, so a raw value with its top bit set
      // comes back negative.
      var rawValue = EA(buffer, bitOffset, elementIndex);
      if (!VF) return unchecked((int)rawValue);
      return YNW.FI(this, rawValue);
    }

    public uint EA(byte[] buffer, int bitOffset, int elementIndex)
    {
      // The buffer, DF and the element index go to the ZYW checks before any byte is touched.
      var validation = ZYW.MI(ZYW.FI(TYW.II, buffer), DF, elementIndex, PAO.FI(5872));
      var value = (uint)PAO.FI(5876);
      // At most the smaller of TF and a table limit is read, even when TF is larger.
      var bitCount = Math.Min(TF, PAO.FI(5880));
      // Element k of a field starting at bit b begins at b + k*TF; for example b=16, TF=5, k=2
      // starts at bit 26.
      bitOffset += elementIndex * TF;
      for (int bit = PAO.FI(5884); bit < bitCount; bit += PAO.FI(5916), bitOffset += PAO.FI(5920))
      {
        // Each step finds the byte holding the current bit and tests it under a one-bit mask. A
        // set bit adds a constant, shifted by the loop counter, into the result.
        var byteIndex = bitOffset >> PAO.FI(5888);
        var mask = unchecked((byte)(PAO.FI(5892) << (bitOffset & PAO.FI(5896) & PAO.FI(5900))));
        value |= unchecked((uint)((buffer[byteIndex] & mask) == 0 ? PAO.FI(5904) : PAO.FI(5908) << (bit & PAO.FI(5912))));
      }

      return value;
    }

    /// <summary>
    /// Wraps one element's logical value in an NHW. With CF, the value must map through YNW.SI, or
    /// the method returns early and leaves result at its default. The early and normal exits return
    /// booleans from different table entries.
    /// </summary>
    public bool UF(byte[] buffer, int bitOffset, int elementIndex, out NHW result)
    {
      result = default(NHW);
      var logicalValue = KA(buffer, bitOffset, elementIndex);
      if (CF)
      {
        var index = YNW.SI(this, logicalValue);
        if (index < PAO.FI(5924)) return PAO.FI(5928) != 0;
        result.TI = this; result.ZI = logicalValue;
        result.MI(PAO.FI(5932));
      }
      else
      {
        // Without CF, ZI carries the element index rather than the value.
        result.TI = this; result.ZI = elementIndex; result.MI(logicalValue);
      }

      return PAO.FI(5936) != 0;
    }

    public void AF(byte[] buffer, int bitOffset, int elementIndex, int logicalValue)
    {
      // This is the inverse of KA: with VF on, the logical value goes through YNW.XI before FF
      // stores it.
      FF(buffer, bitOffset, elementIndex, unchecked((uint)(VF ? (int)YNW.XI(this, logicalValue) : logicalValue)));
    }

    public void FF(byte[] buffer, int bitOffset, int elementIndex, uint rawValue)
    {
      var validation = ZYW.MI(ZYW.FI(TYW.II, buffer), DF, elementIndex, PAO.FI(5940));
      var bitCount = Math.Min(TF, PAO.FI(5944));
      bitOffset += elementIndex * TF;
      for (int bit = PAO.FI(5948); bit < bitCount; bit += PAO.FI(5980), bitOffset += PAO.FI(5984))
      {
        var byteIndex = bitOffset >> PAO.FI(5952);
        var mask = unchecked((uint)(PAO.FI(5956) << (bitOffset & PAO.FI(5960) & PAO.FI(5964))));
        // Only the addressed bit of the byte is changed, by OR-ing in the mask or AND-ing with its
        // complement. The other bits of a shared byte stay as they were.
        if ((rawValue & unchecked((uint)(PAO.FI(5968) << (bit & PAO.FI(5972))))) != PAO.FI(5976))
        {
          buffer[byteIndex] |= unchecked((byte)mask);
        }
        else
        {
          buffer[byteIndex] &= unchecked((byte)~mask);
        }
      }
    }

    private void UpdateTotalBits()
    {
      // XF is DF*TF; for example 3 elements of 5 bits give 15. The owning DIO is told so its
      // cached size is rebuilt.
      _totalBits = DF * TF;
      if (GS != null) GS.JI();
    }
    
    private void UpdateScaling()
    {
      // The scale is a table base raised to TS, and FS and SS are multiplied by it.
      _scale = Math.Pow(PAO.GI(5988), TS);
      _range = SS - FS;
      _scaledMinimum = FS * ScaleFactor;
      _scaledMaximum = SS * ScaleFactor;
      // This reads EF and IS, which were assigned on the two lines above, so those lines must run
      // first.
      _scaledRange = IS - EF;
    }

    public int XF { get { return _totalBits; } }
    /// <summary>
    /// Both DF and TF are checked through ZYW.AI before they are stored, then XF is recomputed.
    /// </summary>
    public int DF { get { return _elementCount; } set { ZYW.AI(TYW.II, value, YAO.AI(3934)); _elementCount = value; UpdateTotalBits(); } }
    public int TF { get { return _elementBits; } set { ZYW.AI(TYW.II, value, YAO.AI(3934)); _elementBits = value; UpdateTotalBits(); } }
    public BVW ZF { get { return _flags; } set { _flags = value; } }
    /// <summary>
    /// JF, QF, OF and HF each compare one masked part of ZF against table constants. CF and NF are
    /// the negations of QF and HF.
    /// </summary>
    public bool JF { get { return (PAO.FI(5996) == ((int)ZF & PAO.FI(6000)) ? 1 : 0) == PAO.FI(6004); } }
    public bool RF { get { return ((uint)ZF & PAO.FI(6012)) == PAO.FI(6008); } }
    public bool CF { get { return !QF; } }
    public bool QF { get { return (PAO.FI(6020) == ((int)ZF & PAO.FI(6024)) ? 1 : 0) == PAO.FI(6028); } }
    /// <summary>
    /// When TF equals a particular table value, WF is a fixed boolean and no longer follows CF.
    /// </summary>
    public bool WF { get { return TF != PAO.FI(6032) ? CF : PAO.FI(6036) != 0; } }
    public bool OF { get { return (PAO.FI(6040) == ((int)ZF & PAO.FI(6044)) ? 1 : 0) == PAO.FI(6048); } }
    public bool NF { get { return !HF; } }
    public bool HF { get { return (PAO.FI(6056) == ((int)ZF & PAO.FI(6060)) ? 1 : 0) == PAO.FI(6064); } }

    /// <summary>
    /// Classifies the field into a THW value from its flags and bounds. Any combination that no
    /// branch matches falls through to the last value.
    /// </summary>
    public THW LF
    {
      get
      {
        if (!OF)
        {
          if (WF)
          {
            // The two NF blocks split on RF, so under NF and WF one of them always returns.
            if (NF)
            {
              if (RF) return unchecked((THW)PAO.FI(6068));
            }
            if (NF)
            {
              if (!RF) return unchecked((THW)PAO.FI(6072));
            }
            if (HF)
            {
              if (RF) return unchecked((THW)PAO.FI(6076));
            }
          }
          else if (QF)
          {
            if (HF)
            {
              if (RF)
              {
                if (TF >= PAO.FI(6080))
                {
                  // This branch also needs bounds that mirror each other (PF equal to -BF) and BF
                  // equal to a table constant.
                  if (unchecked(-PF == BF))
                  {
                    if (BF >= PAO.FI(6084))
                    {
                      if (unchecked(BF == PAO.FI(6088))) return unchecked((THW)PAO.FI(6092));
                    }
                  }
                }
              }
            }
          }
        }

        return unchecked((THW)PAO.FI(6096));
      }
    }

    public bool VF { get; set; }
    public int PF { get; set; }
    public int BF { get; set; }
    /// <summary>
    /// Unchecked, so extreme PF and BF values wrap around instead of throwing.
    /// </summary>
    public int KF { get { return unchecked(BF - PF); } }
    public double EF { get { return _scaledMinimum; } }
    public double IS { get { return _scaledMaximum; } }
    public double AS { get { return _scaledRange; } }

    public int FS { get { return _minimum; } set { _minimum = value; UpdateScaling(); } }
    public int SS { get { return _maximum; } set { _maximum = value; UpdateScaling(); } }
    public int MS { get { return _range; } }

    /// <summary>
    /// Only DIO's item collection sets this.
    /// </summary>
    public DIO GS { get; internal set; }
    public INW XS { get; set; }

    public int TS  { get { return _exponent; } set { _exponent = value; UpdateScaling(); } }
    private double ScaleFactor { get { return _scale; } } 

    private int _elementCount;
    private int _elementBits;
    private int _minimum;
    private int _maximum;
    private int _exponent;
    private int _totalBits;
    private double _scale;
    private int _range;
    private double _scaledMinimum;
    private double _scaledMaximum;
    private double _scaledRange;
    private BVW _flags;
  }

  public sealed class DIO
  {
    public DIO()
    {
      QI = new ItemCollection(this);
    }

    /// <summary>
    /// Concatenates the sequence each field's QA.TI() yields, in field order.
    /// </summary>
    public IEnumerable<uint> DI()
    {
      return QI.SelectMany(item => item.QA.TI());
    }

    public void TI(byte[] buffer, int offset, SIO callback)
    {
      // Checks the buffer, the offset, a length of WI and the callback.
      ZYW.FI(ZYW.MI(ZYW.FI(TYW.II, buffer), buffer, offset, WI), callback);

      // The byte at offset must equal the OI marker, or the walk is refused.
      if (buffer[offset] != OI) throw new ArgumentException(YAO.AI(12508), YAO.AI(3161));

      var bitOffset = (offset + PAO.FI(6104)) * PAO.FI(6108);
      var items = QI;
      for (int count = items.Count, index = PAO.FI(6112); index < count; index += PAO.FI(6116))
      {
        var item = items[index];
        ZFO.AI(callback, buffer, bitOffset, item, index);
        // Fields sit back to back with no padding; with XF values 12 and 5, the second field
        // starts 12 bits after the first.
        bitOffset += item.XF;
      }
    }

    public void TI(byte[] buffer, int offset, MIO callback)
    {
      TI(buffer, offset, delegate(byte[] itemBuffer, int itemBitOffset, FIO item, int itemIndex)
      {
        for (int count = item.DF, elementIndex = PAO.FI(7924); elementIndex < count; elementIndex += PAO.FI(7928))
        {
          NHW value;
          // Only elements for which UF returns true reach the callback.
          if (item.UF(itemBuffer, itemBitOffset, elementIndex, out value)) OFO.AI(callback, value);
        }
      });
    }

    public byte[] ZI(SIO callback)
    {
      var buffer = new byte[WI];
      ZI(buffer, PAO.FI(6120), callback); return buffer;
    }

    public void ZI(byte[] buffer, int offset, SIO callback)
    {
      ZYW.MI(TYW.II, buffer, offset, WI);

      // The marker byte is written first. The rest of the region is zeroed, so any field the
      // callback leaves unwritten reads as zero.
      buffer[offset] = OI;
      Array.Clear(buffer, offset + PAO.FI(6124), WI - PAO.FI(6128));
      TI(buffer, offset, callback);
    }

    internal void JI() { _sizeValid = PAO.FI(6132) != 0; }

    private void EnsureSize()
    {
      // Sums XF over the fields and turns the bit total into a byte count with a table-driven
      // add-then-divide formula. The result is cached until JI is called again.
      if (_sizeValid) return;

      var totalBits = PAO.FI(6136);
      foreach (var item in QI) totalBits += item.XF;
      _size = (totalBits + PAO.FI(6140)) / PAO.FI(6144) + PAO.FI(6148);
      _sizeValid = PAO.FI(6152) != 0;
    }

    public OHW CI { get; internal set; }

    public IList<FIO> QI { get; private set; }
    public int WI { get { EnsureSize(); return _size; } }
    public byte OI { get; set; }
    public ENW NI { get; set; }

    private bool _sizeValid;
    private int _size;

    /// <summary>
    /// InsertItem requires item.GS to be null, so a field can belong to only one DIO. SetItem
    /// throws, so replacing a field takes Remove followed by Insert.
    /// </summary>
    private sealed class ItemCollection : System.Collections.ObjectModel.Collection<FIO>
    {
      public ItemCollection(DIO owner) { _owner = owner; }

      protected override void ClearItems()
      {
        // Each field is detached before the clear, while it can still be enumerated.
        foreach (var item in this) item.GS = null;
        base.ClearItems(); _owner.JI();
      }

      protected override void InsertItem(int index, FIO item)
      {
        ZYW.II(ZYW.FI(TYW.II, item), item.GS == null);
        item.GS = _owner;
        base.InsertItem(index, item);
        _owner.JI();
      }

      protected override void RemoveItem(int index)
      {
        base[index].GS = null;
        base.RemoveItem(index);
        _owner.JI();
      }

      protected override void SetItem(int index, FIO item)
      {
        throw new NotSupportedException();
      }

      private DIO _owner;
    }
  }

  /// <summary>
  /// One item whose header byte packs a data size, the kind LI and the value WI. JI holds the data
  /// bytes that follow.
  /// </summary>
  public sealed class ZIO
  {
    public ZIO()
    {
      JI = new List<byte>();
    }

    public override string ToString()
    {
      switch (LI)
      {
      case UHW.AI: return string.Format(YAO.AI(12565), OI, CI);
      case UHW.FI: return string.Format(YAO.AI(12565), NI, CI);
      case UHW.II: return string.Format(YAO.AI(12565), HI, CI);
      }

      return WI.ToString();
    }

    public void SI()
    {
      JI.Clear(); WI = unchecked((byte)PAO.FI(6156)); LI = unchecked((UHW)(byte)PAO.FI(6160));
    }

    private byte GetDataByte(int index)
    {
      // An out-of-range index yields a constant, so CI still works when fewer data bytes are
      // stored.
      if (index < PAO.FI(6164) || index >= JI.Count) return unchecked((byte)PAO.FI(6168));
      return JI[index];
    }

    private static byte ReadByte(IList<byte> buffer, ref int offset, ref int count)
    {
      // When the count budget is spent, nothing is decremented. When the offset is out of range,
      // count has already gone down but offset does not move.
      if (count <= PAO.FI(6172)) return unchecked((byte)PAO.FI(6176)); count = unchecked(count - PAO.FI(6180));
      if (offset < PAO.FI(6184) || offset >= buffer.Count) return unchecked((byte)PAO.FI(6188));
      var current = offset;
      offset = current + PAO.FI(6192);
      return buffer[current];
    }

    /// <summary>
    /// Parses one item and returns startCount - count. That counts budgeted reads even when the
    /// list ran short.
    /// </summary>
    public int XI(IList<byte> buffer, int offset, int count)
    {
      ZYW.MI(TYW.II, buffer, offset, count);

      SI();
      var startCount = count;
      var header = ReadByte(buffer, ref offset, ref count);
      var dataSize = header & PAO.FI(6196);
      // One data-size value from the header is remapped before the data bytes are read.
      if (dataSize == PAO.FI(6200)) dataSize = PAO.FI(6204);
      LI = unchecked((UHW)(byte)((header >> PAO.FI(6208)) & PAO.FI(6212)));
      WI = unchecked((byte)(header >> PAO.FI(6216)));
      for (int i = PAO.FI(6220); i < dataSize; i += PAO.FI(6224)) JI.Add(ReadByte(buffer, ref offset, ref count));
      return startCount - count;
    }

    public static IEnumerable<ZIO> DI(IList<byte> buffer, int offset, int count)
    {
      ZYW.MI(TYW.II, buffer, offset, count);

      // Yields items lazily, each advancing offset and count by what XI consumed.
      for (; count > PAO.FI(7960); )
      {
        var item = new ZIO();
        var bytesRead = item.XI(buffer, offset, count);
        offset += bytesRead; count -= bytesRead;
        yield return item;
      }
    }

    public void TI(IList<byte> buffer)
    {
      ZYW.FI(TYW.II, buffer, YAO.AI(3161));
      if (buffer == null) throw new ArgumentNullException(YAO.AI(3161));
      if (!VI) return;

      var dataSize = RI;
      // Items with VI false are skipped entirely. Otherwise the size is remapped the same way XI
      // does, then packed into one header byte with LI and WI.
      buffer.Add(unchecked((byte)((dataSize == PAO.FI(6232) ? PAO.FI(6236) : dataSize) | (byte)LI << PAO.FI(6240) | WI << PAO.FI(6244))));
      foreach (var dataByte in JI) buffer.Add(dataByte);
    }

    public static void ZI(IEnumerable<ZIO> items, IList<byte> buffer)
    {
      ZYW.FI(ZYW.FI(TYW.II, buffer, YAO.AI(3161)), items, YAO.AI(6172));
      foreach (var item in items) item.TI(buffer);
    }

    public IList<byte> JI { get; private set; }
    public int RI { get { return VI ? JI.Count : PAO.FI(6248); } }

    public uint CI
    {
      get
      {
        if (!VI) return unchecked((uint)PAO.FI(6252));
        // Assembles up to four data bytes, each shifted by its own table amount.
        return GetDataByte(PAO.FI(6256)) | unchecked((uint)GetDataByte(PAO.FI(6260)) << PAO.FI(6264)) |
          unchecked((uint)GetDataByte(PAO.FI(6268)) << PAO.FI(6272)) | unchecked((uint)GetDataByte(PAO.FI(6276)) << PAO.FI(6280));
      }
      set
      {
        JI.Clear(); JI.Add(unchecked((byte)value));
        // The stored length grows by one byte past the first threshold and by two more past the
        // second.
        if (value > unchecked((uint)PAO.FI(6284))) JI.Add(unchecked((byte)(value >> PAO.FI(6288))));
        if (value > unchecked((uint)PAO.FI(6292))) { JI.Add(unchecked((byte)(value >> PAO.FI(6296)))); JI.Add(unchecked((byte)(value >> PAO.FI(6300)))); }
      }
    }

    public int QI
    {
      get
      {
        if (!VI) return PAO.FI(6304);
        // Chooses an sbyte, short or int view of CI by the data length, so a short run with its
        // top bit set reads as negative. Other lengths give a constant.
        return JI.Count != PAO.FI(6308) ? JI.Count != PAO.FI(6312) ? JI.Count != PAO.FI(6316) ?
          PAO.FI(6320) : unchecked((sbyte)CI) : unchecked((short)CI) : unchecked((int)CI);
      }
      set { CI = unchecked((uint)value); }
    }

    public byte WI { get; set; }
    /// <summary>
    /// OI, NI and HI are views of the same WI byte; setting one changes all of them.
    /// </summary>
    public NLW OI { get { return unchecked((NLW)WI); } set { WI = unchecked((byte)value); } }
    public ELW NI { get { return unchecked((ELW)WI); } set { WI = unchecked((byte)value); } }
    public LIO HI { get { return unchecked((LIO)WI); } set { WI = unchecked((byte)value); } }
    public UHW LI { get; set; }

    public bool VI
    {
      get
      {
        if (YI) return PAO.FI(6340) != 0;
        // Unless YI holds, validity depends only on the data length matching one of the allowed
        // counts.
        if (JI.Count != 0 && JI.Count != PAO.FI(6324) && JI.Count != PAO.FI(6328)) return JI.Count == PAO.FI(6332);
        return PAO.FI(6336) != 0;
      }
    }
    /// <summary>
    /// YI requires specific WI and LI values and at least a minimum number of data bytes.
    /// </summary>
    public bool YI { get { return WI == PAO.FI(6344) && unchecked((byte)LI) == PAO.FI(6348) && JI.Count >= PAO.FI(6352); } }
  }
}
