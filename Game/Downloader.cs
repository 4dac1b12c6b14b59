using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Lanes;
using Lanes.MiniJSON;
using InGame.Utils;

/// <summary>
/// Fetches the content files the login reply names (battle content, meta-game content and
/// localization), keeps each one with its checksum under Application.persistentDataPath and hands
/// it to CoreContent, Content and LocUtils. A file whose checksum matches the kept copy is read
/// from the kept copy instead of being fetched again.
/// </summary>
public static class Downloader
{
	const string ChecksumsFile = "content_checksums.json";

	/// <summary>
	/// In loading order: the battle content first, then the meta-game content, then the texts.
	/// </summary>
	static readonly string[] Files = { Lanes.Globals.ContentFile, Lanes.Globals.MetaContentFile, Lanes.Globals.LocalizationFile };

	public static bool AllDownloaded
	{
		get { return CoreContent.Downloaded && Content.Downloaded && LocUtils.Downloaded; }
	}

	/// <summary>
	/// The checksums of the kept files (file name to checksum), sent with the login so the server
	/// knows which content this client already has.
	/// </summary>
	public static Dictionary<string, object> LoadContentChecksum()
	{
		var result = new Dictionary<string, object>();
		foreach (var kv in LoadChecksums())
		{
			if (File.Exists(KeptPath(kv.Key)))
			{
				result[kv.Key] = kv.Value;
			}
		}
		return result;
	}

	/// <summary>
	/// The HTTP status code of a finished request, read from its status line; 0 when it has none.
	/// </summary>
	public static int getResponseCode(WWW www)
	{
		string status;
		if (www.responseHeaders == null || !www.responseHeaders.TryGetValue("STATUS", out status))
		{
			return 0;
		}
		string[] parts = status.Split(' ');
		int code;
		return parts.Length > 1 && int.TryParse(parts[1], out code) ? code : 0;
	}

	/// <summary>
	/// Loads every content file from the login reply: chk maps a file name to its checksum and urls
	/// maps it to where it is fetched from. The checksum is the MD5 of the fetched bytes in
	/// lower-case hex: a failed fetch, or fetched bytes that do not match their checksum, leave that
	/// content not downloaded and nothing is kept.
	/// </summary>
	public static IEnumerator DownloadFromURLs(Dictionary<string, object> chk, Dictionary<string, object> urls)
	{
		var kept = LoadChecksums();
		foreach (string file in Files)
		{
			string checksum = chk.ContainsKey(file) ? chk[file].ToString() : null;
			string keptChecksum;
			kept.TryGetValue(file, out keptChecksum);
			if (checksum != null && checksum == keptChecksum && File.Exists(KeptPath(file)))
			{
				if (!IsLoaded(file))
				{
					Load(file, File.ReadAllBytes(KeptPath(file)));
				}
				continue;
			}

			if (!urls.ContainsKey(file))
			{
				Debug.LogError("Downloader : no URL for " + file);
				ConnectionError.lastError = ConnectionError.ERROR_CONTENT_DOWNLOAD;
				continue;
			}
			string url = urls[file].ToString();
			Debug.Log("Downloader : fetching " + file + " from " + url);
			// The loaders ignore new text while their content counts as downloaded.
			Invalidate(file);
			WWW www = new WWW(url);
			yield return www;

			if (!string.IsNullOrEmpty(www.error))
			{
				Debug.LogError("Downloader : ERROR fetching " + url + " : " + www.error);
				ConnectionError.lastError = ConnectionError.ERROR_CONTENT_DOWNLOAD;
				continue;
			}

			byte[] data = www.bytes;
			if (checksum != null && checksum != MD5Hex(data))
			{
				Debug.LogError("Downloader : checksum mismatch for " + url + " : expected " + checksum + ", got " + MD5Hex(data));
				ConnectionError.lastError = ConnectionError.ERROR_CONTENT_DOWNLOAD;
				continue;
			}
			File.WriteAllBytes(KeptPath(file), data);
			if (checksum != null)
			{
				kept[file] = checksum;
			}
			else
			{
				kept.Remove(file);
			}
			SaveChecksums(kept);
			Load(file, data);
		}
	}

