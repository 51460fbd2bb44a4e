namespace VALRABEX.Common.License
{
    /// <summary>
    /// The features a licence can grant; a licence file names them by these names.
    /// </summary>
    public enum ProductFeature
    {
        email_archiving,
        mailmerge,
        ArchiveFile,
        CreateElements,
        ArchiveOptions,
        Connector_Excel
    }
}
