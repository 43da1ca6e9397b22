/*
 * Declares the COM interfaces and enums used to drive an Outlook session. _Application yields the
 * active explorer and a namespace, the namespace yields default folders, folders yield subfolders,
 * and mail items expose attachments and user properties. Every interface is marked ComImport with
 * a Guid, so the runtime wraps live COM objects in them and sends each call across to the COM
 * object instead of running managed code. TypeIdentifier lets these local declarations count as
 * equivalent to types with the same identity declared elsewhere. Strings cross as BSTRs, loosely
 * typed arguments as VARIANTs, and object-typed results as IDispatch references that callers must
 * cast.
 */
namespace Outlook
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Reflection;

    /// <summary>
    /// A single named custom value on an item. DefaultMember names Value and its accessors use
    /// DispId 0, the standard COM default-member id, so late-bound callers that use the object
    /// without naming a member reach Value.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [CompilerGenerated]
    [DefaultMember("Value")]
    [Guid("00063042-0000-0000-C000-000000000046")]
    public interface UserProperty
    {
        [DispId(0)]
        object Value
        {
            // The result is unpacked from a VARIANT, so its boxed type is whatever the COM side
            // put there; callers should convert it rather than assume a type.
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Struct)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [param: In]
            [param: MarshalAs(UnmanagedType.Struct)]
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        /// <summary>
        /// There is only a getter, so a property's name cannot be changed through this interface
        /// and comes from the Add call that created it.
        /// </summary>
        [DispId(112)]
        string Name
        {
            [DispId(112)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }

    /// <summary>
    /// These values are sent to UserProperties.Add as plain integers, so they must stay equal to
    /// the numbers the COM side expects; renumbering one would create properties of a different
    /// type without any error on the managed side.
    /// </summary>
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Outlook.OlUserPropertyType")]
    public enum OlUserPropertyType
    {
        olText = 1,
        olNumber = 3,
        olDateTime = 5,
        olYesNo = 6,
        olDuration = 7,
        olKeywords = 11,
        olPercent = 12,
        olCurrency = 14,
        olFormula = 18,
        olCombination = 19,
    }

    /// <summary>
    /// The collection of an item's custom properties, reached through _MailItem.UserProperties.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [CompilerGenerated]
    [Guid("0006303D-0000-0000-C000-000000000046")]
    public interface UserProperties
    {
        [DispId(80)]
        int Count
        {
            [DispId(80)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(82)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Remove([In] int Index);

        /// <summary>
        /// Index is marshaled as a VARIANT, so any boxed value the COM side accepts can be passed
        /// here, whereas Remove takes only an int.
        /// </summary>
        [DispId(81)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        UserProperty Item([In] [MarshalAs(UnmanagedType.Struct)] object Index);

        /// <summary>
        /// Type goes across as its integer value. The two optional arguments may be omitted, and
        /// the runtime then sends them as missing so the COM side applies its own defaults.
        /// </summary>
        [DispId(102)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        UserProperty Add([In] [MarshalAs(UnmanagedType.BStr)] string Name, [In] OlUserPropertyType Type, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object AddToFolderFields, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object DisplayFormat);
    }

    /// <summary>
    /// Codes for the Type argument of Attachments.Add. That argument is declared object, so a value
    /// of this enum is boxed into a VARIANT and arrives as its integer.
    /// </summary>
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Outlook.OlAttachmentType")]
    public enum OlAttachmentType
    {
        olByValue = 1,
        olByReference = 4,
        olEmbeddeditem = 5,
        olOLE = 6,
    }

    /// <summary>
    /// One attachment of a mail item, obtained from Attachments.Item or returned by
    /// Attachments.Add.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [Guid("00063007-0000-0000-C000-000000000046")]
    [CompilerGenerated]
    public interface Attachment
    {
        [DispId(12289)]
        string DisplayName
        {
            [DispId(12289)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            [DispId(12289)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        /// <summary>
        /// Read-only here, unlike DisplayName, which can also be set.
        /// </summary>
        [DispId(14084)]
        string FileName
        {
            [DispId(14084)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// Path is passed through unchanged as a BSTR.
        /// </summary>
        [DispId(104)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SaveAsFile([In] [MarshalAs(UnmanagedType.BStr)] string Path);
    }

    [ComImport]
    [TypeIdentifier]
    [Guid("0006303C-0000-0000-C000-000000000046")]
    [CompilerGenerated]
    public interface Attachments
    {
        [DispId(80)]
        int Count
        {
            [DispId(80)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(81)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        Attachment Item([In] [MarshalAs(UnmanagedType.Struct)] object Index);

        /// <summary>
        /// Source is a VARIANT, so the caller chooses what kind of value to supply. Type, Position
        /// and DisplayName are optional and are sent as missing when left out.
        /// </summary>
        [DispId(101)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        Attachment Add([In] [MarshalAs(UnmanagedType.Struct)] object Source, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Type, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Position, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object DisplayName);

        /// <summary>
        /// Takes only an int index, not the VARIANT that Item accepts.
        /// </summary>
        [DispId(84)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Remove([In] int Index);
    }

    /// <summary>
    /// Codes for _NameSpace.GetDefaultFolder, which takes this enum directly, so each value crosses
    /// as its integer and must not be renumbered.
    /// </summary>
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Outlook.OlDefaultFolders")]
    public enum OlDefaultFolders
    {
        olFolderDeletedItems = 3,
        olFolderOutbox = 4,
        olFolderSentMail = 5,
        olFolderInbox = 6,
        olFolderCalendar = 9,
        olFolderContacts = 10,
        olFolderJournal = 11,
        olFolderNotes = 12,
        olFolderTasks = 13,
        olFolderDrafts = 16,
    }

    /// <summary>
    /// Selection reports what is currently selected in the explorer, and Display shows the
    /// explorer.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [Guid("00063003-0000-0000-C000-000000000046")]
    [CompilerGenerated]
    public interface _Explorer
    {
        [DispId(8706)]
        Selection Selection
        {
            [DispId(8706)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(8452)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Display();
    }

    /// <summary>
    /// Has the same Guid as _Explorer and declares nothing more, so the runtime treats both names
    /// as one COM interface. _Application.ActiveExplorer returns this name.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [CompilerGenerated]
    [Guid("00063003-0000-0000-C000-000000000046")]
    public interface Explorer : _Explorer
    {
    }

    /// <summary>
    /// The entry point of the chain: ActiveExplorer leads to the current selection and GetNamespace
    /// leads to folders.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [Guid("00063001-0000-0000-C000-000000000046")]
    [CompilerGenerated]
    public interface _Application
    {
        [DispId(273)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        Explorer ActiveExplorer();

        /// <summary>
        /// Type is passed unchanged as a BSTR, and the value the COM side accepts decides which
        /// namespace comes back.
        /// </summary>
        [DispId(272)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        NameSpace GetNamespace([In] [MarshalAs(UnmanagedType.BStr)] string Type);
    }

    /// <summary>
    /// The items selected in an explorer, with a Count and an indexed Item.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [Guid("00063087-0000-0000-C000-000000000046")]
    [CompilerGenerated]
    public interface Selection
    {
        [DispId(80)]
        int Count
        {
            [DispId(80)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// Returns a plain IDispatch object rather than a typed interface. Callers must cast it,
        /// for example to _MailItem, and should use a checked cast so that entries not implementing
        /// that interface are skipped instead of throwing.
        /// </summary>
        [DispId(81)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        object Item([In] [MarshalAs(UnmanagedType.Struct)] object Index);
    }

    /// <summary>
    /// The subfolders of a MAPIFolder, indexed like the other collections through a VARIANT.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [CompilerGenerated]
    [Guid("00063040-0000-0000-C000-000000000046")]
    public interface _Folders
    {
        [DispId(80)]
        int Count
        {
            [DispId(80)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(81)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        MAPIFolder Item([In] [MarshalAs(UnmanagedType.Struct)] object Index);

        /// <summary>
        /// Name is required. Type is optional and is sent as missing when omitted.
        /// </summary>
        [DispId(95)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        MAPIFolder Add([In] [MarshalAs(UnmanagedType.BStr)] string Name, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Type);
    }

    /// <summary>
    /// Uses the same pattern as Explorer: the same Guid as _Folders and no extra members, so it is
    /// the name MAPIFolder.Folders hands back.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [CompilerGenerated]
    [Guid("00063040-0000-0000-C000-000000000046")]
    public interface Folders : _Folders
    {
    }

    /// <summary>
    /// A folder that can be navigated down through Folders and up through Parent.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [Guid("00063006-0000-0000-C000-000000000046")]
    [CompilerGenerated]
    public interface MAPIFolder
    {
        /// <summary>
        /// Returned as untyped IDispatch, so callers must cast it to whatever interface they expect
        /// the parent to implement.
        /// </summary>
        [DispId(61441)]
        object Parent
        {
            [DispId(61441)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(8451)]
        Folders Folders
        {
            [DispId(8451)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(12544)]
        Items Items
        {
            [DispId(12544)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// Settable, so assigning it renames the folder on the COM side.
        /// </summary>
        [DispId(12289)]
        string Name
        {
            [DispId(12289)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            [DispId(12289)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
    }

    /// <summary>
    /// Declares no members, so code holding an Items reference can only pass it along or cast it,
    /// which queries the COM object for another interface.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [CompilerGenerated]
    [Guid("00063041-0000-0000-C000-000000000046")]
    public interface Items
    {
    }

    /// <summary>
    /// GetDefaultFolder maps an OlDefaultFolders code to a live folder.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [Guid("00063002-0000-0000-C000-000000000046")]
    [CompilerGenerated]
    public interface _NameSpace
    {
        [DispId(8459)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        MAPIFolder GetDefaultFolder([In] OlDefaultFolders FolderType);
    }

    /// <summary>
    /// Shares _NameSpace's Guid and adds nothing, so it is the same COM interface under the name
    /// that GetNamespace returns.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [CompilerGenerated]
    [Guid("00063002-0000-0000-C000-000000000046")]
    public interface NameSpace : _NameSpace
    {
    }

    /// <summary>
    /// A mail item. Its text properties are read and written as BSTRs, and Attachments and
    /// UserProperties open its sub-collections.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [CompilerGenerated]
    [Guid("00063034-0000-0000-C000-000000000046")]
    public interface _MailItem
    {
        [DispId(63509)]
        Attachments Attachments
        {
            [DispId(63509)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(55)]
        string Subject
        {
            [DispId(55)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            [DispId(55)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        /// <summary>
        /// Has no MarshalAs, so the default COM-interface bool marshaling applies: a VARIANT_BOOL
        /// across the boundary.
        /// </summary>
        [DispId(61468)]
        bool UnRead
        {
            [DispId(61468)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [param: In]
            [DispId(61468)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(63510)]
        UserProperties UserProperties
        {
            [DispId(63510)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// Returns the new item as untyped IDispatch, which the caller casts.
        /// </summary>
        [DispId(61490)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        object Copy();

        [DispId(61514)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Delete();

        /// <summary>
        /// DestFldr is passed as a COM interface pointer, and the moved item comes back as untyped
        /// IDispatch, which the caller casts.
        /// </summary>
        [DispId(61492)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        object Move([In] [MarshalAs(UnmanagedType.Interface)] MAPIFolder DestFldr);

        [DispId(61512)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Save();

        [DispId(62468)]
        string HTMLBody
        {
            [DispId(62468)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            [DispId(62468)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(3588)]
        string To
        {
            [DispId(3588)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            [DispId(3588)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(61557)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Send();
    }
}
