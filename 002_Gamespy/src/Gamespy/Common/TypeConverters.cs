/*
 * Static helpers convert bytes to uppercase hex text and back, and turn a long into IP address
 * text.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;

namespace Gamespy.Common
{
    public static class TypeConverters
    {
        public static string ByteArrayToHexString( byte[] bytes)
        {
            // first to use BitConverter class  
            string dashedHex = BitConverter.ToString( bytes );
            // remove the dashes  
            StringBuilder sb = new StringBuilder( dashedHex.Length );
            // BitConverter separates bytes with dashes, so dropping them leaves two hex characters
            // per byte.
            foreach (char c in dashedHex)
            {
                if (c != '-')
                    sb.Append( c );
            }
            return sb.ToString();
        }

        public static byte[] HexStringToByteArray( string text)
        {
            byte[] returnBytes = new byte[text.Length/2];

            int lowerBytes = 0;
            // Uppercasing sends lowercase a-f into the letter branch, so 'f' and 'F' both give 15.
            text = text.ToUpper();
            for (int i = 0; i < text.Length; i++)
            {
                if ((text[i] >= '0') && (text[i] <= '9'))
                {
                    lowerBytes = text[i] - '0';
                }
                else
                {
                    lowerBytes = (text[i] - 'A') + 10;
                }
                returnBytes[i / 2] = (Convert.ToByte( lowerBytes * 16));
                // Moves to the pair's second character; the loop increment then starts the next
                // pair.
                i++;
                if ((text[i] >= '0') && (text[i] <= '9'))
                {
                    lowerBytes = text[i] - '0';
                }
                else
                {
                    lowerBytes = (text[i] - 'A') + 10;
                }
                returnBytes[i / 2] += (Convert.ToByte( lowerBytes));
            }

            return returnBytes;
        }

        public static string LongToIP(long longIP)
        {
            IPAddress adr = new IPAddress( longIP );
            return adr.ToString();
        }
    }
}
