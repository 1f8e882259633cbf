// Stand-in for the Windows Installer automation object ("WindowsInstaller.Installer"), which
// exists only on Windows. It implements the interfaces of 002_MsiReader and hands the database
// work on to Debian's libmsi (libmsi.so.0). ExtractPatchXMLData is built from the patch's
// summary information, since no library extracts a patch's XML.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace WindowsInstallerStub
{
    [ProgId("WindowsInstaller.Installer")]
    public class Installer : WindowsInstaller.Installer
    {
        public WindowsInstaller.Database OpenDatabase(string DatabasePath, object OpenMode)
        {
            // Read-only, whatever the mode: the stand-in never writes a package.
            return new Database(LibMsi.Check(LibMsi.libmsi_database_new(DatabasePath, LibMsi.ReadOnly, null, out IntPtr error), error));
        }

        public string ExtractPatchXMLData(string PatchPath)
        {
            IntPtr database = LibMsi.Check(LibMsi.libmsi_database_new(PatchPath, LibMsi.ReadOnly, null, out IntPtr error), error);
            IntPtr summary = LibMsi.Check(LibMsi.libmsi_summary_info_new(database, 0, out error), error);
            string revision = Marshal.PtrToStringAnsi(LibMsi.Check(LibMsi.libmsi_summary_info_get_string(summary, LibMsi.RevisionNumber, out error), error));
            string template = Marshal.PtrToStringAnsi(LibMsi.Check(LibMsi.libmsi_summary_info_get_string(summary, LibMsi.Template, out error), error));
            LibMsi.g_object_unref(summary);
            LibMsi.g_object_unref(database);

            XNamespace ns = "http://www.microsoft.com/msi/patch_applicability.xsd";
            return new XElement(ns + "MsiPatch",
                new XAttribute("SchemaVersion", "1.0.0.0"),
                new XAttribute("PatchGUID", revision.Substring(0, revision.IndexOf('}') + 1)),
                template.Split(';').Select(code => new XElement(ns + "TargetProductCode", code))).ToString();
        }
    }

    public class Database : WindowsInstaller.Database
    {
        private readonly IntPtr _database;

        internal Database(IntPtr database)
        {
            _database = database;
        }

        public WindowsInstaller.View OpenView(string Sql)
        {
            return new View(LibMsi.Check(LibMsi.libmsi_query_new(_database, Sql, out IntPtr error), error));
        }
    }

    public class View : WindowsInstaller.View
    {
        private readonly IntPtr _query;

        internal View(IntPtr query)
        {
            _query = query;
        }

        /// <summary>
        /// The Params record is ignored and libmsi always gets a null record, so any ? markers in
        /// the query receive no values, unlike the Windows Installer View.Execute, which binds the
        /// record's fields to them.
        /// </summary>
        public void Execute(WindowsInstaller.Record Params = null)
        {
            LibMsi.libmsi_query_execute(_query, IntPtr.Zero, out IntPtr error);
            LibMsi.Check(IntPtr.Zero, error);
        }

        public WindowsInstaller.Record Fetch()
        {
            // libmsi answers NULL after the last row.
            IntPtr record = LibMsi.Check(LibMsi.libmsi_query_fetch(_query, out IntPtr error), error);
            return record == IntPtr.Zero ? null : new Record(record);
        }

        public void Close()
        {
            LibMsi.libmsi_query_close(_query, out IntPtr error);
            LibMsi.Check(IntPtr.Zero, error);
        }
    }

    public class Record : WindowsInstaller.Record
    {
        private readonly IntPtr _record;

        internal Record(IntPtr record)
        {
            _record = record;
        }

        public string this[int Field]
        {
            get
            {
                // A null field reads as an empty string, as it does from the real object.
                IntPtr text = LibMsi.libmsi_record_get_string(_record, (uint)Field);
                string value = Marshal.PtrToStringAnsi(text) ?? string.Empty;
                LibMsi.g_free(text);
                return value;
            }
            // Writing a field throws in this stub, unlike the Windows Installer Record, whose
            // string data can be set.
            set { throw new NotSupportedException(); }
        }

        public int get_IntegerData(int Field)
        {
            return LibMsi.libmsi_record_get_int(_record, (uint)Field);
        }

        public void set_IntegerData(int Field, int value)
        {
            // Setting integer data throws in this stub, while the Windows Installer Record stores
            // the value.
            throw new NotSupportedException();
        }
    }

    internal static class LibMsi
    {
        internal const uint ReadOnly = 1;
        internal const int Template = 7, RevisionNumber = 9;

        [DllImport("libmsi.so.0")]
        internal static extern IntPtr libmsi_database_new(string path, uint flags, string persist, out IntPtr error);

        [DllImport("libmsi.so.0")]
        internal static extern IntPtr libmsi_query_new(IntPtr database, string query, out IntPtr error);

        [DllImport("libmsi.so.0")]
        internal static extern bool libmsi_query_execute(IntPtr query, IntPtr record, out IntPtr error);

        [DllImport("libmsi.so.0")]
        internal static extern IntPtr libmsi_query_fetch(IntPtr query, out IntPtr error);

        [DllImport("libmsi.so.0")]
        internal static extern bool libmsi_query_close(IntPtr query, out IntPtr error);

        [DllImport("libmsi.so.0")]
        internal static extern IntPtr libmsi_record_get_string(IntPtr record, uint field);

        [DllImport("libmsi.so.0")]
        internal static extern int libmsi_record_get_int(IntPtr record, uint field);

        [DllImport("libmsi.so.0")]
        internal static extern IntPtr libmsi_summary_info_new(IntPtr database, uint updateCount, out IntPtr error);

        [DllImport("libmsi.so.0")]
        internal static extern IntPtr libmsi_summary_info_get_string(IntPtr summary, int property, out IntPtr error);

        [DllImport("libgobject-2.0.so.0")]
        internal static extern void g_object_unref(IntPtr instance);

        [DllImport("libglib-2.0.so.0")]
        internal static extern void g_free(IntPtr memory);

        [DllImport("libglib-2.0.so.0")]
        internal static extern void g_error_free(IntPtr error);

        /// <summary>
        /// Returns the result when libmsi set no error; else throws the error's message as a
        /// COMException, as the real object does.
        /// </summary>
        internal static IntPtr Check(IntPtr result, IntPtr error)
        {
            if (error == IntPtr.Zero)
                return result;
            // A GError holds its domain and code (4 bytes each), then its message.
            string message = Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(error, 8));
            g_error_free(error);
            throw new COMException(message);
        }
    }
}
