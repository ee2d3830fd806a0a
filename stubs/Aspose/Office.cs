// Stand-in for Aspose.Words and Aspose.Slides (paid libraries): the members that PdfCompress calls,
// done by a headless LibreOffice that soffice.py, beside this library, starts and ends for each call.
using System;
using System.Diagnostics;
using System.IO;

namespace Aspose
{
    /// <summary>
    /// A Word or PowerPoint file and its password, opened by LibreOffice when it is read or saved.
    /// </summary>
    internal class OfficeFile
    {
        private readonly string path;
        private readonly byte[] content;
        private readonly string password;

        internal OfficeFile(string path, string password)
        {
            this.path = path;
            this.password = password;
        }

        internal OfficeFile(Stream stream, string password)
        {
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            content = copy.ToArray();
            this.password = password;
        }

        /// <summary>
        /// Opens the file in LibreOffice, stores it with the filter where a target is given, and returns its pages.
        /// Throws where the file cannot be opened or the password is wrong.
        /// </summary>
        internal int Run(string target = "", string filter = "")
        {
            string source = path ?? Path.GetTempFileName();
            try
            {
                if (content != null)
                {
                    File.WriteAllBytes(source, content);
                }
                var start = new ProcessStartInfo("/usr/bin/python3") { RedirectStandardOutput = true, RedirectStandardError = true };
                foreach (string argument in new[] { Path.Combine(AppContext.BaseDirectory, "soffice.py"), source, password ?? "", target, filter })
                {
                    start.ArgumentList.Add(argument);
                }
                using Process process = Process.Start(start);
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new IOException("LibreOffice cannot open " + source + ": " + error.Result);
                }
                return int.Parse(output);
            }
            finally
            {
                if (content != null)
                {
                    File.Delete(source);
                }
            }
        }
    }
}

namespace Aspose.Words
{
    /// <summary>
    /// Refuses every key, as Aspose.License does.
    /// </summary>
    public class License : Aspose.License
    {
    }

    /// <summary>
    /// How a Word file is opened.
    /// </summary>
    public class LoadOptions
    {
        /// <summary>
        /// Opens with a password.
        /// </summary>
        public LoadOptions(string password)
        {
            Password = password;
        }

        /// <summary>The password that opens the file.</summary>
        public string Password { get; }
    }

    /// <summary>
    /// The formats a Word file is saved in.
    /// </summary>
    public enum SaveFormat
    {
        Doc,
        Docx,
        Docm
    }

    /// <summary>
    /// A Word file.
    /// </summary>
    public class Document
    {
        private readonly OfficeFile file;

        /// <summary>Opens a file.</summary>
        public Document(string fileName)
        {
            // Aspose.Words reads the file in this constructor and throws if it cannot; this stub
            // only keeps the path, so a bad file fails at PageCount or Save.
            file = new OfficeFile(fileName, "");
        }

        /// <summary>Opens a stream with its load options.</summary>
        public Document(Stream stream, LoadOptions loadOptions)
        {
            file = new OfficeFile(stream, loadOptions.Password);
        }

        /// <summary>The pages that LibreOffice lays the document out on.</summary>
        public int PageCount => file.Run();

        /// <summary>Saves the document in a format.</summary>
        public void Save(string fileName, SaveFormat saveFormat)
        {
            file.Run(fileName, saveFormat == SaveFormat.Doc ? "MS Word 97" : saveFormat == SaveFormat.Docx ? "MS Word 2007 XML" : "MS Word 2007 XML VBA");
        }
    }
}

namespace Aspose.Slides
{
    /// <summary>
    /// Refuses every key, as Aspose.License does.
    /// </summary>
    public class License : Aspose.License
    {
    }

    /// <summary>
    /// How a presentation is opened.
    /// </summary>
    public class LoadOptions
    {
        /// <summary>The password that opens the file.</summary>
        public string Password { get; set; }
    }

    /// <summary>
    /// The slides of a presentation.
    /// </summary>
    public class SlideCollection
    {
        internal SlideCollection(int count)
        {
            Count = count;
        }

        /// <summary>How many slides there are.</summary>
        public int Count { get; }
    }

    /// <summary>
    /// A PowerPoint file.
    /// </summary>
    public class Presentation : IDisposable
    {
        private readonly OfficeFile file;

        /// <summary>Opens a file.</summary>
        public Presentation(string file)
        {
            // Aspose.Slides loads the file here, while this stub puts off opening it until Slides
            // or Save.
            this.file = new OfficeFile(file, "");
        }

        /// <summary>Opens a stream with its load options.</summary>
        public Presentation(Stream stream, LoadOptions loadOptions)
        {
            file = new OfficeFile(stream, loadOptions.Password);
        }

        /// <summary>The slides, counted by LibreOffice.</summary>
        public SlideCollection Slides => new SlideCollection(file.Run());

        /// <summary>Saves the presentation in a format.</summary>
        public void Save(string fname, Export.SaveFormat format)
        {
            file.Run(fname, format == Export.SaveFormat.Ppt ? "MS PowerPoint 97" : format == Export.SaveFormat.Pptx ? "Impress MS PowerPoint 2007 XML" : "Impress MS PowerPoint 2007 XML VBA");
        }

        /// <summary>Nothing stays open between calls.</summary>
        public void Dispose()
        {
        }
    }
}

namespace Aspose.Slides.Export
{
    /// <summary>
    /// The formats a presentation is saved in.
    /// </summary>
    public enum SaveFormat
    {
        Ppt,
        Pptx,
        Pptm
    }
}
