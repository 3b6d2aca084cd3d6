/*
 * Connects managed code to a native tax module and the C runtime. It declares the P/Invoke entry
 * points, rebuilds small pieces of native container behaviour by reading raw memory offsets, and
 * keeps the module's startup and shutdown bookkeeping. Native strings use a 24-byte layout: the
 * length is at offset 16, the capacity at offset 20, and the text stays inline until the capacity
 * exceeds 15. Module load goes through InitializeLanguageSupport, which counts the domain and runs
 * InitializeCore; on failure it unwinds through CleanupAfterLoadFailure and then throws
 * ModuleLoadException. On unload, OnDomainUnload runs the exit callbacks once and cleans up the
 * process for the last domain.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using Brarozo.IsolTypes;
using Brarozo.Model;
using Brarozo.Tax.OnlineTaxCalc.Wrappers;
using PersonalTax.Data;
using CrtSupport;

internal partial class Module1
{
	/// <summary>
	/// FixedAddressValueType keeps each of these statics at one address, so native code can hold a
	/// pointer to it. The four Progress stage markers are only reset to NotStarted in the code
	/// shown here.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress vtableProgress;

	/// <summary>
	/// Set to 1 by Interlocked.Exchange in OnDomainUnload, so the exit work runs at most once until
	/// ResetExitStarted clears it.
	/// </summary>
	[FixedAddressValueType]
	internal static int exitStarted;

	[FixedAddressValueType]
	internal static Progress nativeProgress;

	/// <summary>
	/// While this is 0, OnDomainUnload does nothing.
	/// </summary>
	[FixedAddressValueType]
	internal static int domainInitialized;

	[FixedAddressValueType]
	internal static Progress processProgress;

	[FixedAddressValueType]
	internal static bool processEntered;

	[FixedAddressValueType]
	internal static Progress appDomainProgress;

	/// <summary>
	/// End of the per-domain exit list. _initatexit_app_domain sets it equal to the begin pointer,
	/// which means the list starts empty.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void** __onexitend_app_domain;

	/// <summary>
	/// Raw value of the lock object's GCHandle. When it is null, GetLockHandle returns null.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void* lockHandle;

	/// <summary>
	/// Number of EnterLock calls not yet matched by ExitLock. When it reaches 0, ReleaseLockObject
	/// runs.
	/// </summary>
	[FixedAddressValueType]
	internal static int lockCount;

	/// <summary>
	/// Capacity of the per-domain exit list in entries: 32, which matches the 128-byte block at 4
	/// bytes per entry.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	/// <summary>
	/// Start of the per-domain exit list, stored in EncodePointer form, so it must pass through
	/// DecodePointer before it is dereferenced.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void** __onexitbegin_app_domain;

	/// <summary>
	/// Kernel32 pair that encodes and restores a pointer. The exit-list blocks are stored encoded
	/// when they are allocated.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	public static extern unsafe void* DecodePointer(void* _Ptr);

	[DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* EncodePointer(void* _Ptr);

	/// <summary>
	/// With ThisCall, the first pointer argument is passed as the native object, so every data or
	/// access pointer given to these entries must point to a live native object of the named type.
	/// </summary>
	[DllImport("TaxModuleNative", CallingConvention = CallingConvention.ThisCall, EntryPoint = "PartnershipDataUsesForms", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool PartnershipDataUsesForms(PartnershipTaxYearData* data);

	[DllImport("TaxModuleNative", CallingConvention = CallingConvention.ThisCall, EntryPoint = "PartnershipDataAmountType", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int PartnershipDataAmountType(PartnershipTaxYearData* data);

	[DllImport("TaxModuleNative", CallingConvention = CallingConvention.ThisCall, EntryPoint = "GetPartnerships", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern std.PartnershipMap* GetPartnerships(PartnershipTaxYearDA* access);

	[DllImport("TaxModuleNative", CallingConvention = CallingConvention.ThisCall, EntryPoint = "SoleTradeDataUsesForms", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool SoleTradeDataUsesForms(SoleTradeTaxYearData* data);

	[DllImport("TaxModuleNative", CallingConvention = CallingConvention.ThisCall, EntryPoint = "SoleTradeDataAmountType", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int SoleTradeDataAmountType(SoleTradeTaxYearData* data);

	[DllImport("TaxModuleNative", CallingConvention = CallingConvention.ThisCall, EntryPoint = "GetSoleTraders", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern std.SoleTraderMap* GetSoleTraders(SoleTradeTaxYearDA* access);

	[DllImport("TaxModuleNative", CallingConvention = CallingConvention.ThisCall, EntryPoint = "SetInvolvementTaxYears", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetInvolvementTaxYears(InvolvementsDA* access);

	[DllImport("TaxModuleNative", CallingConvention = CallingConvention.ThisCall, EntryPoint = "SetPartnershipTaxYears", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetPartnershipTaxYears(PartnershipTaxYearDA* access);

	[DllImport("TaxModuleNative", CallingConvention = CallingConvention.ThisCall, EntryPoint = "SetSoleTradeTaxYears", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetSoleTradeTaxYears(SoleTradeTaxYearDA* access);

	/// <summary>
	/// Raises a native C++ exception described by the throw-info block.
	/// </summary>
	[DllImport("msvcrt", CallingConvention = CallingConvention.StdCall, EntryPoint = "_CxxThrowException", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void _CxxThrowException(void* exceptionObject, _s__ThrowInfo* throwInfo);

	/// <summary>
	/// Both delete overloads and DeleteScalar bind to the C runtime free. A block from
	/// AllocateAlignedBytes must first be passed through AdjustAlignedPointer so that free receives
	/// the raw malloc pointer.
	/// </summary>
	[DllImport("msvcrt", EntryPoint = "free")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void delete(void* block, uint size);

	[DllImport("msvcrt", EntryPoint = "free")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void delete(void* block);

	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__std_exception_copy", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __std_exception_copy(__std_exception_data* source, __std_exception_data* destination);

	/// <summary>
	/// C runtime helpers that raise std::out_of_range and std::length_error. Neither returns
	/// normally.
	/// </summary>
	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_Xout_of_range", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ThrowOutOfRange(sbyte* message);

	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_Xlen_string", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ThrowLengthError();

	/// <summary>
	/// Binds to malloc, so it returns null on failure; AllocateAlignedBytes checks for that.
	/// </summary>
	[DllImport("msvcrt", EntryPoint = "malloc")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* @new(uint size);

	/// <summary>
	/// Reports a fatal invalid-parameter condition. Every caller in this file passes nulls and
	/// zeros.
	/// </summary>
	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_invoke_watson", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void _invoke_watson(ushort* expression, ushort* function, ushort* file, uint line, uint reserved);

	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, EntryPoint = "memcpy", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* memcpy(void* destination, void* source, uint count);

	[DllImport("TaxModuleNative", CallingConvention = CallingConvention.ThisCall, EntryPoint = "ConstructInvolvements", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern InvolvementsDA* ConstructInvolvements(InvolvementsDA* access, PMCO_INT_REF* clientRef);

	[DllImport("TaxModuleNative", CallingConvention = CallingConvention.ThisCall, EntryPoint = "UpdateNonClientPropertyTaxYears", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool UpdateNonClientPropertyTaxYears(InvolvementsDA* access, InvolvementTypes involvementType, int firstYear, int lastYear);

	[DllImport("TaxModuleNative", CallingConvention = CallingConvention.ThisCall, EntryPoint = "GetInvolvementProperties", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern std.PropertyListMap* GetInvolvementProperties(InvolvementsDA* access, std.PropertyListMap* result);

	[DllImport("TaxModuleNative", CallingConvention = CallingConvention.ThisCall, EntryPoint = "AddPartnershipTrade", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern PartnershipTaxYearDA* AddPartnershipTrade(PartnershipTaxYearDA* access, TradeData* trade, int taxYear);

	[DllImport("TaxModuleNative", CallingConvention = CallingConvention.ThisCall, EntryPoint = "PartnershipUsesForms", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool PartnershipUsesForms(PartnershipTaxYearDA* access);

	[DllImport("TaxModuleNative", CallingConvention = CallingConvention.ThisCall, EntryPoint = "AddSoleTradeTrade", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern SoleTradeTaxYearDA* AddSoleTradeTrade(SoleTradeTaxYearDA* access, TradeData* trade, int taxYear);

	[DllImport("TaxModuleNative", CallingConvention = CallingConvention.ThisCall, EntryPoint = "SoleTradeUsesForms", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool SoleTradeUsesForms(SoleTradeTaxYearDA* access);

	[DllImport("msvcrt", EntryPoint = "free")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DeleteScalar(void* block, uint size);

	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__std_exception_destroy", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __std_exception_destroy(__std_exception_data* data);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int pt_init_data_mining();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int pt_free_data_mining();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int pt_set_data_mining_year(int clientId, int taxYear);

	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, EntryPoint = "malloc", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* malloc(uint size);

	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, EntryPoint = "wcstombs_s", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int wcstombs_s(uint* converted, sbyte* destination, uint destinationSize, ushort* source, uint count);

	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, EntryPoint = "memset", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* memset(void* destination, int value, uint count);

	[DllImport("TaxModuleNative", CallingConvention = CallingConvention.Cdecl, EntryPoint = "la_builddate", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int la_builddate(int day, int month, int year);

	[DllImport("TaxModuleNative", CallingConvention = CallingConvention.Cdecl, EntryPoint = "la_inttodate", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void la_inttodate(int value, date* result);

	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, EntryPoint = "memmove", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* memmove(void* destination, void* source, uint count);

	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__FrameUnwindFilter", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* pointers);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* _getFiberPtrId();

	/// <summary>
	/// Runs C runtime termination work without ending the process. DomainExitCallback calls it when
	/// this module owns native startup.
	/// </summary>
	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_cexit", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _cexit();

	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, EntryPoint = "abort", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void abort();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void __security_init_cookie();

	/// <summary>
	/// Turns a pointer from AllocateAlignedBytes back into the raw malloc pointer and adds the 35
	/// padding bytes to the count. It reads the raw pointer from the 4 bytes just below the aligned
	/// one. A gap under 4 or over 35 cannot come from AllocateAlignedBytes, so that case calls
	/// _invoke_watson. Example: raw 0x1004 aligns to 0x1020, the distance is 28, and the pointer is
	/// accepted.
	/// </summary>
	internal unsafe static void AdjustAlignedPointer(void** pointer, uint* bytes)
	{
		*bytes += 35;
		uint* userPointer = (uint*)*pointer;
		uint rawPointer = userPointer[-1];
		uint distance = (uint)*pointer - rawPointer;
		if (distance < 4u || distance > 35u)
		{
			_invoke_watson(null, null, null, 0u, 0u);
		}
		*(int*)pointer = (int)rawPointer;
	}

	/// <summary>
	/// Both methods have empty bodies, so calling either has no effect.
	/// </summary>
	internal static void NoOpFirst()
	{
	}

	internal static void NoOpSecond()
	{
	}

	/// <summary>
	/// Builds a client reference from the id and asks four residential finance cost sources for
	/// that tax year. It returns true when any of them has data. All four objects are constructed
	/// first, but the || chain stops calling HasData at the first true result.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasResidentialFinanceCosts(int client_id, int tax_year)
	{
		PMCOIntRef client_ref = new PMCOIntRef(PMCORef.Client, client_id);
		ForeignPropertyResidentialFinanceCosts foreignPropertyResidentialFinanceCosts = new ForeignPropertyResidentialFinanceCosts(client_ref, tax_year);
		ResidentialFinanceCostsPartnerships residentialFinanceCostsPartnerships = new ResidentialFinanceCostsPartnerships(client_ref, tax_year);
		ResidentialIncomeAndCostsData residentialIncomeAndCostsData = new ResidentialIncomeAndCostsData(client_ref, tax_year);
		UKPropertyResidentialFinanceCosts ukPropertyResidentialFinanceCosts = new UKPropertyResidentialFinanceCosts(client_ref, tax_year);
		return foreignPropertyResidentialFinanceCosts.HasData() || residentialFinanceCostsPartnerships.HasData() || residentialIncomeAndCostsData.HasData() || ukPropertyResidentialFinanceCosts.HasData();
	}

	/// <summary>
	/// Same pattern as HasResidentialFinanceCosts, using a single source.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasForeignTaxCreditReliefCGTClaims(int client_id, int tax_year)
	{
		PMCOIntRef client_ref = new PMCOIntRef(PMCORef.Client, client_id);
		ForeignTaxCreditReliefCGTClaims foreignTaxCreditReliefCGTClaims = new ForeignTaxCreditReliefCGTClaims(client_ref, tax_year);
		return foreignTaxCreditReliefCGTClaims.HasData();
	}

	/// <summary>
	/// Passes the map to DestroyPropertyTree. The map's own storage is not released here.
	/// </summary>
	internal unsafe static void DestroyPropertyListMap(std.PropertyListMap* map)
	{
		DestroyPropertyTree(map);
	}

	internal unsafe static void DestroyStringView(std.StringView* view)
	{
	}

	/// <summary>
	/// Stores only the node pointer in the iterator's first field; _Plist is not used. It returns
	/// the same iterator it was given.
	/// </summary>
	internal unsafe static std.PropertyTreeIterator* InitTreeIterator(std.PropertyTreeIterator* iterator, std.PropertyTreeNode* _Pnode, std.PropertyTreeValue* _Plist)
	{
		*(std.PropertyTreeNode**)iterator = _Pnode;
		return iterator;
	}

	internal unsafe static void DestroyStringBuffer(std.NarrowStringData._Bxty* buffer)
	{
	}

	/// <summary>
	/// A capacity above 15 at offset 20 means the text is on the heap and offset 0 holds its
	/// pointer; otherwise the bytes at offset 0 are the text itself. Example: with capacity 15
	/// holding "abc" it returns the struct address; with capacity 31 it returns the stored pointer.
	/// </summary>
	internal unsafe static sbyte* GetConstStringPointer(std.NarrowStringData* value)
	{
		sbyte* result = (sbyte*)value;
		if (*(uint*)((byte*)value + 20) > 15u)
		{
			result = *(sbyte**)value;
		}
		return result;
	}

	/// <summary>
	/// Frees a heap buffer of capacity + 1 bytes (the extra byte is the terminator), then resets
	/// the string to empty inline form: length 0, capacity 15, first byte 0. The reset comes after
	/// the free, so the string does not keep pointing at released memory.
	/// </summary>
	internal unsafe static void TidyString(std.NarrowString* value)
	{
		byte* data = (byte*)value;
		if (*(uint*)(data + 20) > 15u)
		{
			uint capacity = *(uint*)(data + 20);
			sbyte* buffer = *(sbyte**)data;
			DeallocateBytes(buffer, capacity + 1u);
		}
		*(int*)(data + 16) = 0;
		*(int*)(data + 20) = 15;
		*(sbyte*)data = 0;
	}

	/// <summary>
	/// Copies all 24 bytes, so the target takes over the source's heap pointer if it had one. The
	/// source is then reset to empty inline form, leaving the buffer with a single owner. Anything
	/// the target held before is overwritten without being released.
	/// </summary>
	internal unsafe static void MoveString(std.NarrowString* target, std.NarrowString* _Right)
	{
		byte* source = (byte*)_Right;
		memcpy(target, _Right, 24u);
		*(int*)(source + 16) = 0;
		*(int*)(source + 20) = 15;
		*(sbyte*)source = 0;
	}

	/// <summary>
	/// When byte 13 of the node is nonzero the answer is false. Otherwise it is true when the key
	/// is not below the node's int key at offset 16. Example: key 7 against node key 5 gives true;
	/// against 9 it gives false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsClientPropertyKeyAtBound(std.ClientPropertyTree* tree, std.ClientPropertyTreeNode* _Bound, int* _Keyval)
	{
		int result;
		if (((sbyte*)_Bound)[13] == 0)
		{
			result = (*_Keyval < *(int*)((byte*)_Bound + 16)) ? 0 : 1;
		}
		else
		{
			result = 0;
		}
		return result != 0;
	}

	/// <summary>
	/// Same test as IsClientPropertyKeyAtBound, applied to the other tree type.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsPropertyKeyAtBound(std.PropertyTree* tree, std.PropertyTreeNode* _Bound, int* _Keyval)
	{
		int result;
		if (((sbyte*)_Bound)[13] == 0)
		{
			result = (*_Keyval < *(int*)((byte*)_Bound + 16)) ? 0 : 1;
		}
		else
		{
			result = 0;
		}
		return result != 0;
	}

	/// <summary>
	/// Copies the 4-byte pointer value. MovePointer does the same, and neither clears the source.
	/// </summary>
	internal unsafe static void CopyPointer(sbyte** _Obj, sbyte** source)
	{
		*(int*)_Obj = *(int*)source;
	}

	internal unsafe static void MovePointer(sbyte** _Obj, sbyte** source)
	{
		*(int*)_Obj = *(int*)source;
	}

	/// <summary>
	/// Releases one 12-byte node; the allocator argument is not used.
	/// </summary>
	internal unsafe static void DeallocateTradeNode(std.TradeListAllocator* _Al, std.TradeListNode* _Ptr)
	{
		DeallocateBytes(_Ptr, 1u * 12u);
	}

	internal unsafe static void* AllocateBytes(uint _Bytes)
	{
		if (_Bytes == 0)
		{
			return null;
		}
		if (_Bytes >= 4096)
		{
			return AllocateAlignedBytes(_Bytes);
		}
		return @new(_Bytes);
	}

	/// <summary>
	/// Adds 35 bytes of slack: up to 31 to reach a 32-byte boundary, plus 4 to store the raw
	/// pointer.
	/// </summary>
	internal unsafe static void* AllocateAlignedBytes(uint _Bytes)
	{
		uint total = _Bytes + 35;
		// The sum wraps for sizes above 0xFFFFFFDC. For example, 0xFFFFFFF0 + 35 wraps to 19,
		// which is not greater than _Bytes, so a length error is raised.
		if (total <= _Bytes)
		{
			ThrowArrayLengthError();
		}
		void* raw = @new(total);
		if (raw == null)
		{
			_invoke_watson(null, null, null, 0u, 0u);
		}
		// Adding 35 and then clearing the low five bits rounds up to a multiple of 32. This always
		// leaves between 4 and 35 bytes below the result.
		void* aligned = (void*)(((ulong)raw + 35u) & 18446744073709551584uL);
		*(int*)((byte*)aligned - 4) = (int)raw;
		return aligned;
	}

	/// <summary>
	/// Reads BrarozoDataModel.Instance and then calls Reset, in that order, before building
	/// JSONDebugService. The native text becomes a managed string through the sbyte* constructor,
	/// which reads up to the first zero byte.
	/// </summary>
	internal unsafe static void ExportTaxCalcJson(std.NarrowString* json, int client_id, int tax_year)
	{
		PMCOIntRef client_ref = new PMCOIntRef(PMCORef.Client, client_id);
		_ = BrarozoDataModel.Instance;
		BrarozoDataModel.Reset();
		JSONDebugService jsonDebugService = new JSONDebugService(client_ref, tax_year);
		sbyte* pointer = GetConstStringPointer((std.NarrowStringData*)json);
		jsonDebugService.SaveJsonToDisk(new string(pointer));
	}

	/// <summary>
	/// Copies the managed text into a temporary ANSI HGlobal block and frees that block right after
	/// AssignCString has copied its bytes. A null source empties the destination instead.
	/// </summary>
	internal unsafe static void MarshalToNativeString(string p_source, std.NarrowString* p_dest)
	{
		if (p_source != null)
		{
			IntPtr intPtr = Marshal.StringToHGlobalAnsi(p_source);
			sbyte* value = (sbyte*)intPtr.ToPointer();
			AssignCString(p_dest, value);
			Marshal.FreeHGlobal(intPtr);
		}
		else
		{
			ClearString(p_dest);
		}
	}

	/// <summary>
	/// FILETIME counts 100-nanosecond ticks and Unix time counts seconds; 116444736000000000 is the
	/// tick gap between the two epochs. The multiply is done in long, so it cannot overflow int.
	/// Example: 1 gives 116444736010000000.
	/// </summary>
	internal static long UnixTimeToFileTime(int p_value)
	{
		return p_value * 10000000L + 116444736000000000L;
	}

	internal static int FileTimeToUnixTime(long p_filetime)
	{
		// Inverse of UnixTimeToFileTime. The division drops sub-second ticks, and results outside
		// int range are truncated by the cast.
		return (int)((p_filetime - 116444736000000000L) / 10000000L);
	}

	internal unsafe static System.Guid ToManagedGuid(_GUID* guid)
	{
		// Reads the native GUID layout: a 4-byte Data1, two 2-byte fields at offsets 4 and 6, then
		// the eight single bytes at offsets 8 through 15.
		return new System.Guid((uint)*(int*)guid, *(ushort*)((byte*)guid + 4), *(ushort*)((byte*)guid + 6), *((byte*)guid + 8), *((byte*)guid + 9), *((byte*)guid + 10), *((byte*)guid + 11), *((byte*)guid + 12), *((byte*)guid + 13), *((byte*)guid + 14), *((byte*)guid + 15));
	}

	/// <summary>
	/// Writable counterpart of GetConstStringPointer, using the same capacity test.
	/// </summary>
	internal unsafe static sbyte* GetStringPointer(std.NarrowStringData* value)
	{
		sbyte* result = (sbyte*)value;
		if (*(uint*)((byte*)value + 20) > 15u)
		{
			result = *(sbyte**)value;
		}
		return result;
	}

	/// <summary>
	/// Sets the length to 0 and writes a terminator. The capacity and any heap buffer are kept for
	/// reuse.
	/// </summary>
	internal unsafe static void ClearString(std.NarrowString* value)
	{
		*(int*)((byte*)value + 16) = 0;
		sbyte* data = GetStringPointer((std.NarrowStringData*)value);
		*data = 0;
	}

	/// <summary>
	/// Counts bytes up to the first zero byte; the terminator is not included in the count passed
	/// to AssignChars.
	/// </summary>
	internal unsafe static std.NarrowString* AssignCString(std.NarrowString* value, sbyte* _Ptr)
	{
		sbyte* end = _Ptr;
		while (*end != 0)
		{
			end++;
		}
		return AssignChars(value, _Ptr, (uint)(end - _Ptr));
	}

	/// <summary>
	/// If the count fits the current capacity, the text is written in place with memmove, so a
	/// source inside the string's own buffer is handled. The terminator then goes at index count.
	/// Larger counts go through ReallocateForAssign. Example: assigning 10 bytes to capacity 15
	/// happens in place, while 20 bytes needs a new buffer.
	/// </summary>
	internal unsafe static std.NarrowString* AssignChars(std.NarrowString* value, sbyte* _Ptr, uint _Count)
	{
		if (_Count <= *(uint*)((byte*)value + 20))
		{
			sbyte* data = GetStringPointer((std.NarrowStringData*)value);
			*(int*)((byte*)value + 16) = (int)_Count;
			MoveChars(data, _Ptr, _Count);
			data[_Count] = 0;
			return value;
		}
		std.AssignCopyLambda copier = default(std.AssignCopyLambda);
		return ReallocateForAssign(value, _Count, copier, _Ptr);
	}

	/// <summary>
	/// The copier argument is unused. The new buffer must hold at least count + 1 bytes to fit the
	/// terminator.
	/// </summary>
	internal unsafe static void CopyIntoNewBuffer(std.AssignCopyLambda* copier, sbyte* _New_ptr, uint _Count, sbyte* _Ptr)
	{
		memcpy(_New_ptr, _Ptr, _Count);
		_New_ptr[_Count] = 0;
	}

	internal unsafe static sbyte* MoveChars(sbyte* _First1, sbyte* _First2, uint _Count)
	{
		memmove(_First1, _First2, _Count);
		return _First1;
	}

	/// <summary>
	/// Each of these throw helpers always throws and never returns normally.
	/// </summary>
	internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
	{
		throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void ThrowModuleLoadException(string errorMessage)
	{
		throw new ModuleLoadException(errorMessage);
	}

	internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
	{
		throw new ModuleLoadException(errorMessage, innerException);
	}

	internal static void RegisterModuleUninitializer(EventHandler handler)
	{
		ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	[SecuritySafeCritical]
	internal unsafe static System.Guid ToManagedGuidSafe(_GUID* guid)
	{
		return new System.Guid((uint)*(int*)guid, *(ushort*)((byte*)guid + 4), *(ushort*)((byte*)guid + 6), *((byte*)guid + 8), *((byte*)guid + 9), *((byte*)guid + 10), *((byte*)guid + 11), *((byte*)guid + 12), *((byte*)guid + 13), *((byte*)guid + 14), *((byte*)guid + 15));
	}

	/// <summary>
	/// Reasons 0 and 1 report false; any other value of __scrt_native_dllmain_reason reports true.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool __scrt_is_safe_for_managed_code()
	{
		uint reason = __scrt_native_dllmain_reason;
		switch (reason)
		{
		case 0u:
		case 1u:
			return false;
		default:
			return true;
		}
	}

	/// <summary>
	/// Always returns 0. Its only other work is a GC.KeepAlive call on a boxed constant.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static int KeepAliveCallback(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsStartup()
	{
		// True when the default domain is not yet initialized. It is also true when native startup
		// exists but neither this module nor the native startup state has run it yet.
		bool needed = (IsDefaultDomain() && !defaultDomainInitialized) || (HasNativeStartup() && !nativeInitialized && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized);
		return needed;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsFirstDomain()
	{
		return firstDomain;
	}

	/// <summary>
	/// Each Reset method returns one flag or stage marker to its starting value.
	/// </summary>
	internal static void ResetDomainInitialized()
	{
		domainInitialized = 0;
	}

	internal static void ResetExitStarted()
	{
		exitStarted = 0;
	}

	internal static void ResetProcessEntered()
	{
		processEntered = false;
	}

	internal static void ResetAppDomainProgress()
	{
		appDomainProgress = Progress.NotStarted;
	}

	internal static void ResetProcessProgress()
	{
		processProgress = Progress.NotStarted;
	}

	internal static void ResetVtableProgress()
	{
		vtableProgress = Progress.NotStarted;
	}

	internal static void ResetNativeProgress()
	{
		nativeProgress = Progress.NotStarted;
	}

	/// <summary>
	/// Replaces the stored load-failure message before the default-domain work starts, so a later
	/// GetRootedString during that work returns this text.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static void InitializeDefaultDomain(LanguageSupport* languageSupport)
	{
		SetRootedString((RootedString*)languageSupport, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		InitializeDefaultDomainCore();
	}

	[SecurityCritical]
	internal static void RunAppExitCallbacks()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// When this module owns native startup, it runs _cexit and resets the native startup state, so
	/// NeedsStartup can report startup as needed again. nativeInitialized is cleared in both cases.
	/// It always returns 0.
	/// </summary>
	[SecurityCritical]
	internal unsafe static int DomainExitCallback(void* cookie)
	{
		_exit_callback();
		defaultDomainInitialized = false;
		if (ownsNativeStartup)
		{
			_cexit();
			__scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
			ownsNativeStartup = false;
		}
		nativeInitialized = false;
		return 0;
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[PrePrepareMethod]
	[SecurityCritical]
	internal static void OnDomainUnload(object sender, System.EventArgs e)
	{
		// Interlocked.Exchange returns the old value, so only the first caller sees 0 and runs the
		// body. The decrement reaching 0 marks the last counted domain; only then does
		// CleanupProcess run, after the app exit callbacks.
		if (domainInitialized != 0 && Interlocked.Exchange(ref exitStarted, 1) == 0)
		{
			bool lastDomain = Interlocked.Decrement(ref domainCount) == 0;
			RunAppExitCallbacks();
			if (lastDomain)
			{
				CleanupProcess();
			}
		}
	}

	/// <summary>
	/// Undoes the domain count taken by InitializeLanguageSupport. A failure here is wrapped
	/// together with the original exception in ModuleLoadExceptionHandlerException so the first
	/// cause is kept. The second catch handles thrown objects that are not Exception.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void CleanupAfterLoadFailure(LanguageSupport* languageSupport, Exception innerException)
	{
		try
		{
			bool lastDomain = Interlocked.Decrement(ref domainCount) == 0;
			RunAppExitCallbacks();
			if (lastDomain)
			{
				CleanupProcess();
			}
		}
		catch (Exception nestedException)
		{
			ThrowNestedModuleLoadException(innerException, nestedException);
		}
		catch
		{
			ThrowNestedModuleLoadException(innerException, null);
		}
	}

	/// <summary>
	/// Allocates the GCHandle that holds the failure message. DestroyLanguageSupport must later
	/// free it exactly once.
	/// </summary>
	[SecurityCritical]
	internal unsafe static LanguageSupport* ConstructLanguageSupport(LanguageSupport* languageSupport)
	{
		AllocateRootedString((RootedString*)languageSupport);
		return languageSupport;
	}

	[SecurityCritical]
	internal unsafe static void DestroyLanguageSupport(LanguageSupport* languageSupport)
	{
		FreeRootedString((RootedString*)languageSupport);
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void InitializeLanguageSupport(LanguageSupport* languageSupport)
	{
		bool counted = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetRootedString((RootedString*)languageSupport, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				// Doing the increment in the finally of a constrained region means it cannot be
				// interrupted between incrementing and setting counted. The catch blocks use
				// counted to decide whether the count must be undone.
				Interlocked.Increment(ref domainCount);
				counted = true;
			}
			InitializeCore(languageSupport);
		}
		catch (Exception innerException)
		{
			if (counted)
			{
				CleanupAfterLoadFailure(languageSupport, innerException);
			}
			// The rethrown ModuleLoadException carries the current rooted message, which
			// InitializeCore may have replaced.
			ThrowModuleLoadException(GetRootedString((RootedString*)languageSupport), innerException);
		}
		catch
		{
			if (counted)
			{
				CleanupAfterLoadFailure(languageSupport, null);
			}
			ThrowModuleLoadException(GetRootedString((RootedString*)languageSupport), null);
		}
	}

	[SecuritySafeCritical]
	internal unsafe static string GetRootedString(RootedString* root)
	{
		// The first 4 bytes of the RootedString hold the GCHandle value written by
		// AllocateRootedString. The handle's target is the message.
		IntPtr intPtr = new IntPtr(*(int*)root);
		GCHandle gCHandle = (GCHandle)intPtr;
		return (string)gCHandle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static RootedString* SetRootedString(RootedString* root, string value)
	{
		IntPtr intPtr = new IntPtr(*(int*)root);
		GCHandle gCHandle = (GCHandle)intPtr;
		// Changes only the handle's target; the handle value stored in root stays the same.
		gCHandle.Target = value;
		return root;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeRootedString(RootedString* root)
	{
		IntPtr intPtr = new IntPtr(*(int*)root);
		GCHandle gCHandle = (GCHandle)intPtr;
		// After the handle is freed the slot is zeroed. GetRootedString and SetRootedString must
		// not be used until AllocateRootedString runs again.
		gCHandle.Free();
		*(int*)root = 0;
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static RootedString* AllocateRootedString(RootedString* root)
	{
		// A normal handle with a null target. Its value is stored as a 32-bit integer in the first
		// field.
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)root = (int)intPtr.ToPointer();
		return root;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static ValueType GetLockHandle()
	{
		// A null lockHandle gives null. Otherwise the result is the GCHandle rebuilt from the
		// stored value, boxed.
		if (lockHandle != null)
		{
			IntPtr value = new IntPtr(lockHandle);
			return (ValueType)GCHandle.FromIntPtr(value);
		}
		return null;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void ResetLock(object value)
	{
		// Clears the raw handle before StoreLockObject records the new object.
		lockHandle = null;
		StoreLockObject(value);
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsLockCreated()
	{
		return GetLockObject() != null;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void AddLockReference()
	{
		// On the first reference it creates a fresh lock object and restarts the count at 0, so
		// after the increment the first caller leaves lockCount at 1.
		if (!IsLockCreated())
		{
			ResetLock(new object());
			lockCount = 0;
		}
		lockCount++;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void RemoveLockReference()
	{
		lockCount--;
		if (lockCount == 0)
		{
			ReleaseLockObject();
		}
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool EnterLock()
	{
		// Every EnterLock call adds a reference and must be paired with ExitLock. The result
		// reports whether a lock object exists afterwards.
		AddLockReference();
		return IsLockCreated();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void ExitLock()
	{
		RemoveLockReference();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static int _initatexit_m()
	{
		int result = 0;
		if (EnterLock())
		{
			// The 128 bytes hold 32 entries of 4 bytes each. Begin and end start equal, which
			// means the list is empty. The method returns 1 on success and 0 when EnterLock
			// reports no lock.
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			onExitBegin = (void**)EncodePointer(intPtr.ToPointer());
			onExitEnd = onExitBegin;
			exitListSize = 32u;
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// Same setup as _initatexit_m, using the per-domain fields. It returns 1 whether or not
	/// EnterLock succeeded.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		if (EnterLock())
		{
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (void**)EncodePointer(intPtr.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(ThisModule).Module.ModuleHandle;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
	{
		ModuleHandle moduleHandle = GetThisModuleHandle();
		RuntimeMethodHandle methodHandle = moduleHandle.ResolveMethodHandle((int)(void*)methodToken);
		IntPtr functionPointer = methodHandle.GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}
}
