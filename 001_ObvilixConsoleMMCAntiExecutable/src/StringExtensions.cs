/*
 * Splits a string into chunks counted in text elements (user-perceived characters) rather than
 * chars, using the magnitude of length as the chunk size; the sign picks whether chunks are
 * counted from the start or from the end.
 */
using System;
using System.Globalization;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public static class StringExtensions
    {
        public static String[] Split(this String strImage, int length)
        {
            StringInfo objStrImg = new StringInfo(strImage);
            int nLength = Math.Abs(length);

            // An empty string, a zero length, or a string no longer than the chunk size comes back
            // whole as a single-element array.
            if (objStrImg == null || (objStrImg.LengthInTextElements == 0) || (nLength == 0) || (objStrImg.LengthInTextElements <= nLength))
            {
                return new String[] { objStrImg.String };
            }

            // Ceiling of elements over chunk size: 7 elements with size 3 gives 3 chunks.
            String[] chunks = new String[objStrImg.LengthInTextElements % nLength == 0 ? objStrImg.LengthInTextElements / nLength : (objStrImg.LengthInTextElements / nLength) + 1];

            if (length > 0)
            {
                // Positive length counts from the start, so only the last chunk can be short:
                // "abcdefg" with 3 gives "abc", "def", "g".
                for (int nLengthOrig = 0, loopCounter = 0; nLengthOrig < objStrImg.LengthInTextElements && loopCounter < chunks.Length; loopCounter++)
                {
                    chunks[loopCounter] = objStrImg.SubstringByTextElements(nLengthOrig, (objStrImg.LengthInTextElements - nLengthOrig) < nLength ? (objStrImg.LengthInTextElements - nLengthOrig) : nLength);
                    nLengthOrig = nLengthOrig + nLength;
                }
            }
            else
            {
                // Negative length fills the array from its end, so only the first chunk can be
                // short: "abcdefg" with -3 gives "a", "bcd", "efg".
                for (int nLengthOrig = objStrImg.LengthInTextElements - 1, loopCounter = chunks.Length - 1; nLengthOrig >= 0 && loopCounter >= 0; loopCounter--)
                {
                    chunks[loopCounter] = objStrImg.SubstringByTextElements((nLengthOrig - nLength) < 0 ? 0 : (nLengthOrig - nLength + 1), ((nLengthOrig - nLength) < 0) ? nLengthOrig + 1 : nLength);
                    nLengthOrig = nLengthOrig - nLength;
                }
            }

            return chunks;
        }
    }
}
