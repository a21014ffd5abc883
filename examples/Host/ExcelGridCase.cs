using System.IO;
using Aras.Client.Controls;

namespace Host
{
    static partial class Program
    {
        /// <summary>`excelgrid sheet.xml`: an ExcelGrid as the page creates it, loaded with InitXML; every event printed,
        /// then the items read back with GetXml.</summary>
        static void ExcelGrid(string[] args)
        {
            string xml = File.ReadAllText(args.Length > 0 ? args[0] : "data/sheet.xml");
            ExcelGrid sheet = new ExcelGrid();
            PrintGridContainerEvents(sheet);
            Show(sheet, () =>
            {
                sheet.InitXML(xml);
                Print("rows", sheet.GetRowCount(), "columns", sheet.GetColumnCount());
                Print("GetXml", sheet.GetXml());
            });
        }
    }
}