	/// <summary>
	/// Loads the content without URLs: each file not loaded yet comes from its kept copy, else from
	/// the Content folder shipped beside the program.
	/// </summary>
	public static IEnumerator Download()
	{
		foreach (string file in Files)
		{
			if (IsLoaded(file))
			{
				continue;
			}
			string path = File.Exists(KeptPath(file)) ? KeptPath(file) : LocalPath(file);
			if (path == null)
			{
				Debug.LogError("Downloader : no copy of " + file);
				ConnectionError.lastError = ConnectionError.ERROR_CONTENT_DOWNLOAD;
				continue;
			}
			Load(file, File.ReadAllBytes(path));
			yield return null;
		}
	}

	/// <summary>
	/// The server announced a new checksum for a file. Returns false when it is the kept one;
	/// otherwise the kept checksum is forgotten, so the next login fetches the file again.
	/// </summary>
	public static bool onChecksumUpdated(string filename, string checksum)
	{
		var kept = LoadChecksums();
		string keptChecksum;
		if (kept.TryGetValue(filename, out keptChecksum) && keptChecksum == checksum)
		{
			return false;
		}
		kept.Remove(filename);
		SaveChecksums(kept);
		return true;
	}

	static bool IsLoaded(string file)
	{
		if (file == Lanes.Globals.ContentFile) return CoreContent.Downloaded;
		if (file == Lanes.Globals.MetaContentFile) return Content.Downloaded;
		return LocUtils.Downloaded;
	}

	static void Invalidate(string file)
	{
		if (file == Lanes.Globals.ContentFile) CoreContent.Invalidate();
		else if (file == Lanes.Globals.MetaContentFile) Content.Invalidate();
		else LocUtils.Invalidate();
	}

	static void Load(string file, byte[] data)
	{
		string text = Decode(data);
		if (file == Lanes.Globals.ContentFile) CoreContent.LoadContent(text);
		else if (file == Lanes.Globals.MetaContentFile) Content.LoadContent(text);
		else LocUtils.LoadContent(text);
		Debug.Log("Downloader : loaded " + file);
	}

	/// <summary>
	/// The files are named .gz: gzip data is unpacked, plain text is read as it is.
	/// </summary>
	static string Decode(byte[] data)
	{
		if (data.Length >= 2 && data[0] == 0x1f && data[1] == 0x8b)
		{
			using (var gz = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
			using (var reader = new StreamReader(gz, Encoding.UTF8))
			{
				return reader.ReadToEnd();
			}
		}
		using (var reader = new StreamReader(new MemoryStream(data), Encoding.UTF8))
		{
			return reader.ReadToEnd();
		}
	}

	static string MD5Hex(byte[] data)
	{
		using (var md5 = MD5.Create())
		{
			return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
		}
	}

	static string KeptPath(string file)
	{
		return Path.Combine(Application.persistentDataPath, file);
	}

	/// <summary>
	/// The plain .tsv of a file in a Content folder, looked for from the program's folder up, as
	/// the content parsers look for it; null when there is none.
	/// </summary>
	static string LocalPath(string file)
	{
		string name = file.EndsWith(".gz") ? file.Substring(0, file.Length - 3) : file;
		string dir = AppDomain.CurrentDomain.BaseDirectory;
		for (int depth = 0; depth < 16 && dir != null; depth++)
		{
			string path = Path.Combine(dir, "Content", name);
			if (File.Exists(path))
			{
				return path;
			}
			dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
		}
		return null;
	}

	static Dictionary<string, string> LoadChecksums()
	{
		var result = new Dictionary<string, string>();
		string path = KeptPath(ChecksumsFile);
		if (File.Exists(path))
		{
			var dict = Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object>;
			if (dict != null)
			{
				foreach (var kv in dict)
				{
					result[kv.Key] = kv.Value.ToString();
				}
			}
		}
		return result;
	}

	static void SaveChecksums(Dictionary<string, string> checksums)
	{
		File.WriteAllText(KeptPath(ChecksumsFile), Json.Serialize(checksums));
	}
}
