// Native types of the module's C++ half that Module1 handles through pointers.
// Fields follow the x86 MSVC layout that the managed code reads at fixed offsets.
using System.Runtime.InteropServices;

namespace std
{
    /// <summary>std::string: 16-byte buffer (or heap pointer) at +0, size at +16, capacity at +20; 24 bytes.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NarrowString
    {
        /// <summary>
        /// The small-string buffer comes first so the characters start at +0. With 32-bit size and
        /// capacity after it, size sits at +16 and capacity at +20, giving 24 bytes.
        /// </summary>
        internal NarrowStringData._Bxty _Bx;
        internal uint _Mysize;
        internal uint _Myres;
    }

    /// <summary>The data part of a std::string, the same 24 bytes as <see cref="NarrowString"/>.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NarrowStringData
    {
        /// <summary>
        /// The field order and sizes match NarrowString, so a pointer to one can be cast to the
        /// other, as Program.Read does.
        /// </summary>
        internal _Bxty _Bx;
        internal uint _Mysize;
        internal uint _Myres;

        /// <summary>The small-string buffer, which holds the heap pointer once the capacity exceeds 15.</summary>
        internal unsafe struct _Bxty
        {
            /// <summary>
            /// The 16 bytes hold at most 15 characters plus the terminating zero. When _Myres
            /// exceeds 15, the first 4 bytes (on x86) hold the heap pointer instead.
            /// </summary>
            internal fixed sbyte _Buf[16];
        }
    }

    /// <summary>The copy functor that std::string::assign hands to its grow path.</summary>
    internal struct AssignCopyLambda
    {
    }

    /// <summary>A std::map&lt;int, ...&gt; (std::_Tree): head node and element count.</summary>
    internal unsafe struct PropertyListMap
    {
        /// <summary>
        /// _Myhead is the sentinel node, and _Mysize does not count it.
        /// </summary>
        internal PropertyTreeNode* _Myhead;
        internal uint _Mysize;
    }

    /// <summary>A red-black tree node: links, colour, nil flag at +13, key at +16 (x86).</summary>
    internal unsafe struct PropertyTreeNode
    {
        /// <summary>
        /// On x86 the three 4-byte links put _Color at +12 and _Isnil at +13. Alignment then pads
        /// the int key to +16, so the fields must not be reordered.
        /// </summary>
        internal PropertyTreeNode* _Left;
        internal PropertyTreeNode* _Parent;
        internal PropertyTreeNode* _Right;
        internal byte _Color;
        internal byte _Isnil;
        internal int _Key;
        /// <summary>
        /// This field follows the key, at +20 on x86.
        /// </summary>
        internal void* _Value;
    }

    /// <summary>A node of the client property tree, laid out as <see cref="PropertyTreeNode"/>.</summary>
    internal unsafe struct ClientPropertyTreeNode
    {
        /// <summary>
        /// This keeps PropertyTreeNode's order up to _Key, so both node types read the key at +16.
        /// </summary>
        internal ClientPropertyTreeNode* _Left;
        internal ClientPropertyTreeNode* _Parent;
        internal ClientPropertyTreeNode* _Right;
        internal byte _Color;
        internal byte _Isnil;
        internal int _Key;
    }

    /// <summary>A tree iterator: the node pointer at +0.</summary>
    internal unsafe struct PropertyTreeIterator
    {
        /// <summary>
        /// The only field, so the iterator is exactly pointer-sized.
        /// </summary>
        internal PropertyTreeNode* _Ptr;
    }

    /// <summary>A std::list node of trades: next, previous, value; 12 bytes on x86.</summary>
    internal unsafe struct TradeListNode
    {
        /// <summary>
        /// _Next is at +0, _Prev at +4 and _Myval at +8 on x86, 12 bytes in all.
        /// </summary>
        internal TradeListNode* _Next;
        internal TradeListNode* _Prev;
        internal PersonalTax.Data.TradeData* _Myval;
    }

    /// <summary>A std::string_view.</summary>
    internal struct StringView
    {
    }

    /// <summary>The partnership map returned by the native data access.</summary>
    internal struct PartnershipMap
    {
    }

    /// <summary>The sole trader map returned by the native data access.</summary>
    internal struct SoleTraderMap
    {
    }

    /// <summary>The property tree container.</summary>
    internal struct PropertyTree
    {
    }

    /// <summary>The client property tree container.</summary>
    internal struct ClientPropertyTree
    {
    }

    /// <summary>The container an iterator belongs to.</summary>
    internal struct PropertyTreeValue
    {
    }

    /// <summary>The allocator of the trade list.</summary>
    internal struct TradeListAllocator
    {
    }
}

namespace Brarozo.Tools.Interop
{
    /// <summary>The native NLogger object.</summary>
    internal struct NLogger
    {
    }
}

namespace PersonalTax.Data
{
    /// <summary>Native partnership data of one tax year.</summary>
    internal struct PartnershipTaxYearData
    {
    }

    /// <summary>Native sole trade data of one tax year.</summary>
    internal struct SoleTradeTaxYearData
    {
    }

    /// <summary>Native data access for partnership tax years.</summary>
    internal struct PartnershipTaxYearDA
    {
    }

    /// <summary>Native data access for sole trade tax years.</summary>
    internal struct SoleTradeTaxYearDA
    {
    }

    /// <summary>Native data access for a client's involvements.</summary>
    internal struct InvolvementsDA
    {
    }

    /// <summary>Native trade data.</summary>
    internal struct TradeData
    {
    }

    /// <summary>The kind of involvement passed by value to the native data access.</summary>
    internal enum InvolvementTypes
    {
    }
}

/// <summary>The native client reference.</summary>
internal struct PMCO_INT_REF
{
}

/// <summary>The la_ date library's date.</summary>
internal struct date
{
}

/// <summary>A Windows GUID: Data1 at +0, Data2 at +4, Data3 at +6, Data4 at +8; 16 bytes.</summary>
internal unsafe struct _GUID
{
    /// <summary>
    /// 4 + 2 + 2 + 8 = 16 bytes. On little-endian machines this matches Guid.ToByteArray's byte
    /// order, which Program relies on when it reads the array in place.
    /// </summary>
    internal uint Data1;
    internal ushort Data2;
    internal ushort Data3;
    internal fixed byte Data4[8];
}

/// <summary>The exception pointers handed to an SEH filter.</summary>
internal struct _EXCEPTION_POINTERS
{
}

/// <summary>The throw information of a C++ exception.</summary>
internal struct _s__ThrowInfo
{
}

/// <summary>The message data of a std::exception.</summary>
internal struct __std_exception_data
{
}

/// <summary>A Windows module handle.</summary>
internal struct HINSTANCE__
{
}

/// <summary>State of the process-wide native C runtime start-up.</summary>
internal enum __scrt_native_startup_state
{
    /// <summary>
    /// Without explicit values these are 0, 1 and 2, so zeroed memory reads as uninitialized.
    /// </summary>
    uninitialized,
    initializing,
    initialized
}
