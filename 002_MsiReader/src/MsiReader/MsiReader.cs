/*
 * Reads product information from a Windows Installer package, and XML data from a patch, through
 * the installer COM object that each constructor creates. The product getters each pass a fixed
 * property name to QueryMSIFile. GetAllMSIProperties calls GetAllMSITables to fill the table cache
 * when no Property entry is cached yet, then reads that table. Setting MsiFilePath empties the
 * cache, so tables from an earlier package are not reused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WindowsInstaller;

using System.Diagnostics;


namespace MsiReader
{
    public partial class MsiReader
    {
 
        private WindowsInstaller.Installer installer;

        private string _msiFilePath;

        private SortedDictionary<string, Table> _tables = new SortedDictionary<string, Table>();

        public MsiReader()
        {
            // CreateObject resolves the ProgID at run time, so construction throws if Windows
            // Installer automation cannot be created on the machine.
            installer = (WindowsInstaller.Installer)Microsoft.VisualBasic.Interaction.CreateObject("WindowsInstaller.Installer");
        }

        public MsiReader(string MSIFilePath)
        {
            this.MsiFilePath = MSIFilePath;
 
            installer = (WindowsInstaller.Installer)Microsoft.VisualBasic.Interaction.CreateObject("WindowsInstaller.Installer");
        }

        public string MsiFilePath
        {
            get
            {
                return _msiFilePath;
            }
            set
            {
                // Clearing comes before the new path is stored, so the cache never holds tables
                // for a different file than MsiFilePath. Any assignment drops the cache, even one
                // with the same path.
                _tables.Clear();
                _msiFilePath = value;
            }
        }

        public string MspFilePath
        {
            get;
            set;
        }
        
        public String GetProductCode()
        {
            return QueryMSIFile("ProductCode");
        }

        public string GetProductName()
        {
            return QueryMSIFile("ProductName");
        }

        public string GetManufacturer()
        {
            return  QueryMSIFile("Manufacturer");
        }

        public string GetProductVersion()
        {
            return QueryMSIFile("ProductVersion");
        }
       
        public string GetUpgradeCode()
        {
            return QueryMSIFile("UpgradeCode");
        }

        public string GetPersonnalizeMSIProperty(string propertyName)
        {
            return QueryMSIFile(propertyName);
        }

        public Table GetAllMSIProperties()
        {
            // Only a missing Property key triggers the load. If GetAllMSITables does not add that
            // key, the indexer on the next line throws KeyNotFoundException.
            if (!_tables.ContainsKey("Property"))
                GetAllMSITables();
 
            return GetAllMSIValueFromTable(_tables["Property"]);
        }

        public string GetXMLDataFromMSPFile()
        {
            string XMLData = string.Empty;
            // A missing or null patch path returns an empty string without calling the installer.
            // An extraction error is only written to debug output and also returns an empty
            // string.
            if (File.Exists(this.MspFilePath))
            {
                try
                {
                    XMLData = installer.ExtractPatchXMLData(MspFilePath);
                }
                catch (Exception e)
                {
                    Debug.WriteLine("******************* GetXMLDataFromMSPFile => " + e.Message);
                }
 
            }
            return XMLData;
        }
    }
}
