namespace CDO {
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Represents a mail message, part of a message, or message envelope.
    /// </summary>
    [ComImport()]
    [Guid("CD000021-8B95-11D1-82DB-00C04FB1625D")]
    [TypeIdentifier()]
    public interface IBodyPart {
        
        /// <summary>
        /// Specifies the subordinate message body parts.
        /// </summary>
        [DispId(200)]
        CDO.IBodyParts BodyParts {
            [DispId(200)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Type of encoding used for the message body part.
        /// </summary>
        [DispId(201)]
        string ContentTransferEncoding {
            [DispId(201)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(201)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// Specifies the media type and subtype of a message body part.
        /// </summary>
        [DispId(202)]
        string ContentMediaType {
            [DispId(202)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(202)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// Collection of fields of the message body part.
        /// </summary>
        [DispId(203)]
        ADODB.Fields Fields {
            [DispId(203)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Text-based coded character set of a message body part.
        /// </summary>
        [DispId(204)]
        string Charset {
            [DispId(204)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(204)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// File name of the message body part.
        /// </summary>
        [DispId(205)]
        string FileName {
            [DispId(205)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Content class of the message body part.
        /// </summary>
        [DispId(208)]
        string ContentClass {
            [DispId(208)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(208)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// Saves the message body part into a file.
        /// </summary>
        [DispId(251)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SaveToFile([In()] [MarshalAs(UnmanagedType.BStr)] string FileName);
    }

    /// <summary>
    /// Collection of message body parts. 
    /// </summary>
    [ComImport()]
    [Guid("CD000023-8B95-11D1-82DB-00C04FB1625D")]
    [TypeIdentifier()]
    [DefaultMember("Item")]
    public interface IBodyParts : System.Collections.IEnumerable {
        
        /// <summary>
        /// Number of message body parts in this collection.
        /// </summary>
        [DispId(1)]
        int Count {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = @"System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }
}
