/*
 * Static helpers that turn strings, integers and byte arrays into Base64 text and back, using
 * System.Convert for the Base64 step and UTF-8 or UTF-16 for the text step.
 */
using System;
using System.Text;
namespace Obvilix.Server.SoapComm
{
	public static class Base64Codec
	{
		public static string EncodeString(string strToEncode)
		{
			// A '\0' is appended before encoding, so the output always carries one extra zero
			// byte; for example "ab" becomes bytes 61 62 00 and encodes to "YWIA".
			string text = string.Concat(new object[]
			{
				strToEncode,
				'\0'
			});
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			string result = Convert.ToBase64String(bytes);
			return result;
		}
		public static string DecodeToUnicodeString(string b64StrToDecode)
		{
			byte[] bytes = Convert.FromBase64String(b64StrToDecode);
			// Encoding.Unicode reads the bytes as UTF-16 little-endian, two bytes per character,
			// so this is not the counterpart of EncodeString, which writes UTF-8.
			string @string = Encoding.Unicode.GetString(bytes);
			return @string;
		}
		public static string DecodeToUTF8String(string b64StrToDecode)
		{
			byte[] bytes = Convert.FromBase64String(b64StrToDecode);
			string @string = Encoding.UTF8.GetString(bytes);
			return @string;
		}
		public static string EncodeInt(int intToEncode)
		{
			string strToEncode = Convert.ToString(intToEncode);
			// The integer goes through its decimal string, so it also gets the trailing '\0' that
			// EncodeString appends.
			string result = Base64Codec.EncodeString(strToEncode);
			return result;
		}
		public static int DecodeToInt(string b64StrToDecode)
		{
			string value = Base64Codec.DecodeToUTF8String(b64StrToDecode);
			return Convert.ToInt32(value);
		}
		public static string EncodeBinary(byte[] binaryBytesToEncode)
		{
			string result = Convert.ToBase64String(binaryBytesToEncode);
			return result;
		}
		public static byte[] DecodeToBinaryBytes(string b64StrToDecode)
		{
			byte[] result = Convert.FromBase64String(b64StrToDecode);
			return result;
		}
	}
}
