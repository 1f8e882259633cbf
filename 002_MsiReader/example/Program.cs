/*
 * Prints the product facts of the package named by the first argument, then the value of each
 * further argument read as a property name, then the whole Property table. When the second
 * argument ends in .msp, it is taken as the patch path, set before any read, and skipped by the
 * property loop, and the patch's XML is printed last.
 */
using System;

// Usage: Example.exe PACKAGE.msi [PATCH.msp] [PROPERTY ...]
static class Program
{
    static void Main(string[] args)
    {
        MsiReader.MsiReader reader = new MsiReader.MsiReader(args[0]);
        int next = 1;
        if (args.Length > 1 && args[1].EndsWith(".msp", StringComparison.OrdinalIgnoreCase))
            reader.MspFilePath = args[next++];

        Console.WriteLine("ProductCode: " + reader.GetProductCode());
        Console.WriteLine("ProductName: " + reader.GetProductName());
        Console.WriteLine("Manufacturer: " + reader.GetManufacturer());
        Console.WriteLine("ProductVersion: " + reader.GetProductVersion());
        Console.WriteLine("UpgradeCode: " + reader.GetUpgradeCode());
        for (; next < args.Length; next++)
            Console.WriteLine(args[next] + ": " + reader.GetPersonnalizeMSIProperty(args[next]));

        MsiReader.Table properties = reader.GetAllMSIProperties();
        Console.WriteLine();
        Console.WriteLine(properties.Name + ": " + string.Join(", ", properties.Columns));
        foreach (string[] row in properties.Rows)
            Console.WriteLine("  " + string.Join(" = ", row));

        if (reader.MspFilePath != null)
        {
            Console.WriteLine();
            Console.WriteLine(reader.GetXMLDataFromMSPFile());
        }
    }
}
