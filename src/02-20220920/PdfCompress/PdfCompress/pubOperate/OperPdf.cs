/*
 * Holds a public counter field and a static method whose body is empty.
 */
namespace PubOperate
{
    public class OperPdf
    {
        public int intResult = 0;
        public static void Pdf_compress(string taskType, string filesPath, string outPath, string iniPath, string pageRange, string fileExt, string filePwd)
        {
        }
    }
}
