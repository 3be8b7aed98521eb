// Stand-in for the SecureBlackbox library (commercial, not served): SBPDF, written from its callers in EasySign.
// The PDF work is handed on to iTextSharp.LGPLv2.Core: Open reads the document (pages, existing
// signature fields and their widgets), AddSignature adds a new field, and Close(true) writes each new
// signature as an incremental update with its visible widget, the signature value coming from the
// signature's handler (SBPDFSecurity / SBPAdES). Distributed signing (InitiateAsyncOperation,
// CompleteAsyncOperation) is in Pdf_Async.cs.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using iTextSharp.text.pdf;
using SBDC;
using TElX509Certificate = SBX509.TElX509Certificate;

namespace SBPDF
{
    public static partial class __Global
    {
        /// <summary>Registers the PDF engine. Nothing needs registering in the stand-in.</summary>
        public static void Initialize()
        {
        }
    }

    /// <summary>Background of a signature widget (TElPDFSignatureWidgetProps.BackgroundStyle).</summary>
    public enum TSBPDFWidgetBackgroundStyle
    {
        pbsNoBackground,
        pbsCustom
    }

    /// <summary>Format of the bytes in TElPDFImage.Data.</summary>
    public enum TSBPDFImageType
    {
        itJPEG,
        pitJPEG2000
    }

    /// <summary>Base of the handlers a signature is made with (TElPDFSignature.Handler).</summary>
    public partial class TElPDFSecurityHandler : Component
    {
    }

    /// <summary>A PDF document opened on a stream; signatures are added to it and written by Close(true).</summary>
    public partial class TElPDFDocument : Component
    {
        private readonly List<TElPDFSignature> signatures = new List<TElPDFSignature>();
        private readonly List<TElPDFPageInfo> pageInfos = new List<TElPDFPageInfo>();
        private Stream stream;
        /// <summary>The document's bytes as opened.</summary>
        internal byte[] Data;
        private bool encrypted;

        public TElPDFDocument()
        {
        }

        /// <summary>Flags for writing the document; callers set 2 (adjust times to UTC).</summary>
        public int AssemblyOptions { get; set; }

        /// <summary>Reads the document on Stream: its pages and its signature fields. An encrypted document
        /// is opened only so far as to tell that it is encrypted.</summary>
        public void Open(Stream Stream)
        {
            signatures.Clear();
            pageInfos.Clear();
            encrypted = false;
            MemoryStream copy = new MemoryStream();
            Stream.Position = 0;
            Stream.CopyTo(copy);
            Data = copy.ToArray();
            PdfReader reader;
            try
            {
                reader = new PdfReader(Data);
            }
            catch (iTextSharp.text.pdf.BadPasswordException)
            {
                // a user password is set: the document cannot even be read without it
                encrypted = true;
                stream = Stream;
                return;
            }
            try
            {
                encrypted = reader.IsEncrypted();
                for (int page = 1; page <= reader.NumberOfPages; page++)
                {
                    iTextSharp.text.Rectangle size = reader.GetPageSize(page);
                    pageInfos.Add(new TElPDFPageInfo { Width = (int)Math.Round(size.Width), Height = (int)Math.Round(size.Height) });
                }
                AcroFields fields = reader.AcroFields;
                foreach (string name in fields.GetSignatureNames())
                {
                    TElPDFSignature signature = new TElPDFSignature { Document = this, FieldName = name };
                    float[] position = fields.GetFieldPositions(name);
                    if (position != null && position.Length >= 5 && position[3] > position[1] && position[4] > position[2])
                    {
                        signature.Page = (int)position[0] - 1;
                        signature.WidgetProps.OffsetX = (int)Math.Round(position[1]);
                        signature.WidgetProps.OffsetY = (int)Math.Round(position[2]);
                        signature.WidgetProps.Width = (int)Math.Round(position[3] - position[1]);
                        signature.WidgetProps.Height = (int)Math.Round(position[4] - position[2]);
                    }
                    else
                        signature.Invisible = true;
                    signatures.Add(signature);
                }
            }
            finally
            {
                reader.Close();
            }
            stream = Stream;
        }

