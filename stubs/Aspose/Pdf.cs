// Stand-in for Aspose.Pdf (a paid library): the members that PdfCompress calls, done with PDFsharp.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;

namespace Aspose
{
    /// <summary>
    /// Licence of the stand-in: no licence is sold here, so every key is refused.
    /// </summary>
    public class License
    {
        /// <summary>
        /// Always throws: the stand-in takes no licence.
        /// </summary>
        public void SetLicense(string licenseName)
        {
            // Aspose accepts a valid licence file here; this stub throws for any name, so every
            // call to SetLicense ends in an exception.
            throw new InvalidOperationException("The licence cannot be set: " + licenseName);
        }
    }
}

namespace Aspose.Pdf
{
    /// <summary>
    /// Refuses every key, as Aspose.License does.
    /// </summary>
    public class License : Aspose.License
    {
    }

    /// <summary>
    /// A PDF document held by PDFsharp.
    /// </summary>
    public class Document : IDisposable
    {
        internal readonly PdfDocument Pdf;

        /// <summary>
        /// A new empty document.
        /// </summary>
        public Document() : this(new PdfDocument())
        {
        }

        /// <summary>
        /// Opens a file; a wrong or missing password throws.
        /// </summary>
        public Document(string path, string password) : this(PdfReader.Open(path, password, PdfDocumentOpenMode.Import))
        {
        }

        /// <summary>
        /// Opens a stream from its start; a wrong or missing password throws.
        /// </summary>
        public Document(Stream stream, string password) : this(Open(stream, password))
        {
        }

        private Document(PdfDocument pdf)
        {
            Pdf = pdf;
            Pages = new PageCollection(pdf);
        }

        private static PdfDocument Open(Stream stream, string password)
        {
            stream.Position = 0;
            return PdfReader.Open(stream, password, PdfDocumentOpenMode.Import);
        }

        /// <summary>
        /// The pages, counted from 1.
        /// </summary>
        public PageCollection Pages { get; }

        /// <summary>
        /// Shrinks the document as the options ask.
        /// </summary>
        public void OptimizeResources(Optimization.OptimizationOptions options)
        {
            // Only CompressImages, ImageQuality and LinkDuplcateStreams are read here; the other
            // options have no effect in this stub, while Aspose acts on them, for example by
            // unembedding fonts.
            if (options.ImageCompressionOptions.CompressImages)
            {
                foreach (PdfDictionary image in Pdf.Internals.GetAllObjects().OfType<PdfDictionary>().Where(IsJpeg))
                {
                    Recompress(image, options.ImageCompressionOptions.ImageQuality);
                }
            }
            if (options.LinkDuplcateStreams)
            {
                LinkDuplicateStreams();
            }
        }

        private static bool IsJpeg(PdfDictionary dictionary)
        {
            PdfItem filter = dictionary.Elements["/Filter"];
            if (filter is PdfArray array && array.Elements.Count == 1)
            {
                filter = array.Elements[0];
            }
            return dictionary.Stream != null && dictionary.Elements.GetName("/Subtype") == "/Image" && filter?.ToString() == "/DCTDecode";
        }

        /// <summary>
        /// Encodes a JPEG image again at the quality given, and keeps the new bytes where they are smaller.
        /// </summary>
        private static void Recompress(PdfDictionary image, int quality)
        {
            byte[] bytes;
            using (var bitmap = new Bitmap(new MemoryStream(image.Stream.Value)))
            using (var output = new MemoryStream())
            {
                var parameters = new EncoderParameters(1);
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                bitmap.Save(output, ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid), parameters);
                bytes = output.ToArray();
            }
            if (bytes.Length < image.Stream.Value.Length)
            {
                image.Stream.Value = bytes;
                image.Elements.SetName("/Filter", "/DCTDecode");
                image.Elements.SetName("/ColorSpace", "/DeviceRGB");
                image.Elements.SetInteger("/BitsPerComponent", 8);
                image.Elements.Remove("/Decode");
                image.Elements.Remove("/DecodeParms");
            }
        }

        /// <summary>
        /// Points every reference to a stream at the first stream with the same bytes and entries, its length and name aside.
        /// </summary>
        private void LinkDuplicateStreams()
        {
            var firsts = new Dictionary<string, PdfReference>();
            var links = new Dictionary<PdfReference, PdfReference>();
            foreach (PdfDictionary dictionary in Pdf.Internals.GetAllObjects().OfType<PdfDictionary>().Where(d => d.Stream != null && d.Reference != null))
            {
                string key = string.Join(" ", dictionary.Elements.Where(e => e.Key != "/Length" && e.Key != "/Name").OrderBy(e => e.Key)) + Convert.ToBase64String(SHA256.HashData(dictionary.Stream.Value));
                if (firsts.TryGetValue(key, out PdfReference first))
                {
                    links[dictionary.Reference] = first;
                }
                else
                {
                    firsts[key] = dictionary.Reference;
                }
            }
            if (links.Count > 0)
            {
                foreach (PdfObject item in Pdf.Internals.GetAllObjects())
                {
                    Relink(item, links);
                }
            }
        }

