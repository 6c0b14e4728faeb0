namespace QuaviNia.XTime.Common.Helper;

/// <summary>
/// A column of an export: the property it shows (Field) or the header text over it (Title).
/// </summary>
public class ExportColumn
{
    public string Field { get; set; }

    public string Title { get; set; }
}

/// <summary>
/// The columns of an export: one field per column, and the header rows' titles in the same order.
/// </summary>
public class ExportColumnCollective
{
    public List<ExportColumn> ExportColumnList { get; set; }

    public List<List<ExportColumn>> HeaderExportColumnList { get; set; }
}
