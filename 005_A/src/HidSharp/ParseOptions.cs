/*
 * Parse flags stored in a ushort; Enumerate is 0, so test it by equality.
 */
using System;
using HidSharp;
namespace HidSharp
{
   [Flags]
   public enum ParseOptions : ushort
   {
      Enumerate             = 0, // Default.
      RemainCurrentLocale   = 1 << 0,
      RemainInvariantLocale = 1 << 1,
   }
}
