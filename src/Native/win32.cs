/*
 * Declares value types that match native structures by byte size only: each holds one private
 * long, and its StructLayout Size sets the full footprint (8, 16, 24 or 80 bytes), so managed code
 * cannot read any inner members. The nested types under tagVARIANT repeat one three-level pattern,
 * and no type here has methods.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Native
{
  /// <summary>
  /// Size = 8 equals the single long, so this type is exactly one 8-byte slot with no padding.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
  internal struct LanguageSupport
  {
    private long data;
  }
}

/// <summary>
/// Size = 24 reserves 16 bytes beyond the 8-byte field; those bytes are part of the struct in
/// memory, but no managed field names them.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct tagVARIANT
{
    private long data;

    /// <summary>
    /// UnsafeValueType tells the runtime this type may hold an overflowable buffer, so locals of it
    /// get stack buffer-overrun checks.
    /// </summary>
    [UnsafeValueType]
    [NativeCppClass]
    [StructLayout(LayoutKind.Explicit, Size = 24)]
    internal struct VariantUnion1
    {
      /// <summary>
      /// Explicit layout needs an offset on every field; offset 0 puts the long at the start of the
      /// 24-byte region.
      /// </summary>
      [FieldOffset(0)]
      private long data;

      [NativeCppClass]
      [StructLayout(LayoutKind.Sequential, Size = 24)]
      internal struct Content
      {
        private long data;

        [NativeCppClass]
        [StructLayout(LayoutKind.Explicit, Size = 16)]
        internal struct ValueUnion
        {
          [FieldOffset(0)]
          private long data;

          [NativeCppClass]
          [StructLayout(LayoutKind.Sequential, Size = 16)]
          internal struct Record
          {
            private long data;
          }
        }
      }
    }

    [NativeCppClass]
    [UnsafeValueType]
    [StructLayout(LayoutKind.Explicit, Size = 24)]
    internal struct VariantUnion2
    {
      [FieldOffset(0)]
      private long data;

      [NativeCppClass]
      [StructLayout(LayoutKind.Sequential, Size = 24)]
      internal struct Content
      {
        private long data;

        [NativeCppClass]
        [StructLayout(LayoutKind.Explicit, Size = 16)]
        internal struct ValueUnion
        {
          [FieldOffset(0)]
          private long data;

          [NativeCppClass]
          [StructLayout(LayoutKind.Sequential, Size = 16)]
          internal struct Record
          {
            private long data;
          }
        }
      }
    }

    [UnsafeValueType]
    [NativeCppClass]
    [StructLayout(LayoutKind.Explicit, Size = 24)]
    internal struct VariantUnion3
    {
      [FieldOffset(0)]
      private long data;

      [NativeCppClass]
      [StructLayout(LayoutKind.Sequential, Size = 24)]
      internal struct Content
      {
        private long data;

        [NativeCppClass]
        [StructLayout(LayoutKind.Explicit, Size = 16)]
        internal struct ValueUnion
        {
          [FieldOffset(0)]
          private long data;

          [NativeCppClass]
          [StructLayout(LayoutKind.Sequential, Size = 16)]
          internal struct Record
          {
            private long data;
          }
        }
      }
    }
}

/// <summary>
/// Size = 80 while the field covers only the first 8 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 80), NativeCppClass]
internal struct tagWNDCLASSEXW
{
  private long data;
}
