/*
 * Runs as a command-line tool whose operation depends on the argument count. More than four
 * arguments compress a PDF. Two arguments convert between old and new Word or PowerPoint formats.
 * One argument prints page counts. Three arguments re-encode an image as JPEG at a given quality,
 * and four resize an image. Each document operation first calls License so the Aspose libraries
 * have the license file beside the executable applied before any document opens. Results and
 * errors mostly go to standard output as plain text, such as a page count or "-1", and Main
 * returns 0 except in the page-count path.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Image = System.Drawing.Image;

namespace PdfCompress
{
    class Program
    {
        /// <summary>
        /// The count checks run in order, so the more-than-four branch is tested before the exact
        /// counts of two, one, three and four; zero arguments exits with 0 and prints nothing.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length <= 0)
            {
                return 0;
            }
            // Positional order is task id, source path, source password, output password, output
            // path, image quality and watermark flag; indexes 5 and 6 are read, so seven values
            // must be given, and the integer fields go through int.Parse, which throws on
            // non-numeric text.
            if (args.Length > 4)
            {

                /// <summary>
                /// 压缩
                /// </summary>
                /// <param name="TaskId">任务ID</param>
                /// <param name="filesPath">原文件路径</param>
                /// <param name="filePwd">原文件密码 read</param>
                /// <param name="outFilePwd">压缩后文件密码 write  DestFile_Pwd</param>
                /// <param name="outPath">输出文件</param>
                /// <param name="imageQuality">默认10，范围1-100</param>
                /// <param name="watermark">1:清水印0:不清水印</param>
                int TaskId = int.Parse(args[0]);
                string filesPath = args[1];   //被压缩文件路径名称
                string outPath = args[4];   //压缩后文件 路径名称
                string filePwd = args[2];   //被压缩文件 的密码
                string outFilePwd = args[3];   //压缩后文件 的密码
                int imageQuality = int.Parse(args[5]);
                int watermark = int.Parse(args[6]);
                Pdf_compress(TaskId, filesPath, filePwd, outFilePwd, outPath, imageQuality, watermark);
            }
            else if (args.Length == 2)
            {
                var sourceFile = args[0];
                var outFile = args[1];
                // Source path then destination path; the conversion direction comes only from the
                // source file's extension.
                DocToDocx(sourceFile, outFile);
            }
            else
            { if (args.Length == 1)
                {
                    
                    // The single argument is a '|'-separated list of "path,password" entries;
                    // counts are written to the console, and the method's return value becomes the
                    // process exit code.
                    return GetFilePages(args[0]);
                }
                
                if (args.Length == 3)///清晰度压缩
                {
                    // Input image, output file, then the JPEG quality value handed straight to the
                    // encoder.
                    VaryQualityLevel(args[0], args[1], int.Parse(args[2]));
                }
                else if (args.Length == 4)///尺寸压缩
                {
                    // Input image, output file, then the target width and height in pixels.
                    ChangeSize(args[0], args[1], int.Parse(args[2]), int.Parse(args[3]));
                }
                else
                {
                    Console.Write("-1");
                }
            }

            return 0;
        }
        /// <summary>
        /// 获取指定格式的图像编码器
        /// </summary>
        /// <param name="format">图像格式</param>

        public static ImageCodecInfo GetEncoder(ImageFormat format)
        {

            // Scans the installed codec list and returns the first entry whose FormatID equals the
            // format's GUID, or null when nothing matches.
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();

            foreach (ImageCodecInfo codec in codecs)
            {


                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }
        /// <summary>
        /// Re-encodes an image as JPEG with a single Quality parameter, so quality 30 gives a
        /// smaller, lossier file than 90; the output is JPEG whatever extension strOutFile carries,
        /// and any failure prints the exception message instead of throwing.
        /// </summary>
        public static void VaryQualityLevel(string strInfile, string strOutFile, int value)
        {
            try
            {
                Bitmap bmp = new Bitmap(strInfile);
                ImageCodecInfo jpgInfo = GetEncoder(ImageFormat.Jpeg);


                EncoderParameters myEncoderParameters = new EncoderParameters(1);

                // GDI+ reads the JPEG Quality parameter on a 0 to 100 scale.
                EncoderParameter myEncoderParameter = new EncoderParameter(Encoder.Quality, value);

                myEncoderParameters.Param[0] = myEncoderParameter;
                bmp.Save(strOutFile, jpgInfo, myEncoderParameters);


            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// 尺寸压缩
        /// </summary>
        /// <param name="strInfile"></param>
        /// <param name="strOutFile"></param>
        /// <param name="nWidth">宽度</param>
        /// <param name="nHeight">高度</param>
        public static void ChangeSize(string strInfile, string strOutFile, int nWidth, int nHeight)
        {
            try
            {
                // Scales the whole image to exactly nWidth by nHeight with no regard for aspect
                // ratio, so a 400x200 source resized to 100x100 comes out squashed horizontally;
                // the save format is not taken from strOutFile's extension, and failures print the
                // exception message.
                Bitmap bmp = new Bitmap(new Bitmap(strInfile), nWidth, nHeight);
                bmp.Save(strOutFile);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// 设置许可
        /// </summary>
        /// <param name="strLicFile"></param>
        public static void License(string strLicFile = "")
        {
            try
            {
                // One license file, PdfCompress.lib in the executable's folder, is applied in turn
                // to the PDF, Words and Slides libraries.
                string strCurPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PdfCompress.lib");
                Aspose.Pdf.License license = new Aspose.Pdf.License();
                license.SetLicense(strCurPath);
                Aspose.Words.License licenseOfDoc = new Aspose.Words.License();
                licenseOfDoc.SetLicense(strCurPath);
                Aspose.Slides.License licenseOfPpt = new Aspose.Slides.License();
                licenseOfPpt.SetLicense(strCurPath);
            }
            catch (Exception ex)
            {
                // Any licensing error is swallowed, so callers carry on whether or not the license
                // was set.
                var msg = ex.Message;
            }
        }

        /// <summary>
        /// 获取文件页数
        /// </summary>
        /// <param name="filePath">文件列表</param>
        /// 
        public static int GetFilePages(string filePath)
        {
            // The license is set before the page-count helper opens any document.
            License();
            return PubOperate.GetFilePageCount.GetFilePages(filePath);

        }
        /// <summary>
        /// Copies each page of the source PDF into a new document, runs resource optimization with
        /// image recompression at imageQuality, saves to outPath and prints the source page count.
        /// If the source cannot be opened, such as a bad path or password, it returns with no
        /// output; any later failure prints "-1".
        /// </summary>
        public static void Pdf_compress(int TaskId, string filesPath, string filePwd, string outFilePwd, string outPath, int imageQuality, int watermark)
        {
            License();
            try
            {
                Aspose.Pdf.Document sourceFile;

                try
                {
                    sourceFile = new Aspose.Pdf.Document(filesPath, string.IsNullOrEmpty(filePwd) ? "" : filePwd);
                }
                catch
                {
                    // An open failure ends here without printing, unlike later failures, which
                    // print -1.
                    return;
                }

                Aspose.Pdf.Document outfile = new Aspose.Pdf.Document();

                int count = sourceFile.Pages.Count;
                // Aspose.Pdf page collections are 1-based, so the loop runs from 1 to count
                // inclusive.
                for (int i = 1; i <= count; i++)
                {
                    try
                    {
                        // A page that throws while being added is skipped, so the saved file can
                        // hold fewer pages than the count printed at the end.
                        outfile.Pages.Add(sourceFile.Pages[i]);
                    }
                    catch { }
                }

                // Links identical streams, drops unreferenced objects and streams, reuses repeated
                // page content and keeps fonts embedded, then recompresses images at the quality
                // given on the command line.
                var opts = new Aspose.Pdf.Optimization.OptimizationOptions();
                opts.LinkDuplcateStreams = true;
                opts.RemoveUnusedObjects = true;
                opts.RemoveUnusedStreams = true;
                opts.AllowReusePageContent = true;
                opts.UnembedFonts = false;
                opts.ImageCompressionOptions.CompressImages = true;
                opts.ImageCompressionOptions.ImageQuality = imageQuality;
                //压缩前和压缩后的文件大小之比越大
                outfile.OptimizeResources(opts);


                outfile.Save(outPath);
                outfile.FreeMemory();
                outfile.Dispose();


                Console.Write(count.ToString());
            }
            catch
            {
                Console.Write("-1");
            }
        }
        /// <summary>
        /// Converts in the direction set by the source extension: .doc to DOCX, .ppt to PPTX, .docx
        /// to DOC and .pptx to PPT. Extensions match only in all-lowercase or all-uppercase form,
        /// so a name ending in ".Doc" matches no branch, and nothing is written or printed.
        /// </summary>
        public static void DocToDocx(string infile, string outfile)
        {
            License();
            string ext = Path.GetExtension(infile);
            if (ext == ".doc")
            {
                // Loading sits outside the try, so an unreadable source throws out of this method;
                // only a failed DOCX save falls back to the macro-enabled DOCM format.
                Aspose.Words.Document doc = new Aspose.Words.Document(infile);
                try
                {
                    doc.Save(outfile, Aspose.Words.SaveFormat.Docx);
                }
                catch
                {
                    doc.Save(outfile, Aspose.Words.SaveFormat.Docm);
                }
            }
            else if (ext == ".DOC")
            {
                Aspose.Words.Document doc = new Aspose.Words.Document(infile);
                try
                {
                    doc.Save(outfile, Aspose.Words.SaveFormat.Docx);
                }
                catch
                {
                    doc.Save(outfile, Aspose.Words.SaveFormat.Docm);
                }
            }
            else if (ext == ".ppt")
            {
                // The slide branches follow the same pattern: a failed PPTX save retries as PPTM.
                Aspose.Slides.Presentation slides = new Aspose.Slides.Presentation(infile);
                try
                {
                    slides.Save(outfile, Aspose.Slides.Export.SaveFormat.Pptx);
                }
                catch
                {
                    slides.Save(outfile, Aspose.Slides.Export.SaveFormat.Pptm);
                }
            }
            else if (ext == ".PPT")
            {
                Aspose.Slides.Presentation slides = new Aspose.Slides.Presentation(infile);
                try
                {
                    slides.Save(outfile, Aspose.Slides.Export.SaveFormat.Pptx);
                }
                catch
                {
                    slides.Save(outfile, Aspose.Slides.Export.SaveFormat.Pptm);
                }
            }
            else if (ext == ".docx")
            {
                try
                {
                    Aspose.Words.Document doc = new Aspose.Words.Document(infile);

                    // In the new-to-old direction, both loading and saving sit inside the try, and
                    // any failure prints -1 with no fallback format.
                    doc.Save(outfile, Aspose.Words.SaveFormat.Doc);
                }
                catch
                {
                    Console.Write("-1");
                }
            }
            else if (ext == ".DOCX")
            {
                try
                {
                    Aspose.Words.Document doc = new Aspose.Words.Document(infile);

                    doc.Save(outfile, Aspose.Words.SaveFormat.Doc);
                }
                catch
                {
                    Console.Write("-1");
                }
            }
            else if (ext == ".pptx")
            {
                try
                {
                    Aspose.Slides.Presentation slides = new Aspose.Slides.Presentation(infile);
                    slides.Save(outfile, Aspose.Slides.Export.SaveFormat.Ppt);
                }
                catch
                {
                    Console.Write("-1");
                }
            }
            else if (ext == ".PPTX")
            {
                try
                {
                    Aspose.Slides.Presentation slides = new Aspose.Slides.Presentation(infile);
                    slides.Save(outfile, Aspose.Slides.Export.SaveFormat.Ppt);
                }
                catch
                {
                    Console.Write("-1");
                }
            }
        }
    }
}
