using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using DalnoVik.Diagnostics;

namespace DalnoVik.Io
{
    /// <summary>
    /// Get information about the file
    /// </summary>
    public class FileEncoding
    {

        [DllImport("Advapi32.dll", ExactSpelling=true, SetLastError=true)]
        static extern int IsTextUnicode([MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1)] byte[] pBuffer, int cb, ref int lpi);

        [Flags]
        public enum TextEncodingTypes : uint
        {
            /// <summary>
            /// an ASCII 16-bit Unicode character.
            /// </summary>
	        UnicodeAscii16 = 1,
            
            /// <summary>
            /// A reverse byte order Unicode character.
            /// </summary>
	        UnicodeReverseAscii16 = 16,
            
            /// <summary>
            /// C-style characters ' ', '\t', '\n', etc.
            /// </summary>
	        UnicodeStatistics = 2,

            /// <summary>
            /// Reverse C-Style characters
            /// </summary>
	        UnicodeReverseStatistics = 32,

            /// <summary>
            /// Unicode control characters.
            /// </summary>
	        UnicodeControls = 4,
            
            /// <summary>
            /// Unicode control characters.
            /// </summary>
	        UnicodeReverseControls = 64,
            
            /// <summary>
            /// Common Unicode signature bytes?
            /// </summary>
	        UnicodeSignature = 8,

            /// <summary>
            /// Common Unicode reverse signature bytes.
            /// </summary>
	        UnicodeReverseSignature = 128,

            /// <summary>
            /// Illegal Unicode characters.
            /// </summary>
	        UnicodeIllegalChars = 256,  // Unicode zero byte at even boundary not CR or LF
        
            /// <summary>
            /// Odd number of bytes?
            /// </summary>
	        UnicodeOddLength = 512,     // Odd number of bytes cannot be Unicode

            /// <summary>
            /// Unicode specific byte ordering options.
            /// </summary>
	        UnicodeDbcsLeadbyte = 1024, // DBCS Lead Byte Advisory - but not proof

	        UnicodeNullBytes = 4096,
	        UnicodeMask = 15,           // Unicodeness
	        NotUnicodeMask = 0xF00      // not unicodeness
        }

        /// <summary>
        /// Get the encoding for a text file
        /// </summary>
        /// <param name="pathToFile">The file to read</param>
        /// <returns>The encoding of the file</returns>
        public static System.Text.Encoding GetTextFileEncoding(string pathToFile)
        {
            Tracer.LogEntrance();

            //The possible encodings in the file
            System.Text.Encoding stream = System.Text.Encoding.Default;

            //Does the file contain an encoding type that we don't know of?
            bool foundEncoding = false;

            //All the bytes in the file
            byte[] fileContents;

            //The first bytes in the file (BOM)
            byte[] textStart = new byte[4];

            //The file stream
            FileStream fileStream = null;

            if (Tracer.Enabled)
                Tracer.Log("Opening file '{0}' to get encoding data.", pathToFile);

            try
            {
                fileStream = File.Open(pathToFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                fileContents = new byte[Math.Min(fileStream.Length, 256)];
                int bytesToLoad;

                if (fileStream.Length > 256)
                    bytesToLoad = 256;
                else
                    bytesToLoad = (int)fileStream.Length;

                if (fileStream.Length > 4)
                {
                    if (Tracer.Enabled)
                        Tracer.Log("Read the file BOM");
                    fileStream.Read(textStart, 0, 4);
                    fileStream.Seek(0, SeekOrigin.Begin);
                }
                else if (Tracer.Enabled)
                    Tracer.Log("The file is to small to contain a BOM");

                if (Tracer.Enabled)
                    Tracer.Log("Read the content of the file");
                fileStream.Read(fileContents, 0, bytesToLoad);

                if (Tracer.Enabled)
                    Tracer.Log("File information read.");
            }
            finally
            {
                if (fileStream != null)
                {
                    if (Tracer.Enabled)
                        Tracer.Log("Closing file stream.");
                    fileStream.Close();
                }
            }

            if (Tracer.Enabled)
                Tracer.Log("Check to see if this is a Unicode file");
            //Check to see if this is a unicode file using a native trick :(
            int unicodeInformation = 15;

            int isUnicode = IsTextUnicode(fileContents, fileContents.Length, ref unicodeInformation);

            if (isUnicode == 1)
            {
                if (Tracer.Enabled)
                    Tracer.Log("This is a unicode file, the evidence is '{0}'", ((FileEncoding.TextEncodingTypes)unicodeInformation).ToString());

                //IsTextUnicode can not determine the type of unicode encoding (yes, there are three)
                stream = System.Text.Encoding.Unicode;
                foundEncoding = true;
            }
            else
            {
                if (Tracer.Enabled)
                    Tracer.Log("Searching for BOM evidence");
                //Search for a BOM (See: http://en.wikipedia.org/wiki/Byte_Order_Mark)
                if (textStart[0] == 0xEF && textStart[1] == 0xBB && textStart[2] == 0xBF)
                {
                    stream = System.Text.Encoding.UTF8;
                    foundEncoding = true;
                }
                else if (textStart[0] == 0xFF && textStart[1] == 0xFE && textStart[2] == 0x00 && textStart[3] == 0x00)
                {
                    stream = System.Text.Encoding.UTF32;
                    foundEncoding = true;
                }
                else if (textStart[0] == 0x00 && textStart[1] == 0x00 && textStart[2] == 0xFE && textStart[3] == 0xFF)
                {
                    stream = new System.Text.UTF32Encoding(true, true);
                    foundEncoding = true;
                }
                else if (textStart[0] == 0xFF && textStart[1] == 0xFE)
                {
                    stream = System.Text.Encoding.Unicode;
                    foundEncoding = true;
                }
                else if (textStart[0] == 0xFE && textStart[1] == 0xFF)
                {
                    stream = System.Text.Encoding.BigEndianUnicode;
                    foundEncoding = true;
                }
                else
                {
                    stream = System.Text.Encoding.Default;
                    foundEncoding = true;
                }
            }

            if (!foundEncoding)
            {
                if (Tracer.Enabled)
                    Tracer.Log("No encoding could be determined, throw an error.");
                throw new ArgumentException(string.Format("Could not determine the encoding of the file '{0}'", pathToFile), "pathToFile");
            }

            Tracer.LogExit();
            return stream;
        }

    }
}
