using System.Collections.Generic;

namespace MsiReader
{
    /// <summary>
    /// One table of a package: its name, its column names in order, and its rows, each row one
    /// string per column.
    /// </summary>
    public class Table
    {
        public string Name { get; set; }

        public List<string> Columns { get; set; } = new List<string>();

        public List<string[]> Rows { get; set; } = new List<string[]>();
    }
}
