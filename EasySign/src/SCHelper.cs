using System;
using System.IO;
using SBCMS;

namespace EasySign
{
    /// <summary>
    /// Citirea si scrierea continutului fisierelor semnate.
    /// </summary>
    public static class SCHelper
    {
        /// <summary>
        /// Reads the whole file into memory. Errors are thrown to the caller.
        /// </summary>
        public static byte[] LoadContentByteArray(string Cale_Fisier)
        {
            return File.ReadAllBytes(Cale_Fisier);
        }

        /// <summary>
        /// Writes the data to the file, replacing it if it exists. Errors are thrown to the caller.
        /// </summary>
        public static void SaveContent(string Cale_Fisier, byte[] Date)
        {
            File.WriteAllBytes(Cale_Fisier, Date);
        }

        /// <summary>
        /// Writes the signed content of the message to the file: the embedded document, or for a
        /// detached signature the original file given to Content.Init. Errors are thrown to the
        /// caller.
        /// </summary>
        public static void SaveContent(string Cale_Fisier, TElSignedCMSMessage Mesaj)
        {
            byte[] Buffer = new byte[65536];
            long Pozitie = 0;
            long Dimensiune = Mesaj.Content.Size;

            using (FileStream Iesire = new FileStream(Cale_Fisier, FileMode.Create, FileAccess.Write))
            {
                while (Pozitie < Dimensiune)
                {
                    int De_Citit = (int)Math.Min(Buffer.Length, Dimensiune - Pozitie);
                    int Citit = Mesaj.Content.Read(Buffer, 0, De_Citit, Pozitie);
                    if (Citit <= 0)
                    {
                        throw new IOException("The signed content ended before its declared size.");
                    }
                    Iesire.Write(Buffer, 0, Citit);
                    Pozitie += Citit;
                }
            }
        }
    }
}
