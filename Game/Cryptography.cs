/*
 * Computes a lowercase hex SHA-512 digest of a string's ASCII bytes, and builds random strings
 * from a character set using a cryptographic random generator. The numeric and alphanumeric
 * helpers pass fixed alphabets to GetRandomString. GetRandomString checks its arguments, drops
 * duplicate characters, and maps each 8 random bytes to one character.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Linq;

internal class Cryptography
{
    public static string sha512(string password)
    {
        var sha512 = new SHA512Managed();

        string hash = string.Empty;

        // Encoding.ASCII replaces characters outside ASCII with '?' before hashing, so different
        // non-ASCII passwords can produce the same digest.
        byte[] hashValue = sha512.ComputeHash(System.Text.Encoding.ASCII.GetBytes(password), 0, System.Text.Encoding.ASCII.GetByteCount(password));
        foreach (byte b in hashValue)
        {
            // Each byte becomes two hex digits, so the 64-byte digest gives a 128-character
            // string.
            hash += b.ToString("x2");
        }

        return hash;
    }

    public static string GetRandomNumericString(int length)
    {
        return GetRandomString(length, "0123456789");
    }

    public static string GetRandomAlphanumericString(int length)
    {
        return GetRandomString(length, "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789");
    }

    public static string GetRandomString(int length, IEnumerable<char> characterSet)
    {
        if (length < 0)
            throw new ArgumentException("length must not be negative", "length");
        // Eight random bytes are drawn per character, so length * 8 must still fit in an int.
        if (length > int.MaxValue / 8) // 268,435,455
            throw new ArgumentException("length is too big", "length");
        if (characterSet == null)
            throw new ArgumentNullException("characterSet");
        // Duplicates are removed so a repeated character is not picked more often than the others.
        var characterArray = characterSet.Distinct().ToArray();
        if (characterArray.Length == 0)
            throw new ArgumentException("characterSet must not be empty", "characterSet");

        var bytes = new byte[length * 8];
        new RNGCryptoServiceProvider().GetBytes(bytes);
        var result = new char[length];
        for (int i = 0; i < length; i++)
        {
            ulong value = BitConverter.ToUInt64(bytes, i * 8);
            // Worked example: with the 10 digits and a value of 1234, 1234 % 10 = 4, so the
            // character is '4'.
            result[i] = characterArray[value % (uint)characterArray.Length];
        }
        return new string(result);
    }
}
