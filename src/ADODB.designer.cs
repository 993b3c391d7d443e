namespace ADODB {
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Defines the permissions for opening a connection or stream.
    /// </summary>
    [Guid("00000521-0000-0010-8000-00AA006D2EA4")]
    [TypeIdentifier("b691e011-1797-432e-907a-4d8c69339129", "ADODB.ConnectModeEnum")]
    public enum ConnectModeEnum {
        
        adModeUnknown = 0,
        
        adModeRead = 1,
        
        adModeWrite = 2,
        
        adModeReadWrite = 3,
        
        adModeShareDenyRead = 4,
        
        adModeShareDenyWrite = 8,
        
        adModeShareExclusive = 12,
        
        adModeShareDenyNone = 16,
        
        adModeRecursive = 4194304,
    }

    [ComImport()]
    [Guid("00000534-0000-0010-8000-00AA006D2EA4")]
    [TypeIdentifier()]
    public interface _ADO {
    }

    /// <summary>
    /// Represents a single field of a Fields collection.
    /// </summary>
    [ComImport()]
    [Guid("00000569-0000-0010-8000-00AA006D2EA4")]
    [DefaultMember("Value")]
    [TypeIdentifier()]
    public interface Field : Field20 {
        
        [DispId(1100)]
        string Name {
            [DispId(1100)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0)]
        new object Value {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Struct)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.Struct)]
            set;
        }
    }

    [ComImport()]
    [Guid("0000054C-0000-0010-8000-00AA006D2EA4")]
    [DefaultMember("Value")]
    [TypeIdentifier()]
    public interface Field20 : _ADO {
        
        [DispId(0)]
        object Value {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Struct)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.Struct)]
            set;
        }
    }

    /// <summary>
    /// Collection of Field objects.
    /// </summary>
    [ComImport()]
    [Guid("00000564-0000-0010-8000-00AA006D2EA4")]
    [TypeIdentifier()]
    public interface Fields : Fields20 {
        
        [DispId(1)]
        int Count {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0)]
        Field this[[In()] [MarshalAs(UnmanagedType.Struct)] object Index] {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }

    [ComImport()]
    [Guid("0000054D-0000-0010-8000-00AA006D2EA4")]
    [TypeIdentifier()]
    public interface Fields20 {
    }

    /// <summary>
    /// Defines values that determine how to open or create a Stream object.
    /// </summary>
    [Guid("0000057A-0000-0010-8000-00AA006D2EA4")]
    [TypeIdentifier("b691e011-1797-432e-907a-4d8c69339129", "ADODB.StreamOpenOptionsEnum")]
    public enum StreamOpenOptionsEnum {
        
        adOpenStreamUnspecified = -1,
        
        adOpenStreamAsync = 1,
        
        adOpenStreamFromRecord = 4,
    }

    /// <summary>
    /// Represents a stream of text or binary data.
    /// </summary>
    [ComImport()]
    [Guid("00000565-0000-0010-8000-00AA006D2EA4")]
    [TypeIdentifier()]
    public interface _Stream {
        
        [DispId(8)]
        string Charset {
            [DispId(8)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(8)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        
        [DispId(10)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Open([In()] [Optional()] [MarshalAs(UnmanagedType.Struct)] object Source, [In()] ConnectModeEnum Mode = ConnectModeEnum.adModeUnknown, [In()] StreamOpenOptionsEnum Options = StreamOpenOptionsEnum.adOpenStreamUnspecified, [In()] [MarshalAs(UnmanagedType.BStr)] string UserName = "", [In()] [MarshalAs(UnmanagedType.BStr)] string Password = "");
        
        [DispId(11)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Close();
        
        [DispId(16)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Flush();
        
        [DispId(18)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void LoadFromFile([In()] [MarshalAs(UnmanagedType.BStr)] string FileName);
    }
}