        /// <summary>Closes the document; with Save true the added signatures are computed and written to the stream.</summary>
        public void Close(bool Save)
        {
            if (stream == null)
                return; // nothing was opened
            try
            {
                if (!Save || encrypted)
                    return;
                byte[] document = Data;
                bool changed = false;
                foreach (TElPDFSignature signature in signatures)
                {
                    SBPDFSecurity.TElPDFPublicKeySecurityHandler handler = signature.Handler as SBPDFSecurity.TElPDFPublicKeySecurityHandler;
                    if (signature.FieldName != null || handler == null)
                        continue;
                    document = signature.WriteInto(document, handler);
                    changed = true;
                }
                if (!changed)
                    return;
                stream.Position = 0;
                stream.SetLength(0);
                stream.Write(document, 0, document.Length);
                stream.Flush();
                Data = document;
            }
            finally
            {
                stream = null;
            }
        }

        public bool Encrypted
        {
            get
            {
                if (Data == null)
                    throw new InvalidOperationException("No document is open");
                return encrypted;
            }
        }

        /// <summary>Adds an empty signature field and returns its index in Signatures.</summary>
        public int AddSignature()
        {
            if (Data == null || encrypted)
                throw new InvalidOperationException("No document is open for signing");
            signatures.Add(new TElPDFSignature { Document = this });
            return signatures.Count - 1;
        }

        /// <summary>Signatures[i], the same as get_Signatures(i).</summary>
        public SBUtils.TElIndexedProperty<TElPDFSignature> Signatures
        {
            get { return new SBUtils.TElIndexedProperty<TElPDFSignature>(get_Signatures, () => SignatureCount); }
        }

        public TElPDFSignature get_Signatures(int Index)
        {
            return signatures[Index];
        }

        public int SignatureCount
        {
            get { return signatures.Count; }
        }

        /// <summary>PageInfos[i], the same as get_PageInfos(i).</summary>
        public SBUtils.TElIndexedProperty<TElPDFPageInfo> PageInfos
        {
            get { return new SBUtils.TElIndexedProperty<TElPDFPageInfo>(get_PageInfos, () => PageInfoCount); }
        }

        public TElPDFPageInfo get_PageInfos(int Index)
        {
            return pageInfos[Index];
        }

        public int PageInfoCount
        {
            get { return pageInfos.Count; }
        }
    }

    /// <summary>Size of a page in points.</summary>
    public partial class TElPDFPageInfo
    {
        public int Width { get; internal set; }
        public int Height { get; internal set; }
    }

    /// <summary>One signature field of a document.</summary>
    public partial class TElPDFSignature
    {
        public TElPDFSignature()
        {
            WidgetProps = new TElPDFSignatureWidgetProps();
        }

        public TElPDFSecurityHandler Handler { get; set; }
        public string AuthorName { get; set; }
        public DateTime SigningTime { get; set; }
        public string Reason { get; set; }
        public bool Invisible { get; set; }
        /// <summary>Zero-based page the widget is on.</summary>
        public int Page { get; set; }
        public TElPDFSignatureWidgetProps WidgetProps { get; private set; }

        /// <summary>The document the signature belongs to.</summary>
        internal TElPDFDocument Document;
        /// <summary>Name of the signature field of a signature read from the document; null for a new one.</summary>
        internal string FieldName;

        /// <summary>Checks the signature (an existing one): true when its value matches the part of the
        /// document it covers. The callers ignore the result.</summary>
        public bool Validate()
        {
            if (FieldName == null)
                return false;
            PdfReader reader = new PdfReader(Document.Data);
            try
            {
                return reader.AcroFields.VerifySignature(FieldName).Verify();
            }
            catch
            {
                return false;
            }
            finally
            {
                reader.Close();
            }
        }

