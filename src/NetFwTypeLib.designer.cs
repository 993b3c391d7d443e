namespace NetFwTypeLib {
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Define whether network traffic is matched for Inbound or Outbound traffic.
    /// </summary>
    [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_RULE_DIRECTION_")]
    public enum NET_FW_RULE_DIRECTION_ {
        
        NET_FW_RULE_DIR_IN = 1,
        
        NET_FW_RULE_DIR_OUT = 2,
        
        NET_FW_RULE_DIR_MAX = 3,
    }
    
    /// <summary>
    /// Represents whether network traffic that matches the filter is permitted.
    /// </summary>
    [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_ACTION_")]
    public enum NET_FW_ACTION_ {
        
        NET_FW_ACTION_BLOCK = 0,
        
        NET_FW_ACTION_ALLOW = 1,
        
        NET_FW_ACTION_MAX = 2,
    }
    
    /// <summary>
    /// Represents the current Windows Firewall settings for the local computer.
    /// </summary>
    [ComImport()]
    [Guid("98325047-C671-4174-8D81-DEFCD3F03186")]
    [TypeIdentifier()]
    public interface INetFwPolicy2 {
        
        /// <summary>
        /// Represents the collection of firewall rules that are applied to the local computer.
        /// </summary>
        [DispId(7)]
        NetFwTypeLib.INetFwRules Rules {
            [DispId(7)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }
    
    [ComImport()]
    [Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2")]
    [TypeIdentifier()]
    public interface INetFwRule {
    }
    
    /// <summary>
    /// Represents a single firewall rule.
    /// </summary>
    [ComImport()]
    [Guid("9C27C8DA-189B-4DDE-89F7-8B39A316782C")]
    [TypeIdentifier()]
    public interface INetFwRule2 : INetFwRule {
        
        /// <summary>
        /// Name of the firewall rule.
        /// </summary>
        [DispId(1)]
        string Name {
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// Description of the firewall rule.
        /// </summary>
        [DispId(2)]
        string Description {
            [DispId(2)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(2)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// Represents an address, or range of remote addresses, to which this firewall rule applies.
        /// </summary>
        [DispId(9)]
        string RemoteAddresses {
            [DispId(9)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(9)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// Represents a traffic direction, under which the rule is matched.
        /// </summary>
        [DispId(11)]
        NetFwTypeLib.NET_FW_RULE_DIRECTION_ Direction {
            [DispId(11)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(11)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In()]
            set;
        }
        
        /// <summary>
        /// Represents a Boolean value that specifies whether a firewall rule is enabled.
        /// </summary>
        [DispId(14)]
        bool Enabled {
            [DispId(14)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(14)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In()]
            set;
        }
        
        /// <summary>
        /// Action that is performed on traffic that matches the rule.
        /// </summary>
        [DispId(18)]
        NetFwTypeLib.NET_FW_ACTION_ Action {
            [DispId(18)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(18)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In()]
            set;
        }
    }

    /// <summary>
    /// Represents a collection of firewall rule objects that are used by Windows Firewall.
    /// </summary>
    [ComImport()]
    [Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009")]
    [TypeIdentifier()]
    public interface INetFwRules : System.Collections.IEnumerable {
        
        /// <summary>
        /// Adds a rule to the collection of firewall rules.
        /// </summary>
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Add([In()] [MarshalAs(UnmanagedType.Interface)] NetFwTypeLib.INetFwRule rule);
        
        /// <summary>
        /// Retrieves a single firewall rule using the name of the rule as an input.
        /// </summary>
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        NetFwTypeLib.INetFwRule Item([In()] [MarshalAs(UnmanagedType.BStr)] string Name);
    }
}
