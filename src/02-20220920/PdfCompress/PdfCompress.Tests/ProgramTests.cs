/*
 * Builds input files in a temporary folder, runs the compiled PdfCompress.dll through the dotnet
 * host, and checks its exit code, its printed output and the files it writes. The Jpeg, Pdf and
 * Office helpers make every input: noisy JPEGs, PDFs with one image object per page (optionally
 * encrypted), and Word or PowerPoint files converted by LibreOffice. The tests cover page counting
 * over a bar-separated list, old and new Office conversion, JPEG quality, resizing, PDF image
 * compression and INI settings.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PubOperate;
using Xunit;

namespace PdfCompress.Tests
{
    /// <summary>
    /// Runs the built program with the arguments that the task service gives it, on files made here.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a folder of its own and no
        /// test sees another's files.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("pdfcompress-").FullName;

        public void Dispose()
        {
            // The recursive delete also removes the LibreOffice profile that Office creates inside
            // the folder.
            Directory.Delete(dir, true);
        }

        private string At(string name) => Path.Combine(dir, name);

        /// <summary>
        /// Runs a program and returns its exit code and what it printed.
        /// </summary>
        private static (int Code, string Output) Start(string program, params string[] args)
        {
            // Only standard output is captured, because the tests compare what the program prints;
            // standard error still reaches the test console.
            var start = new ProcessStartInfo(program) { RedirectStandardOutput = true };
            foreach (string arg in args)
            {
                // ArgumentList passes each entry as one argument, so commas and bars in the joined
                // list reach the program unsplit.
                start.ArgumentList.Add(arg);
            }
            using Process process = Process.Start(start);
            // Reading to the end before waiting keeps the child from blocking on a full output
            // pipe.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }

        private static (int Code, string Output) Run(params string[] args) => Start("dotnet", args.Prepend(Path.Combine(AppContext.BaseDirectory, "PdfCompress.dll")).ToArray());

        /// <summary>
        /// A noisy 400 x 300 photo, saved as a JPEG of high quality.
        /// </summary>
        private string Jpeg(string name)
        {
            // The fixed seed gives the same pixels on every run, and the random blue channel keeps
            // the JPEG large enough that re-encoding at quality 20 shrinks it.
            var random = new Random(1);
            using var bitmap = new Bitmap(400, 300);
            for (int x = 0; x < 400; x++)
            {
                for (int y = 0; y < 300; y++)
                {
                    // Red and green ramp across the image, for example x = 200 gives 200 * 255 /
                    // 400 = 127.
                    bitmap.SetPixel(x, y, Color.FromArgb(x * 255 / 400, y * 255 / 300, random.Next(256)));
                }
            }
            bitmap.Save(At(name), ImageFormat.Jpeg);
            return At(name);
        }

        /// <summary>
        /// A PDF with the JPEG drawn on each page, each page with an image object of its own.
        /// </summary>
        private string Pdf(string name, int pages, string userPassword = "")
        {
            string jpeg = Jpeg(name + ".jpg");
            using var pdf = new PdfDocument();
            for (int i = 0; i < pages; i++)
            {
                // Each page is drawn in its own document and then imported, so every page holds a
                // separate copy of the same image bytes, which the duplicate-linking test relies
                // on.
                using var single = new PdfDocument();
                using (XGraphics graphics = XGraphics.FromPdfPage(single.AddPage()))
                {
                    graphics.DrawImage(XImage.FromFile(jpeg), 0, 0, 400, 300);
                }
                var stream = new MemoryStream();
                // Passing false leaves the memory stream open so PdfReader can read it back.
                single.Save(stream, false);
                pdf.AddPage(PdfReader.Open(stream, PdfDocumentOpenMode.Import).Pages[0]);
            }
            // An empty password leaves the file unencrypted.
            if (userPassword != "")
            {
                pdf.SecuritySettings.UserPassword = userPassword;
                pdf.SecuritySettings.OwnerPassword = "owner";
            }
            pdf.Save(At(name));
            return At(name);
        }

        /// <summary>
        /// A Word or PowerPoint file that LibreOffice makes from a flat ODF file of a few lines.
        /// </summary>
        private string Office(string name, string body)
        {
            // The target extension picks a flat text or presentation document and the matching
            // MIME type.
            bool text = name.EndsWith(".docx");
            string flat = At(Path.GetFileNameWithoutExtension(name) + (text ? ".fodt" : ".fodp"));
            File.WriteAllText(flat, "<?xml version=\"1.0\"?><office:document xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\" "
                + "xmlns:text=\"urn:oasis:names:tc:opendocument:xmlns:text:1.0\" xmlns:draw=\"urn:oasis:names:tc:opendocument:xmlns:drawing:1.0\" "
                + "xmlns:style=\"urn:oasis:names:tc:opendocument:xmlns:style:1.0\" xmlns:fo=\"urn:oasis:names:tc:opendocument:xmlns:xsl-fo-compatible:1.0\" "
                + "office:version=\"1.2\" office:mimetype=\"application/vnd.oasis.opendocument." + (text ? "text" : "presentation") + "\">"
                + "<office:automatic-styles><style:style style:name=\"B\" style:family=\"paragraph\"><style:paragraph-properties fo:break-before=\"page\"/></style:style></office:automatic-styles>"
                + "<office:body>" + body + "</office:body></office:document>");
            // A private UserInstallation profile inside the temp folder keeps this LibreOffice run
            // apart from any other. The output keeps the flat file's stem, so it arrives at
            // At(name).
            Start("soffice", "--headless", "-env:UserInstallation=file://" + At("profile"), "--convert-to", Path.GetExtension(name).TrimStart('.'), "--outdir", dir, flat);
            return At(name);
        }

        private string Docx() => Office("c.docx", "<office:text><text:p>One</text:p><text:p text:style-name=\"B\">Two</text:p></office:text>");

        /// <summary>
        /// Four empty draw:page elements give four slides.
        /// </summary>
        private string Pptx() => Office("d.pptx", "<office:presentation>" + string.Concat(Enumerable.Repeat("<draw:page/>", 4)) + "</office:presentation>");

        [Fact]
        public void PageCountsOfEachFileJoinedByBars()
        {
            string a = Pdf("a.pdf", 3), b = Pdf("b.pdf", 2, "secret"), c = Docx(), d = Pptx();
            // The .caj copy of a three-page PDF is expected to count 3, so counting follows the
            // content, not the extension.
            File.Copy(a, At("f.caj"));

            // One argument lists entries as path,password joined by bars. A missing file is
            // expected to print -1 and a wrong password 0.
            var (code, output) = Run($"{a},|{b},secret|{c},|{d},|{At("missing.pdf")},|{b},wrong|{At("f.caj")},");

            Assert.Equal(1, code);
            Assert.Equal("3|2|2|4|-1|0|3", output);
        }

        [Fact]
        public void ConvertsBetweenOldAndNewOfficeFormats()
        {
            string c = Docx(), d = Pptx();

            // Each file is converted to the old format and back, and the page counts must survive
            // both steps.
            Run(c, At("c.doc"));
            Run(At("c.doc"), At("e.docx"));
            Run(d, At("d.ppt"));
            Run(At("d.ppt"), At("e.pptx"));

            Assert.Equal("2|2|4|4", Run($"{At("c.doc")},|{At("e.docx")},|{At("d.ppt")},|{At("e.pptx")},").Output);
            Assert.Equal("-1", Run(At("missing.docx"), At("missing.doc")).Output);
        }

        [Fact]
        public void CompressesJpegQuality()
        {
            string jpeg = Jpeg("in.jpg");

            // Three arguments mean input, output and JPEG quality. The size stays 400 x 300 while
            // the file gets smaller.
            Run(jpeg, At("out.jpg"), "20");

            using var output = Image.FromFile(At("out.jpg"));
            Assert.Equal(ImageFormat.Jpeg, output.RawFormat);
            Assert.Equal(new Size(400, 300), output.Size);
            Assert.True(new FileInfo(At("out.jpg")).Length < new FileInfo(jpeg).Length);
        }

        [Fact]
        public void ResizesImage()
        {
            // With four arguments the last two are the width and height of the output.
            Run(Jpeg("in.jpg"), At("out.png"), "64", "48");

            using var output = Image.FromFile(At("out.png"));
            Assert.Equal(new Size(64, 48), output.Size);
        }

        [Fact]
        public void CompressesPdfImagesAndLinksDuplicates()
        {
            string pdf = Pdf("in.pdf", 3, "secret");

            var (code, output) = Run("1", pdf, "secret", "", At("out.pdf"), "20", "0");

            Assert.Equal((0, "3"), (code, output));
            Assert.Equal("3", Run($"{At("out.pdf")},").Output);
            // Three image copies must collapse to one image object, and the output must be less
            // than a third of the input's size. The regex allows an optional space after /Subtype.
            Assert.True(new FileInfo(At("out.pdf")).Length * 3 < new FileInfo(pdf).Length);
            Assert.Single(Regex.Matches(File.ReadAllText(At("out.pdf")), "/Subtype ?/Image"));
        }

        [Fact]
        public void CompressionWithWrongPasswordPrintsNothing()
        {
            // A wrong password must print nothing and write no output file.
            var (_, output) = Run("1", Pdf("in.pdf", 1, "secret"), "wrong", "", At("out.pdf"), "20", "0");

            Assert.Equal("", output);
            Assert.False(File.Exists(At("out.pdf")));
        }

        [Fact]
        public void ReadsAndWritesIniSettings()
        {
            string ini = At("settings.ini");
            InIHelper.WriteConfig(ini, "Pdf", "Quality", "20");
            InIHelper.WriteConfig(ini, "Pdf", "Name", "first");
            InIHelper.WriteConfig(ini, "Image", "Access", "readwrite");
            // Writing an existing key replaces its value in place rather than adding a second
            // line.
            InIHelper.WriteConfig(ini, "Pdf", "Name", "second");

            Assert.Equal(20, InIHelper.ReadConfig<int>(ini, "Pdf", "Quality"));
            Assert.Equal("second", InIHelper.ReadConfig<string>(ini, "Pdf", "Name"));
            Assert.Equal(FileAccess.ReadWrite, InIHelper.ReadConfig<FileAccess>(ini, "Image", "Access"));
            // A missing key and a missing file both read as the default value, 0 here.
            Assert.Equal(0, InIHelper.ReadConfig<int>(ini, "Image", "Missing"));
            Assert.Equal(0, InIHelper.ReadConfig<int>(At("missing.ini"), "Pdf", "Quality"));
            // Sections follow the order of their first write, and lines end with a bare newline.
            Assert.Equal("[Pdf]\nQuality=20\nName=second\n[Image]\nAccess=readwrite\n", File.ReadAllText(ini));
        }
    }
}
