/*
 * Declares a platform service that writes PDF bytes under a file name; SaveReturn and
 * SaveCompanyDocs also return a string.
 */
namespace ZALTALIA.Core
{
    public interface ISaveAndLoad
    {
        void Save(string PDFFileName, byte[] PDFByteArray);

        string SaveReturn(string PDFFileName, byte[] PDFByteArray);

        string SaveCompanyDocs(string PDFFileName, byte[] PDFByteArray);

        void SaveC247GDPR(string PDFFileName, byte[] PDFByteArray);
    }
}
