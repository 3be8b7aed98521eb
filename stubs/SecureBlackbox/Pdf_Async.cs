// Stand-in for the SecureBlackbox library (commercial, not served): SBPDF's two-step (distributed)
// signing, TElPDFDocument.InitiateAsyncOperation and CompleteAsyncOperation, written from their callers
// in EasySign. The PDF work is handed on to iTextSharp.LGPLv2.Core: Initiate writes the new signature
// field with its widget as an incremental update whose /Contents is a zero-filled placeholder and returns
// the digest of the signed byte ranges as the state (SBDC); Complete checks that the signature the
// server made (a detached CMS SignedData) matches the document, adds the optional RFC 3161 time-stamp
// of the signature value (BouncyCastle) and writes it into the placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
using SBDC;
using TElX509Certificate = SBX509.TElX509Certificate;

namespace SBPDF
{
    public partial class TElPDFDocument
    {
        /// <summary>First half of a distributed signature: writes the new signature (field, widget and an
        /// empty value) into the document on its stream and returns the state to be signed elsewhere.</summary>
        public TElDCAsyncState InitiateAsyncOperation(TSBDCAsyncSignMethod AsyncSignMethod)
        {
            if (stream == null || Data == null || encrypted)
                throw new InvalidOperationException("No document is open for signing");
            TElPDFSignature signature = null;
            SBPDFSecurity.TElPDFPublicKeySecurityHandler handler = null;
            foreach (TElPDFSignature candidate in signatures)
                if (candidate.FieldName == null && candidate.Handler is SBPDFSecurity.TElPDFPublicKeySecurityHandler)
                {
                    signature = candidate;
                    handler = (SBPDFSecurity.TElPDFPublicKeySecurityHandler)candidate.Handler;
                }
            if (signature == null)
                throw new InvalidOperationException("No new signature with a public-key handler to prepare");
            int hashAlgorithm = handler.HashAlgorithm == 0 ? SBConstants.Unit.SB_ALGORITHM_DGST_SHA256 : handler.HashAlgorithm;
            byte[] hash;
            byte[] document = signature.WritePlaceholder(Data, handler, hashAlgorithm, out hash);
            stream.Position = 0;
            stream.SetLength(0);
            stream.Write(document, 0, document.Length);
            stream.Flush();
            Data = document;
            TElDCAsyncState state = new TElDCAsyncState();
            state.SignMethod = AsyncSignMethod;
            state.HashAlgorithm = hashAlgorithm;
            state.Hash = hash;
            state.FieldName = signature.FieldName;
            return state;
        }

