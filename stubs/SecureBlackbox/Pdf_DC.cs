// Stand-in for the SecureBlackbox library (commercial, not served): distributed signing (SBDC, SBDCServer, SBDCCMS, SBDCXMLEnc), written from its callers in EasySign.
// A document prepares an async state (the hash to sign); a server runs the state through its
// operation handlers (here a CMS handler that hands the hash to the application); the document
// then embeds the returned signature. The operations throw NotImplementedException for now.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using SBCustomCertStorage;

namespace SBDC
{
    /// <summary>What the remote side returns for the hash.</summary>
    public enum TSBDCAsyncSignMethod
    {
        /// <summary>A PKCS#7 (CMS) signature.</summary>
        asmPKCS7
    }

    /// <summary>Serialization of async states and server messages.</summary>
    public abstract partial class TElDCEncoding
    {
    }

    /// <summary>The pending part of a distributed signature, passed between document and server.</summary>
    public partial class TElDCAsyncState
    {
        public TElDCAsyncState()
        {
        }

        public void SaveToStream(Stream Stream, TElDCEncoding Encoding)
        {
            throw new NotImplementedException();
        }

        public void LoadFromStream(Stream Stream, TElDCEncoding Encoding)
        {
            throw new NotImplementedException();
        }

        internal TElDCAsyncState Clone()
        {
            throw new NotImplementedException();
        }
    }

    public partial class TElDCAsyncStateCollection
    {
        private readonly List<TElDCAsyncState> states = new List<TElDCAsyncState>();
        private readonly bool ownsObjects;

        public TElDCAsyncStateCollection(bool OwnsObjects)
        {
            ownsObjects = OwnsObjects;
        }

        /// <summary>Adds the state, or a copy of it when Clone is true; returns its index.</summary>
        public int Add(TElDCAsyncState State, bool Clone)
        {
            states.Add(Clone ? State.Clone() : State);
            return states.Count - 1;
        }

        public int Count
        {
            get { return states.Count; }
        }

        public TElDCAsyncState get_States(int Index)
        {
            return states[Index];
        }
    }

    /// <summary>Base of the handlers a TElDCStandardServer runs states through.</summary>
    public abstract partial class TElDCOperationHandler : Component
    {
    }
}

namespace SBDCServer
{
    using SBDC;

    /// <summary>An in-process server: reads a request (state), lets its handlers sign, writes the reply.</summary>
    public partial class TElDCStandardServer : Component
    {
        private readonly List<TElDCOperationHandler> handlers = new List<TElDCOperationHandler>();

        public TElDCStandardServer()
        {
        }

        public void AddOperationHandler(TElDCOperationHandler Handler)
        {
            handlers.Add(Handler);
        }

        public void Process(Stream InStream, Stream OutStream, TElDCEncoding InEncoding, TElDCEncoding OutEncoding)
        {
            throw new NotImplementedException();
        }
    }
}

namespace SBDCCMS
{
    using SBDC;

    /// <summary>Raised with the hash to be signed; the handler puts the signature value into SignedHash.</summary>
    public delegate void TSBDCRemoteSignEvent(object Sender, byte[] Hash, ref byte[] SignedHash);

    /// <summary>Builds a CMS SignedData for a state; in remote-signing mode the raw signature comes from OnRemoteSign.</summary>
    public partial class TElDCCMSSignOperationHandler : TElDCOperationHandler
    {
        public TElDCCMSSignOperationHandler()
        {
        }

        /// <summary>The signing certificate (and chain) put into the SignedData.</summary>
        public TElCustomCertStorage CertStorage { get; set; }
        public bool RemoteSigningMode { get; set; }

        public event TSBDCRemoteSignEvent OnRemoteSign;
    }
}

namespace SBDCXMLEnc
{
    using SBDC;

    /// <summary>The XML encoding of states and messages.</summary>
    public partial class TElDCXMLEncoding : TElDCEncoding
    {
        internal TElDCXMLEncoding()
        {
        }
    }

    public static partial class __Global
    {
        private static readonly TElDCXMLEncoding encoding = new TElDCXMLEncoding();

        public static TElDCEncoding DCXMLEncoding()
        {
            return encoding;
        }
    }
}
