using OfficeOpenXml;
using QuaviNia.XTime.Common.Helper;

namespace QuaviNia.XTime.Shop.Infrastructure;

/// <summary>
/// Writes lists as xlsx workbooks (EPPlus 4, LGPL).
/// </summary>
public static class EPPlusHelper
{
    /// <summary>
    /// One sheet: the header rows' titles, then a row per item with the value of each column's Field property (an
    /// unknown field leaves its cells empty). A protected sheet can't be edited.
    /// </summary>
    public static byte[] Export<T>(List<T> list, ExportColumnCollective columns, string sheetName, bool isProtected)
    {
        using var package = new ExcelPackage();
        var sheet = package.Workbook.Worksheets.Add(sheetName);
        var row = 1;
        foreach (var header in columns.HeaderExportColumnList)
        {
            for (var column = 0; column < header.Count; column++)
            {
                sheet.Cells[row, column + 1].Value = header[column].Title;
            }
            row++;
        }

        var properties = columns.ExportColumnList.Select(x => typeof(T).GetProperty(x.Field)).ToList();
        foreach (var item in list)
        {
            for (var column = 0; column < properties.Count; column++)
            {
                sheet.Cells[row, column + 1].Value = properties[column]?.GetValue(item);
            }
            row++;
        }

        sheet.Protection.IsProtected = isProtected;
        return package.GetAsByteArray();
    }
}