        /// <summary>Starts the incremental update of this new signature: its appearance, with the widget drawn unless
        /// invisible, and its signature dictionary, with Reserved bytes of /Contents left for the value.</summary>
        private PdfSignatureAppearance BeginAppearance(PdfReader reader, MemoryStream output, SBPDFSecurity.TElPDFPublicKeySecurityHandler Handler, string Name, int Reserved, out DateTime when)
        {
            PdfSignatureAppearance appearance = PdfStamper.CreateSignature(reader, output, '\0', null, true).SignatureAppearance;
            when = SigningTime == default(DateTime) ? DateTime.Now : SigningTime;
            appearance.SignDate = when;
            if (!string.IsNullOrEmpty(Reason))
                appearance.Reason = Reason;
            if (!Invisible)
            {
                iTextSharp.text.Rectangle page = reader.GetPageSize(Page + 1);
                float x = WidgetProps.OffsetX, y = WidgetProps.OffsetY;
                if (WidgetProps.AutoPos)
                {
                    // the library places the box; the stand-in keeps the offsets given, inside the page
                    x = Math.Max(0, Math.Min(x, page.Width - WidgetProps.Width));
                    y = Math.Max(0, Math.Min(y, page.Height - WidgetProps.Height));
                }
                appearance.Acro6Layers = true; // only the drawn box, no "not verified" mark layers
                appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(x, y, x + WidgetProps.Width, y + WidgetProps.Height), Page + 1, null);
                WidgetProps.Draw(appearance.GetLayer(2), when);
            }
            PdfSignature dictionary = new PdfSignature(PdfName.AdobePpklite, new PdfName(Handler.SubFilter));
            dictionary.Date = new PdfDate(when);
            if (!string.IsNullOrEmpty(Name))
                dictionary.Name = Name;
            if (!string.IsNullOrEmpty(Reason))
                dictionary.Reason = Reason;
            if (!string.IsNullOrEmpty(AuthorName))
                dictionary.Contact = AuthorName;
            if (!string.IsNullOrEmpty(Handler.CustomName))
            {
                PdfDictionary app = new PdfDictionary();
                app.Put(PdfName.Name, new PdfName(Handler.CustomName));
                PdfDictionary build = new PdfDictionary();
                build.Put(new PdfName("App"), app);
                dictionary.Put(new PdfName("Prop_Build"), build);
            }
            appearance.CryptoDictionary = dictionary;
            System.util.NullValueDictionary<PdfName, int> exclusions = new System.util.NullValueDictionary<PdfName, int>();
            exclusions[PdfName.Contents] = Reserved * 2 + 2;
            appearance.PreClose(exclusions);
            return appearance;
        }

