/*
 * Counts pages for a batch of documents and prints the results, using the Aspose PDF, Words and
 * Slides libraries to open each file with its password. Entries are separated by '|', each a path
 * and a password split by a comma, and one number per processed entry is written, joined with '|'.
 * A -1 marks a missing file or one that failed outside the per-format handling. A 0 marks a
 * document the library refused to load, such as one with a wrong password, and unlisted extensions
 * keep a count of 1. The class also looks up a drive's volume serial number through WMI.
 */
using Aspose.Pdf.Facades;
using Aspose.Slides;
using Aspose.Words;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;

namespace PubOperate
{
    internal class GetFilePageCount
    {
        /// <summary>
        /// Enumerates Win32_LogicalDisk through WMI and keeps the VolumeSerialNumber of the disk
        /// whose Caption matches xx case-insensitively, so "c:" matches "C:"; the hex serial is
        /// returned as a decimal string.
        /// </summary>
        public static string Get_Disk_code(string xx)
        {
            string Str_Value = string.Empty;
            try
            {
                ManagementClass oDiskInfos = new ManagementClass("Win32_LogicalDisk");
                int TmpCount = 0;
                foreach (ManagementObject disk in oDiskInfos.GetInstances())
                {
                    if (((string)disk["Caption"]).ToUpper() == xx.ToUpper())
                    { Str_Value = (string)disk["VolumeSerialNumber"]; }
                    TmpCount++;
                }
            }
            catch (Exception e) { Str_Value = "12D85F3"; }
            // If the WMI query throws, a fixed hex string is used instead, so the conversion still
            // runs.
            return (Convert.ToInt32(Str_Value, 16)).ToString();
        }

        /// <summary>
        /// Given "a.pdf,|b.docx,secret", with a.pdf at 12 pages and b.docx at 3, it prints "12|3".
        /// An entry without a comma, such as "c.pdf", has fewer than two parts and adds nothing.
        /// Text after a second comma is ignored, and 1 is returned regardless of the counts.
        /// </summary>
        public static int GetFilePages(string filePath)
        {

            List<string> pageCount = new List<string>();
            foreach (var t in filePath.Split('|'))
            {
                //单个文件
                var file_info = t.Split(',');
                if (file_info.Length >= 2)
                {
                    var file = file_info[0];
                    var pass = file_info[1];
                    // This starting value of 1 is what gets reported for any extension the switch
                    // does not list.
                    int totalpage = 1;
                    try
                    {
                         // A missing file still reaches the FileStream constructor, which throws,
                         // so the outer catch reports -1.
                         if (!File.Exists(file))
                        {
                            totalpage = -1;
                        }
                        Stream stream = new FileStream(file, FileMode.Open, FileAccess.Read);
                        // The extension is lower-cased, so ".PDF" and ".pdf" take the same branch.
                        string Ext = Path.GetExtension(file).ToLower();
                        switch (Ext)
                        {
                            case ".pdf":
                            case ".caj":
                                PdfFileInfo pdfFileInfo = new PdfFileInfo();
                                pdfFileInfo.BindPdf(stream);
                                // Encrypted PDFs load inside their own try, so a wrong password
                                // yields 0; an unencrypted PDF that fails to load falls to the
                                // outer catch and yields -1.
                                if (pdfFileInfo.IsEncrypted)
                                {
                                    try
                                    {
                                        Aspose.Pdf.Document doc = new Aspose.Pdf.Document(stream, pass);
                                        totalpage = doc.Pages.Count;
                                        doc.FreeMemory();
                                        doc.Dispose();
                                    }
                                    catch
                                    {
                                        totalpage = 0;
                                    }

                                }
                                else
                                {
                                    Aspose.Pdf.Document doc = new Aspose.Pdf.Document(stream, pass);
                                    totalpage = doc.Pages.Count;
                                    doc.FreeMemory();
                                    doc.Dispose();
                                }
                                break;
                            case ".doc":
                            case ".docx":

                                try
                                {
                                    // Any Word load failure, whether a wrong password or a damaged
                                    // file, yields 0 rather than -1.
                                    Aspose.Words.LoadOptions loadOptions = new Aspose.Words.LoadOptions(pass);
                                    Aspose.Words.Document doc = new Aspose.Words.Document(stream, loadOptions);
                                    totalpage = doc.PageCount;
                                }
                                catch

                                {
                                    totalpage = 0;
                                }





                                break;
                            case ".ppt":
                            case ".pptx":
                                try
                                {
                                    Aspose.Slides.LoadOptions loadOptions = new Aspose.Slides.LoadOptions();
                                    // A password is set only when one was supplied, and the slide
                                    // count is reported as the page count.
                                    if (pass != string.Empty) { loadOptions.Password = pass; }

                                    Presentation pr = new Presentation(stream, loadOptions);
                                    totalpage = pr.Slides.Count;
                                    pr.Dispose();

                                }
                                catch
                                {
                                    totalpage = 0;
                                }
                                break;
                        }
                        stream.Close();
                        stream.Dispose();
                    }
                    catch
                    {
                        totalpage = -1;

                    }
                    pageCount.Add(totalpage.ToString());
                }

            }
            // Results come out in input order without a trailing newline, one per entry that
            // contained a comma.
            Console.Write(string.Join("|", pageCount));
            return 1;
        }
    }
}