        /// <summary>Second half of a distributed signature: embeds the signature carried by State into the
        /// document on Stream (the one Initiate wrote), time-stamped when Handler has a TSPClient.</summary>
        public void CompleteAsyncOperation(Stream Stream, TElDCAsyncState State, TElPDFSecurityHandler Handler)
        {
            if (State == null || State.Signature == null)
                throw new InvalidOperationException("The state carries no signature");
            MemoryStream copy = new MemoryStream();
            Stream.Position = 0;
            Stream.CopyTo(copy);
            byte[] pdf = copy.ToArray();

            long[] range;
            PdfReader reader = new PdfReader(pdf);
            try
            {
                PdfDictionary dictionary = State.FieldName == null ? null : reader.AcroFields.GetSignatureDictionary(State.FieldName);
                PdfArray byteRange = dictionary == null ? null : dictionary.GetAsArray(PdfName.Byterange);
                if (byteRange == null || byteRange.Size != 4)
                    throw new InvalidOperationException("The document has no prepared signature " + State.FieldName);
                range = new long[4];
                for (int i = 0; i < 4; i++)
                    range[i] = (long)byteRange.GetAsNumber(i).DoubleValue;
            }
            finally
            {
                reader.Close();
            }
            long start = range[1], end = range[2];
            if (range[0] != 0 || start < 1 || end > pdf.Length || range[2] + range[3] != pdf.Length || pdf[start] != '<' || pdf[end - 1] != '>')
                throw new InvalidOperationException("The signature's byte range does not fit the document");
            byte[] content = new byte[range[1] + range[3]];
            Array.Copy(pdf, 0, content, 0, range[1]);
            Array.Copy(pdf, range[2], content, range[1], range[3]);
            string digestName = global::SecureBlackbox.Core.Algorithms.DigestName(State.HashAlgorithm);
            if (!DigestUtilities.CalculateDigest(digestName, content).SequenceEqual(State.Hash ?? new byte[0]))
                throw new InvalidOperationException("The document is not the one the state was prepared for");

            CmsSignedData signed = new CmsSignedData(new CmsProcessableByteArray(content), State.Signature);
            SignerInformation signer = signed.GetSignerInfos().GetSigners().First();
            Org.BouncyCastle.X509.X509Certificate certificate = signed.GetCertificates().EnumerateMatches(signer.SignerID).FirstOrDefault();
            if (certificate == null || !signer.Verify(certificate))
                throw new InvalidOperationException("The signature returned does not match the document");

            SBPDFSecurity.TElPDFPublicKeySecurityHandler handler = Handler as SBPDFSecurity.TElPDFPublicKeySecurityHandler;
            if (handler != null)
            {
                handler.BeforeSigning(TElX509Certificate.FromBC(certificate));
                if (handler.TSPClient != null)
                {
                    try
                    {
                        byte[] token = handler.TSPClient.StampData(signer.GetSignature());
                        Asn1EncodableVector unsigned = new Asn1EncodableVector(
                            new Org.BouncyCastle.Asn1.Cms.Attribute(PkcsObjectIdentifiers.IdAASignatureTimeStampToken, new DerSet(Asn1Object.FromByteArray(token))));
                        signer = SignerInformation.ReplaceUnsignedAttributes(signer, new Org.BouncyCastle.Asn1.Cms.AttributeTable(unsigned));
                        signed = CmsSignedData.ReplaceSigners(signed, new SignerInformationStore(signer));
                    }
                    catch (Exception)
                    {
                        if (!handler.IgnoreTimestampFailure)
                            throw;
                    }
                }
            }

            byte[] value = signed.GetEncoded(Asn1Encodable.Der);
            long room = end - start - 2;
            if (value.Length * 2 > room)
                throw new InvalidOperationException("The signature does not fit the room reserved for it");
            char[] hex = new char[room];
            for (long i = 0; i < room; i++)
                hex[i] = '0';
            for (int i = 0; i < value.Length; i++)
            {
                hex[2 * i] = "0123456789abcdef"[value[i] >> 4];
                hex[2 * i + 1] = "0123456789abcdef"[value[i] & 15];
            }
            byte[] ascii = System.Text.Encoding.ASCII.GetBytes(hex);
            Stream.Position = start + 1;
            Stream.Write(ascii, 0, ascii.Length);
            Stream.Flush();
        }
    }

    public partial class TElPDFSignature
    {
        /// <summary>Writes this new signature into Pdf as an incremental update, the field with its widget and a
        /// zero-filled /Contents; Hash gets the digest of the signed byte ranges. Returns the new document.</summary>
        internal byte[] WritePlaceholder(byte[] Pdf, SBPDFSecurity.TElPDFPublicKeySecurityHandler Handler, int HashAlgorithm, out byte[] Hash)
        {
            const int Reserved = 32768; // room for the signature value (CMS with chain and time-stamp)
            PdfReader reader = new PdfReader(Pdf);
            MemoryStream output = new MemoryStream();
            DateTime when;
            PdfSignatureAppearance appearance = BeginAppearance(reader, output, Handler, WidgetProps.Header, Reserved, out when);

            Org.BouncyCastle.Crypto.IDigest digest = global::SecureBlackbox.Core.Algorithms.Digest(HashAlgorithm);
            Stream range = appearance.RangeStream;
            byte[] buffer = new byte[8192];
            int read;
            // the range stream ends with -1, not 0
            while ((read = range.Read(buffer, 0, buffer.Length)) > 0)
                digest.BlockUpdate(buffer, 0, read);
            Hash = new byte[digest.GetDigestSize()];
            digest.DoFinal(Hash, 0);

            PdfDictionary update = new PdfDictionary();
            update.Put(PdfName.Contents, new PdfString(new byte[Reserved]).SetHexWriting(true));
            appearance.Close(update);
            FieldName = appearance.FieldName;
            return output.ToArray();
        }
    }
}
