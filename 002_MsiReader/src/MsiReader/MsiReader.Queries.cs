/*
 * Runs SQL against the package at MsiFilePath through the Windows Installer automation interfaces.
 * The queries read one property by name, build the table list with column names, and fill a
 * table's rows as strings. All of them go through FetchRecords, which opens the database again on
 * every enumeration and closes the view when enumeration ends.
 */
using System.Collections.Generic;
using WindowsInstaller;

namespace MsiReader
{
    public partial class MsiReader
    {
        private string QueryMSIFile(string propertyName)
        {
            // The interfaces make no parameter record, so the row is picked here rather than in
            // the SQL.
            foreach (Record record in FetchRecords("SELECT `Property`, `Value` FROM `Property`"))
            {
                // Record fields are numbered from 1, so field 1 is Property and field 2 is Value;
                // the first exact, case-sensitive match wins, and no match gives an empty string.
                if (record[1] == propertyName)
                    return record[2];
            }
            return string.Empty;
        }

        private void GetAllMSITables()
        {
            foreach (Record record in FetchRecords("SELECT `Name` FROM `_Tables`"))
            {
                _tables[record[1]] = new Table { Name = record[1] };
            }
            // Ordered by Number, so each table's columns are appended in their order.
            foreach (Record record in FetchRecords("SELECT `Table`, `Name` FROM `_Columns` ORDER BY `Number`"))
            {
                // A column whose table is not listed in _Tables makes this indexer throw
                // KeyNotFoundException.
                _tables[record[1]].Columns.Add(record[2]);
            }
        }

        private Table GetAllMSIValueFromTable(Table table)
        {
            // Rows are replaced, not appended, so reading the same table twice gives the same
            // rows.
            table.Rows = new List<string[]>();
            foreach (Record record in FetchRecords("SELECT * FROM `" + table.Name + "`"))
            {
                string[] row = new string[table.Columns.Count];
                for (int field = 0; field < row.Length; field++)
                    row[field] = record[field + 1];
                table.Rows.Add(row);
            }
            return table;
        }

        private IEnumerable<Record> FetchRecords(string sql)
        {
            View view = installer.OpenDatabase(MsiFilePath, 0).OpenView(sql);
            view.Execute();
            try
            {
                Record record;
                // The finally runs when a foreach over this ends or is left early, as by the
                // return in QueryMSIFile, so the view is closed either way.
                while ((record = view.Fetch()) != null)
                    yield return record;
            }
            finally
            {
                view.Close();
            }
        }
    }
}
