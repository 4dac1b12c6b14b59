using System.Security.Cryptography;
using System.Text;

/// <summary>
/// MD5 of a text's UTF-8 bytes, as 32 lower-case hex digits: how device ids are kept and how the
/// banned list is keyed.
/// </summary>
public static class MD5Hash
{
	public static string getMd5Hash(string input)
	{
		byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(input));
		StringBuilder sb = new StringBuilder(hash.Length * 2);
		foreach (byte b in hash)
		{
			sb.Append(b.ToString("x2"));
		}
		return sb.ToString();
	}
}
