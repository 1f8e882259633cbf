/*
 * Tests MsiReader against real packages built once for the test class. The Packages fixture runs
 * wixl twice on demo.wxs with different Version values and msibuild once for a patch, all in a
 * fresh temporary folder that Dispose deletes. Each test makes its own reader over those files and
 * checks the product facts, single properties, the Property table, the patch XML and switching to
 * another package.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// Builds the test input as a user would: two packages with wixl from demo.wxs, a patch with msibuild.
public class Packages : IDisposable
{
    public const string ProductCode = "{8E1A5C2B-3F4D-4A6E-9B7C-1D2E3F4A5B6C}";
    public const string PatchGuid = "{5D6E7F80-9102-4A3B-B5C6-D7E8F90A1B23}";
    /// <summary>
    /// A random name under the temp path keeps separate runs from sharing a folder.
    /// </summary>
    public readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public Packages()
    {
        Directory.CreateDirectory(Folder);
        string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "demo.wxs");
        Run("wixl", "-D Version=1.2.3 -o " + Msi + " " + source);
        Run("wixl", "-D Version=2.0.0 -o " + OtherMsi + " " + source);
        // The product code and patch GUID given here are the values that the patch XML test
        // expects back.
        Run("msibuild", Msp + " -s \"Demo patch\" \"Demo Works\" \"" + ProductCode + "\" \"" + PatchGuid + "\"");
    }

    public string Msi { get { return Path.Combine(Folder, "demo.msi"); } }
    public string OtherMsi { get { return Path.Combine(Folder, "other.msi"); } }
    public string Msp { get { return Path.Combine(Folder, "demo.msp"); } }

    static void Run(string program, string arguments)
    {
        // With UseShellExecute off, the tool runs directly and its exit code can be read; a
        // nonzero code fails the fixture and so every test in the class.
        using (Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false }))
        {
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
        }
    }

    public void Dispose()
    {
        // The recursive delete removes the built packages and the patch along with the folder.
        Directory.Delete(Folder, true);
    }
}

public class MsiReaderTests : IClassFixture<Packages>
{
    readonly Packages packages;

    public MsiReaderTests(Packages packages)
    {
        this.packages = packages;
    }

    [Fact]
    public void ReadsTheProductFacts()
    {
        MsiReader.MsiReader reader = new MsiReader.MsiReader(packages.Msi);

        Assert.Equal(Packages.ProductCode, reader.GetProductCode());
        Assert.Equal("Demo Reader", reader.GetProductName());
        Assert.Equal("Demo Works", reader.GetManufacturer());
        Assert.Equal("1.2.3", reader.GetProductVersion());
        Assert.Equal("{2B3C4D5E-6F70-4812-93A4-B5C6D7E8F901}", reader.GetUpgradeCode());
    }

    [Fact]
    public void ReadsAnyPropertyAndEmptyForOneThePackageLacks()
    {
        MsiReader.MsiReader reader = new MsiReader.MsiReader(packages.Msi);

        Assert.Equal("Hello", reader.GetPersonnalizeMSIProperty("GREETING"));
        // A property the package lacks reads as an empty string, not as null or an exception.
        Assert.Equal(string.Empty, reader.GetPersonnalizeMSIProperty("NOT_THERE"));
    }

    [Fact]
    public void ReadsThePropertyTableTheSameEachTime()
    {
        MsiReader.MsiReader reader = new MsiReader.MsiReader(packages.Msi);

        MsiReader.Table first = reader.GetAllMSIProperties();
        // The count is taken before the second call, so rows piling up across calls would be
        // caught; 7 is the number of Property rows the built package has.
        int rows = first.Rows.Count;
        MsiReader.Table table = reader.GetAllMSIProperties();

        Assert.Equal("Property", table.Name);
        Assert.Equal(new[] { "Property", "Value" }, table.Columns);
        Assert.Equal(7, rows);
        Assert.Equal(rows, table.Rows.Count);
        Assert.Contains(table.Rows, row => row.SequenceEqual(new[] { "GREETING", "Hello" }));
        Assert.Contains(table.Rows, row => row.SequenceEqual(new[] { "ProductCode", Packages.ProductCode }));
    }

    [Fact]
    public void ReadsThePatchXmlAndEmptyForAPathToNoFile()
    {
        MsiReader.MsiReader reader = new MsiReader.MsiReader(packages.Msi) { MspFilePath = packages.Msp };

        string xml = reader.GetXMLDataFromMSPFile();
        // A path to no file gives an empty string rather than an exception.
        reader.MspFilePath = Path.Combine(packages.Folder, "none.msp");

        Assert.Contains("PatchGUID=\"" + Packages.PatchGuid + "\"", xml);
        Assert.Contains("<TargetProductCode>" + Packages.ProductCode + "</TargetProductCode>", xml);
        Assert.Equal(string.Empty, reader.GetXMLDataFromMSPFile());
    }

    [Fact]
    public void AnotherPackageIsReadOnceItsPathIsSet()
    {
        MsiReader.MsiReader reader = new MsiReader.MsiReader(packages.Msi);
        // The first package is read before the switch, so values read from it must not be reused
        // once MsiFilePath changes.
        reader.GetAllMSIProperties();

        reader.MsiFilePath = packages.OtherMsi;

        Assert.Equal("2.0.0", reader.GetProductVersion());
        Assert.Contains(reader.GetAllMSIProperties().Rows, row => row.SequenceEqual(new[] { "ProductVersion", "2.0.0" }));
    }
}
