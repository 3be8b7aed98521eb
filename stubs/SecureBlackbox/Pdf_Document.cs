// Stand-in for the SecureBlackbox library (commercial, not served): SBPDF, written from its callers in EasySign.
// The PDF work (open, add a signature field with its widget, sign on Close(true)) is to be done
// with iTextSharp.LGPLv2.Core; until then the operations throw NotImplementedException.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using SBDC;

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
        pbsCustom,
        // name used by FCertificate_Renewal for the same style
        pwbsNoBackground = pbsNoBackground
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

        public TElPDFDocument()
        {
        }

        /// <summary>Flags for writing the document; callers set 2 (adjust times to UTC).</summary>
        public int AssemblyOptions { get; set; }

        public void Open(Stream Stream)
        {
            throw new NotImplementedException();
        }

        /// <summary>Closes the document; with Save true the added signatures are computed and written to the stream.</summary>
        public void Close(bool Save)
        {
            if (stream == null)
                return; // nothing was opened
            throw new NotImplementedException();
        }

        public bool Encrypted
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>Adds an empty signature field and returns its index in Signatures.</summary>
        public int AddSignature()
        {
            throw new NotImplementedException();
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

        /// <summary>First half of a distributed signature: reserves the signature and returns the state to be signed elsewhere.</summary>
        public TElDCAsyncState InitiateAsyncOperation(TSBDCAsyncSignMethod AsyncSignMethod)
        {
            throw new NotImplementedException();
        }

        /// <summary>Second half of a distributed signature: embeds the signature carried by State into the document on Stream.</summary>
        public void CompleteAsyncOperation(Stream Stream, TElDCAsyncState State, TElPDFSecurityHandler Handler)
        {
            throw new NotImplementedException();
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

        /// <summary>Checks the signature (an existing one); the callers ignore the result.</summary>
        public bool Validate()
        {
            throw new NotImplementedException();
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