        /// <summary>Writes this new signature into Pdf as an incremental update: the field with its widget,
        /// then the value Handler makes over the signed byte ranges. Returns the signed document.</summary>
        internal byte[] WriteInto(byte[] Pdf, SBPDFSecurity.TElPDFPublicKeySecurityHandler Handler)
        {
            const int Reserved = 32768; // room for the signature value (CMS with chain and time-stamp)
            PdfReader reader = new PdfReader(Pdf);
            MemoryStream output = new MemoryStream();
            DateTime when;
            TElX509Certificate signer = Handler.SigningCertificate();
            PdfSignatureAppearance appearance = BeginAppearance(reader, output, Handler, signer.SubjectName.CommonName, Reserved, out when);

            MemoryStream signed = new MemoryStream();
            Stream range = appearance.RangeStream;
            byte[] buffer = new byte[8192];
            int read;
            // the range stream ends with -1, not 0
            while ((read = range.Read(buffer, 0, buffer.Length)) > 0)
                signed.Write(buffer, 0, read);
            byte[] value = Handler.SignDetached(signed.ToArray(), signer, when);
            if (value.Length > Reserved)
                throw new InvalidOperationException("The signature does not fit the room reserved for it");
            byte[] contents = new byte[Reserved];
            Array.Copy(value, contents, value.Length);
            PdfDictionary update = new PdfDictionary();
            update.Put(PdfName.Contents, new PdfString(contents).SetHexWriting(true));
            appearance.Close(update);
            FieldName = appearance.FieldName;
            return output.ToArray();
        }
    }

    /// <summary>The visible box of a signature.</summary>
    public partial class TElPDFSignatureWidgetProps
    {
        public TElPDFSignatureWidgetProps()
        {
            Background = new TElPDFImage();
            CustomText = new TElPDFCustomTextCollection();
        }

        public bool AutoText { get; set; }
        public string AlgorithmCaption { get; set; }
        public bool AutoFontSize { get; set; }
        public double TimestampFontSize { get; set; }
        public double SectionTextFontSize { get; set; }
        public double SectionTitleFontSize { get; set; }
        public double TitleFontSize { get; set; }
        public string SignerCaption { get; set; }
        public string SignerInfo { get; set; }
        public string Header { get; set; }
        public bool ShowTimestamp { get; set; }
        public bool AutoSize { get; set; }
        public bool AutoPos { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>Position of the box on the page, in points from the bottom-left corner.</summary>
        public int OffsetX { get; set; }
        public int OffsetY { get; set; }
        public TSBPDFWidgetBackgroundStyle BackgroundStyle { get; set; }
        public TElPDFImage Background { get; private set; }
        public bool AutoStretchBackground { get; set; }
        public TElPDFCustomTextCollection CustomText { get; private set; }

        /// <summary>Draws the box on Layer (its origin at the box's bottom-left corner): the background
        /// image, then the custom texts at their places, or else the header, the signer's lines and,
        /// with ShowTimestamp, the signing time, from the top down.</summary>
        internal void Draw(PdfTemplate Layer, DateTime SigningTime)
        {
            float width = Width, height = Height;
            if (BackgroundStyle == TSBPDFWidgetBackgroundStyle.pbsCustom && Background.Data != null)
            {
                // the data is taken as the type it is declared: other bytes make no image
                iTextSharp.text.Image image = Background.ImageType == TSBPDFImageType.pitJPEG2000
                    ? (iTextSharp.text.Image)new iTextSharp.text.Jpeg2000(Background.Data) : new iTextSharp.text.Jpeg(Background.Data);
                float w = width, h = height;
                if (!AutoStretchBackground)
                {
                    float scale = Math.Min(width / image.Width, height / image.Height);
                    w = image.Width * scale;
                    h = image.Height * scale;
                }
                Layer.AddImage(image, w, 0, 0, h, (width - w) / 2, (height - h) / 2);
            }
            BaseFont font = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1250, false);
            Layer.BeginText();
            if (CustomText.Count > 0)
            {
                for (int i = 0; i < CustomText.Count; i++)
                {
                    TElPDFCustomText text = CustomText[i];
                    Layer.SetFontAndSize(font, (float)text.FontSize);
                    Layer.SetTextMatrix((float)text.X, (float)text.Y);
                    Layer.ShowText(text.Text ?? "");
                }
            }
            else
            {
                List<KeyValuePair<string, double>> lines = new List<KeyValuePair<string, double>>();
                if (!string.IsNullOrEmpty(Header))
                    lines.Add(new KeyValuePair<string, double>(Header, TitleFontSize));
                foreach (string line in (SignerInfo ?? "").Replace("\r\n", "\n").Split('\n'))
                    if (line.Length > 0)
                        lines.Add(new KeyValuePair<string, double>(line, SectionTextFontSize));
                if (ShowTimestamp)
                    lines.Add(new KeyValuePair<string, double>(SigningTime.ToString("yyyy.MM.dd HH:mm:ss zzz"), TimestampFontSize));
                float y = height - 2;
                foreach (KeyValuePair<string, double> line in lines)
                {
                    float size = (float)(line.Value > 0 ? line.Value : 7);
                    // a line wider than the box is set smaller to fit
                    float fit = font.GetWidthPoint(line.Key, size);
                    if (fit > width - 4)
                        size = size * (width - 4) / fit;
                    y -= size * 1.15f;
                    Layer.SetFontAndSize(font, size);
                    Layer.SetTextMatrix(2, y);
                    Layer.ShowText(line.Key);
                }
            }
            Layer.EndText();
        }
    }

    /// <summary>An image (the widget background).</summary>
    public partial class TElPDFImage
    {
        public TSBPDFImageType ImageType { get; set; }
        public byte[] Data { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    /// <summary>A line of text drawn in the widget at (X, Y).</summary>
    public partial class TElPDFCustomText
    {
        public string Text { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double FontSize { get; set; }
    }

    public partial class TElPDFCustomTextCollection
    {
        private readonly List<TElPDFCustomText> items = new List<TElPDFCustomText>();

        public int Add(string Text, double X, double Y, double FontSize)
        {
            items.Add(new TElPDFCustomText { Text = Text, X = X, Y = Y, FontSize = FontSize });
            return items.Count - 1;
        }

        internal int Count
        {
            get { return items.Count; }
        }

        internal TElPDFCustomText this[int Index]
        {
            get { return items[Index]; }
        }
    }
}