        private static void Relink(PdfItem item, Dictionary<PdfReference, PdfReference> links)
        {
            if (item is PdfDictionary dictionary)
            {
                foreach (string key in dictionary.Elements.Keys.ToArray())
                {
                    dictionary.Elements[key] = Link(dictionary.Elements[key], links);
                }
            }
            else if (item is PdfArray array)
            {
                for (int i = 0; i < array.Elements.Count; i++)
                {
                    array.Elements[i] = Link(array.Elements[i], links);
                }
            }
        }

        private static PdfItem Link(PdfItem item, Dictionary<PdfReference, PdfReference> links)
        {
            if (item is PdfReference reference)
            {
                return links.TryGetValue(reference, out PdfReference first) ? first : reference;
            }
            Relink(item, links);
            return item;
        }

        /// <summary>
        /// Writes the document; PDFsharp writes only the objects that are reachable.
        /// </summary>
        public void Save(string outputFileName)
        {
            Pdf.Save(outputFileName);
        }

        /// <summary>
        /// Nothing is cached beside the document itself.
        /// </summary>
        public void FreeMemory()
        {
        }

        /// <summary>
        /// Closes the document.
        /// </summary>
        public void Dispose()
        {
            Pdf.Dispose();
        }
    }

    /// <summary>
    /// One page of a document.
    /// </summary>
    public class Page
    {
        internal readonly PdfPage PdfPage;

        internal Page(PdfPage pdfPage)
        {
            PdfPage = pdfPage;
        }
    }

    /// <summary>
    /// The pages of a document, counted from 1.
    /// </summary>
    public class PageCollection
    {
        private readonly PdfDocument pdf;

        internal PageCollection(PdfDocument pdf)
        {
            this.pdf = pdf;
        }

        /// <summary>
        /// How many pages there are.
        /// </summary>
        public int Count => pdf.PageCount;

        /// <summary>
        /// The page at a place counted from 1.
        /// </summary>
        public Page this[int index] => new Page(pdf.Pages[index - 1]);

        /// <summary>
        /// Adds a copy of a page, also one of another document.
        /// </summary>
        public void Add(Page page)
        {
            pdf.AddPage(page.PdfPage);
        }
    }
}

namespace Aspose.Pdf.Optimization
{
    /// <summary>
    /// What Document.OptimizeResources does.
    /// </summary>
    public class OptimizationOptions
    {
        /// <summary>Points streams with the same bytes at one object.</summary>
        public bool LinkDuplcateStreams { get; set; }

        /// <summary>Objects that nothing reaches are left out; a PDFsharp save does so anyway.</summary>
        public bool RemoveUnusedObjects { get; set; }

        /// <summary>Streams that nothing reaches are left out; a PDFsharp save does so anyway.</summary>
        public bool RemoveUnusedStreams { get; set; }

        /// <summary>Pages that share contents keep sharing them.</summary>
        public bool AllowReusePageContent { get; set; }

        /// <summary>Fonts stay embedded as they are.</summary>
        public bool UnembedFonts { get; set; }

        /// <summary>How images are compressed.</summary>
        public ImageCompressionOptions ImageCompressionOptions { get; } = new ImageCompressionOptions();
    }

    /// <summary>
    /// How JPEG images are encoded again.
    /// </summary>
    public class ImageCompressionOptions
    {
        /// <summary>Whether JPEG images are encoded again.</summary>
        public bool CompressImages { get; set; }

        /// <summary>JPEG quality, 1 to 100.</summary>
        public int ImageQuality { get; set; } = 100;
    }
}

namespace Aspose.Pdf.Facades
{
    /// <summary>
    /// Facts about a PDF file.
    /// </summary>
    public class PdfFileInfo
    {
        /// <summary>
        /// Whether the file is encrypted, also where it opens without a user password.
        /// </summary>
        public bool IsEncrypted { get; private set; }

        /// <summary>
        /// Reads a PDF from its start; opened for changes, any encrypted file asks for a password.
        /// </summary>
        public void BindPdf(Stream stream)
        {
            bool asked = false;
            stream.Position = 0;
            using PdfDocument pdf = PdfReader.Open(stream, PdfDocumentOpenMode.Modify, args =>
            {
                asked = true;
                args.Abort = true;
            });
            IsEncrypted = asked || pdf.SecuritySettings.IsEncrypted;
        }
    }
}
