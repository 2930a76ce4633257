/*
 * Declares COM interop types from the Windows Firewall type library: the rule action and direction
 * enums, the policy object, a single rule, and the rule collection. Each interface is matched to
 * its COM counterpart by its Guid. The TypeIdentifier attributes mark the types for type
 * equivalence, so they can stand in for the library's own definitions. A caller goes from
 * INetFwPolicy2.Rules to INetFwRules, then adds or enumerates INetFwRule objects. Members are
 * called through COM under the DispIds shown. Strings cross as BSTRs, and enum values cross as
 * their underlying integers.
 */
namespace NetFwTypeLib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

	#region The following is automatically generated

	#region Enums

	// Name: NET_FW_ACTION_
	// NetFwTypeLib.NET_FW_ACTION_
	[TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_ACTION_")]
	public enum NET_FW_ACTION_
	{
		/// <summary>
		/// Block is 0 and Allow is 1. These are the values read and written through
		/// INetFwRule.Action.
		/// </summary>
		NET_FW_ACTION_BLOCK			= 0x00000000,
		NET_FW_ACTION_ALLOW			= 0x00000001,
		/// <summary>
		/// Sits one above Allow, after the two values used in rules.
		/// </summary>
		NET_FW_ACTION_MAX			= 0x00000002
	}

	// Name: NET_FW_RULE_DIRECTION_
	// NetFwTypeLib.NET_FW_RULE_DIRECTION_
	[TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_RULE_DIRECTION_")]
	public enum NET_FW_RULE_DIRECTION_
	{
		/// <summary>
		/// Inbound is 1 and outbound is 2. These are the values used by INetFwRule.Direction.
		/// </summary>
		NET_FW_RULE_DIR_IN			= 0x00000001,
		NET_FW_RULE_DIR_OUT			= 0x00000002,
		NET_FW_RULE_DIR_MAX			= 0x00000003
	}

	#endregion

	#region Interfaces

	// Name: INetFwPolicy2
	// NetFwTypeLib.INetFwPolicy2
	[Guid("98325047-C671-4174-8D81-DEFCD3F03186"), ComImport, CompilerGenerated, TypeIdentifier]
	public interface INetFwPolicy2
	{
	    // Property INetFwRules
		[DispId(7)]
		INetFwRules Rules
		{
            // Returns the collection as a COM interface pointer, wrapped by the runtime, so each
            // read is a COM call.
            [DispId(7)]
            [MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}

	// Name: INetFwRule
	// NetFwTypeLib.INetFwRule
	[Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2"), ComImport, CompilerGenerated, TypeIdentifier]
	public interface INetFwRule
	{
	    // Property String
		[DispId(1)]
		string Name
		{
            // BSTR marshaling turns the COM string into a .NET string, and the setter does the
            // reverse.
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
            // [In] passes the new value into the COM object only, with nothing copied back.
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}
	    // Property Int32
		[DispId(5)]
		int Protocol
		{
            // A plain 32-bit integer crosses without any MarshalAs.
            [DispId(5)]
            [MethodImpl(MethodImplOptions.InternalCall)]
			get;
            [DispId(5)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
			set;
		}
	    // Property String
		[DispId(6)]
		string LocalPorts
		{
            // Port lists travel as a single string in both directions.
            [DispId(6)]
            [MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
            [DispId(6)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}
	    // Property String
		[DispId(7)]
		string RemotePorts
		{
            [DispId(7)]
            [MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
            [DispId(7)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}
	    // Property NET_FW_RULE_DIRECTION_
		[DispId(11)]
		NET_FW_RULE_DIRECTION_ Direction
		{
            // The enum marshals as its underlying integer, so only NET_FW_RULE_DIRECTION_ values
            // belong here.
            [DispId(11)]
            [MethodImpl(MethodImplOptions.InternalCall)]
			get;
            [DispId(11)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
			set;
		}
	    // Property String
		[DispId(13)]
		string InterfaceTypes
		{
            [DispId(13)]
            [MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
            [DispId(13)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}
	    // Property Boolean
		[DispId(14)]
		bool Enabled
		{
            // A bool on a COM interface marshals as VARIANT_BOOL by default.
            [DispId(14)]
            [MethodImpl(MethodImplOptions.InternalCall)]
			get;
            [DispId(14)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
			set;
		}
	    // Property NET_FW_ACTION_
		[DispId(18)]
		NET_FW_ACTION_ Action
		{
            // Uses NET_FW_ACTION_ values, for example 1 to allow.
            [DispId(18)]
            [MethodImpl(MethodImplOptions.InternalCall)]
			get;
            [DispId(18)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
			set;
		}
	}

	// Name: INetFwRules
	// NetFwTypeLib.INetFwRules
	[Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009"), ComImport, CompilerGenerated, TypeIdentifier]
	public interface INetFwRules : System.Collections.IEnumerable
	{
		/// <summary>
		/// Passes the rule object to the collection as a COM interface pointer.
		/// </summary>
		[DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
		void Add([In] [MarshalAs(UnmanagedType.Interface)] INetFwRule rule);
		/// <summary>
		/// DispId -4 is the standard enumerator id. The custom marshaler turns the returned COM
		/// enumerator into an IEnumerator, and new hides IEnumerable.GetEnumerator so foreach over
		/// the rules calls this member.
		/// </summary>
		[DispId(-4)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler), MarshalCookie="")]
		[MethodImpl(MethodImplOptions.InternalCall)]
		new System.Collections.IEnumerator GetEnumerator();
	}
	#endregion

	#endregion
}
