/*
 * Declares managed views of Windows Firewall COM interfaces so the installer code can reach the
 * firewall through interop. The older chain runs from INetFwMgr.LocalPolicy to
 * INetFwPolicy.CurrentProfile and then to the INetFwProfile flags. The newer chain runs from
 * INetFwPolicy2.Rules to an INetFwRules collection that enumerates, adds and removes rule objects.
 * Each interface declares only a handful of members, and every accessor is marked
 * runtime-implemented, so the CLR forwards the call to the COM object instead of running managed
 * code.
 */
namespace NetFwTypeLib
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Dual interface: the runtime calls through the vtable, so the position of LocalPolicy in this
    /// declaration fixes which native slot is invoked, and adding or reordering members shifts that
    /// slot.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("F7898AF5-CAC4-4632-A2EC-DA06E5111AF2")]
    public interface INetFwMgr
    {
        [DispId(1)]
        INetFwPolicy LocalPolicy { [return: MarshalAs(UnmanagedType.Interface)][MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]get; }
    }

    /// <summary>
    /// Bound the same way as INetFwMgr, so CurrentProfile has to stay the first declared member.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("D46D2478-9AC9-4008-9DC7-5563CE5536CC")]
    public interface INetFwPolicy
    {
        [DispId(1)]
        INetFwProfile CurrentProfile { [return: MarshalAs(UnmanagedType.Interface)][MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]get; }
    }

    /// <summary>
    /// TypeIdentifier makes this definition type-equivalent to any other definition carrying the
    /// same identifier, so an instance typed by another copy still casts to it. Because the
    /// interface is IDispatch-only, Rules is reached by its DispId 7 and not by its position.
    /// </summary>
    [TypeIdentifier("98325047-C671-4174-8D81-DEFCD3F03186", "NetFwTypeLib.INetFwPolicy2"), ComImport, Guid("98325047-C671-4174-8D81-DEFCD3F03186"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwPolicy2
    {
        [DispId(7)]
        INetFwRules Rules { [DispId(7), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.Interface)]get; }
    }

    /// <summary>
    /// IDispatch binding means FirewallEnabled and ExceptionsNotAllowed resolve by DispIds 2 and 3,
    /// so their order in this declaration does not matter.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("174A0DDA-E9F9-449D-993B-21AB667CA456")]
    public interface INetFwProfile
    {
        [DispId(2)]
        bool FirewallEnabled { [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]get; [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][param: In]set; }

        [DispId(3)]
        bool ExceptionsNotAllowed { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)]get; [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][param: In]set; }
    }

    /// <summary>
    /// Memberless base type that lets INetFwRules.Add accept any rule object, including an
    /// INetFwRule2.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2")]
    public interface INetFwRule
    {
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("9C27C8DA-189B-4DDE-89F7-8B39A316782C"), ComImport]
    public interface INetFwRule2 : INetFwRule
    {
        /// <summary>
        /// Strings cross as BStr in both directions, and each call is routed by its own DispId, so
        /// gaps between the ids carry no meaning here.
        /// </summary>
        [DispId(1)]
        string Name { [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.BStr)]get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)][param: In, MarshalAs(UnmanagedType.BStr)]set; }

        [DispId(2)]
        string Description { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)][return: MarshalAs(UnmanagedType.BStr)]get; [param: In, MarshalAs(UnmanagedType.BStr)][DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]set; }

        [DispId(3)]
        string ApplicationName { [return: MarshalAs(UnmanagedType.BStr)][MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)]get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)][param: In, MarshalAs(UnmanagedType.BStr)]set; }

        /// <summary>
        /// An IP protocol number; the helper writes 17 for UDP and 6 for TCP.
        /// </summary>
        [DispId(5)]
        int Protocol { [DispId(5), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]get; [DispId(5), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][param: In]set; }

        [DispId(13)]
        string InterfaceTypes { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(13)][return: MarshalAs(UnmanagedType.BStr)]get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(13)][param: In, MarshalAs(UnmanagedType.BStr)]set; }

        [DispId(14)]
        bool Enabled { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(14)]get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(14)][param: In]set; }

        /// <summary>
        /// A bit mask; the helper writes 0x7fffffff, which sets every bit below the sign bit.
        /// </summary>
        [DispId(16)]
        int Profiles { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(16)]get; [param: In][MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(16)]set; }

        /// <summary>
        /// 0x12 is DispId 18; the value crosses as the enum's underlying integer.
        /// </summary>
        [DispId(0x12)]
        NET_FW_ACTION_ Action { [DispId(0x12), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]get; [param: In][DispId(0x12), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]set; }
    }

    /// <summary>
    /// Deriving from IEnumerable lets LINQ's OfType walk the rule collection through the COM
    /// enumerator.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009")]
    public interface INetFwRules : IEnumerable
    {
        /// <summary>
        /// Takes the memberless base type, so the caller's INetFwRule2 passes without a cast.
        /// </summary>
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Add([In, MarshalAs(UnmanagedType.Interface)] INetFwRule rule);
        /// <summary>
        /// Removes a rule by its name, not by object reference.
        /// </summary>
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Remove([In, MarshalAs(UnmanagedType.BStr)] string Name);
    }

    /// <summary>
    /// Type-equivalent by identifier, like INetFwPolicy2, so its values line up with other copies
    /// of this enum.
    /// </summary>
    [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_ACTION_")]
    public enum NET_FW_ACTION_
    {
        /// <summary>
        /// Values are explicit because the COM side exchanges raw integers; declaration order has
        /// no effect, so block stays 0 and allow stays 1.
        /// </summary>
        NET_FW_ACTION_ALLOW = 1,
        NET_FW_ACTION_BLOCK = 0,
        NET_FW_ACTION_MAX = 2
    }
}
