namespace geometry.ieexport;

/// <summary>
/// One item of the data set, as the export writes it out.
/// </summary>
internal interface IExportItem
{
    string Line { get; }
}
