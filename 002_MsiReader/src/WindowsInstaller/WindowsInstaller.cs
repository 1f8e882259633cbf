/*
 * Declares late-bound IDispatch COM interfaces for the Windows Installer automation objects, so
 * each call is dispatched by the DispId on its member. Installer.OpenDatabase returns a Database,
 * whose OpenView takes a SQL string and returns a View. Execute runs the view, Fetch returns one
 * Record per call, and Close ends the view. Installer.ExtractPatchXMLData reads a patch by path
 * and returns its XML as a string.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;

namespace WindowsInstaller { 

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("000C1090-0000-0000-C000-000000000046")]
    public interface Installer {
        
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        Database OpenDatabase([In, MarshalAs(UnmanagedType.BStr)] string DatabasePath, [In, MarshalAs(UnmanagedType.Struct)] object OpenMode);
        
        [DispId(57)]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string ExtractPatchXMLData([In, MarshalAs(UnmanagedType.BStr)] string PatchPath);
    }

    [ComImport, Guid("000C109D-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Database
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(3)]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        View OpenView([In, MarshalAs(UnmanagedType.BStr)] string Sql);
    }

    [ComImport, Guid("000C109C-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface View {

        [DispId(1)]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        void Execute([In, MarshalAs(UnmanagedType.Interface)] Record Params = null);

        [DispId(2)]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Record Fetch();

        [DispId(4)]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        void Close();
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("000C1093-0000-0000-C000-000000000046")]
    public interface Record {

        /// <summary>
        /// Reading and writing both go through DispId 1, and IndexerName lets C# reach StringData
        /// as record[field].
        /// </summary>
        [IndexerName("StringData")]
        string this[[In] int Field] { [MethodImpl(MethodImplOptions.PreserveSig), DispId(1)][return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.PreserveSig), DispId(1)][param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// IntegerData takes a field argument, so it is spelled as SpecialName get and set methods
        /// that share DispId 2 instead of as a C# property.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig), DispId(2), SpecialName]
        int get_IntegerData([In] int Field);
        
        [SpecialName, MethodImpl(MethodImplOptions.PreserveSig), DispId(2)]
        void set_IntegerData([In] int Field, [In] int value);
    }
}
