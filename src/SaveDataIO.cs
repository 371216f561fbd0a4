/*
 * Reads and writes game progress slots and system-wide settings as files produced by a JSON, gzip
 * and AES pipeline. PlaySaveDataIO turns a Slot into a file name and delegates to SaveDataIO,
 * which serializes, compresses, encrypts and writes, reverses those steps on load, and logs
 * failures, reporting them as false or null. SystemSaveData holds one static Body that its
 * before-scene-load hook loads; property setters and most Set*Known methods change only memory,
 * while SetCharaKnown saves. Setters also notify SystemSaveEventDispatcher, which forwards each
 * changed name to weakly held listeners.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// ゲーム進行データのI/O
/// </summary>
public static class PlaySaveDataIO
{
	public const string kSaveFilename = "data{0}.bin";
	public const int slotNum = 3;

	/// <summary>
	/// いずれかのスロットにファイルが存在することを確認します
	/// </summary>
	public static bool IsAnyExists()
	{
		// Walks every declared Slot value; a slot counts only if its file exists and also fully
		// decrypts and parses, so a set of only corrupt files gives false.
		var vals = Enum.GetValues(typeof(Slot));
		foreach (Slot slot in vals)
		{
			var path = Util.MakePath(Name(slot));
			if(File.Exists(path))
			{
				var dat = TryLoad(slot);
				if (dat != null) return true;
			}
		}
		return false;
	}

	/// <summary>
	/// セーブデータの読み込み
	/// </summary>
	/// <param name="slot"></param>
	/// <returns></returns>
	public static PlaySaveData? TryLoad(Slot slot)
	{
		var filename = Name(slot);
		// Any read, decrypt, decompress or JSON failure arrives here as false, so callers get null
		// rather than an exception.
		if (SaveDataIO.Load<PlaySaveData>(filename, out var obj))
		{
			// 記録日時にファイル書き込み日時をセットしておく
			obj.timestamp = File.GetLastWriteTime(Util.MakePath(filename));

			return obj;
		}
		return null;
	}

	/// <summary>
	/// ゲーム進行データをファイルに書き込みます
	/// </summary>
	/// <param name="data"></param>
	/// <param name="slot"></param>
	/// <returns></returns>
	public static bool Save(PlaySaveData data, Slot slot)
	{
		// The object is serialized before timestamp is updated, so the file keeps the previous
		// value and only the in-memory object gets the new write time.
		var result = SaveDataIO.Save<PlaySaveData>(Name(slot), data);
		if (result)
		{
			// 記録日時にファイル書き込み日時をセットしておく
			data.timestamp = File.GetLastWriteTime(Util.MakePath(Name(slot)));
		}
		return result;
	}

	/// <summary>
	/// ゲーム進行データのファイルを削除します
	/// </summary>
	/// <param name="slot"></param>
	public static void Delete(Slot slot) => SaveDataIO.Delete(Name(slot));

	/// <summary>
	/// スロット名からファイル名を返す
	/// スロット名: 0: 自動, 1~: 手動
	/// ファイル名: _auto, 1~
	/// </summary>
	/// <param name="slot"></param>
	/// <returns></returns>
	private static string Name(Slot slot) => ((int)slot == 0) ? string.Format(kSaveFilename, "_auto") : string.Format(kSaveFilename, (int)slot);

	/// <summary>
	/// どこかしらバトル中であれば true を返す
	/// </summary>
	public static bool IsBattle(this PlaySaveData data) => data.battling?.battleTeam.members?.Count > 0;

	/// <summary>
	/// 現在選択されているパーティを返す
	/// バトル中は戦闘用のチーム配を返す
	/// </summary>
	/// <param name="data"></param>
	/// <returns></returns>
	public static TeamData ActiveTeam(this PlaySaveData data) => (data.IsBattle()) ? data.battling.battleTeam : data.party.GetBattleTeam();

	/// <summary>
	/// マイグレーションが必要なら実行する
	/// </summary>
	/// <param name="data"></param>
	public static void MigrateIfNeeded(this PlaySaveData data)
	{
		// pins has no initializer, so it is null after loading any file that lacks it; the other
		// fields are reset here only when a file stores an explicit null. party must be non-null
		// before RecoverIfNeeded is called.
		data.party.RecoverIfNeeded();
		data.openPlaces ??= new();
		data.clearFlags ??= new();
		data.pins ??= new();
		data.eventFlags ??= new();
		data.soulStorage ??= new();
		data.uniques ??= new();
		data.settings ??= new();
	}
}

/// <summary>
/// オブジェクトをJSON化・圧縮・暗号化してファイルに読み書きする
/// </summary>
public static class SaveDataIO
{
	/// <summary>
	/// The version is formatted to four digits and appended to the key string, so changing it
	/// changes the AES key, and files written under another version no longer load and return
	/// false.
	/// </summary>
	public static readonly int SaveVersion = 4;
	private static readonly string AesKey = string.Concat("PLACEHOLDER_AES_KEY_PREFIX__", SaveVersion.ToString("D4"));
	private static readonly string AesIV = "PLACEHOLDER_IV16";

	public static bool Save<T>(string filename, T obj) where T : class
	{
		try
		{
			// JSON first, then gzip, then AES, and Load undoes them in reverse order;
			// FileMode.Create truncates an existing file, and any exception is logged and returned
			// as false.
			Encrypt(CompressString(JsonConvert.SerializeObject(obj)), AesKey, out var encrypted);
			using (var stream = new FileStream(Util.MakePath(filename), FileMode.Create, FileAccess.Write))
			{
				stream.Write(encrypted, 0, encrypted.Length);
			}
			return true;
		}
		catch (Exception e)
		{
			Debug.LogWarning(e);
		}
		return false;
	}

	public static bool Load<T>(string filename, out T? obj) where T : class
	{
		obj = default;
		// A missing file returns false without logging; any other failure is logged in the catch
		// and leaves obj null, as does JSON that holds only null.
		if (!IsExists(filename)) return false;

		try
		{
			using (var stream = new FileStream(Util.MakePath(filename), FileMode.Open, FileAccess.Read))
			using (var buffer = new MemoryStream())
			{
				// The whole file goes into memory first because Decrypt works on a complete byte
				// array.
				stream.CopyTo(buffer, 4096);
				Decrypt(buffer.ToArray(), AesKey, out var decrypted);
				obj = JsonConvert.DeserializeObject<T>(DecompressString(decrypted));
			}
		}
		catch (Exception e)
		{
			Debug.LogWarning(e);
		}
		return obj != null;
	}

	public static void Delete(string filename)
	{
		if (IsExists(filename)) File.Delete(Util.MakePath(filename));
	}

	public static bool IsExists(string filename) => File.Exists(Util.MakePath(filename));

	public static byte[] CompressString(string text)
	{
		var bytes = Encoding.UTF8.GetBytes(text);
		using (var memory = new MemoryStream())
		{
			// leaveOpen keeps memory readable after the gzip stream is disposed, and it has to be
			// disposed before ToArray because disposing writes the final compressed block and the
			// gzip footer.
			using (var gzip = new GZipStream(memory, CompressionMode.Compress, true))
			{
				gzip.Write(bytes, 0, bytes.Length);
			}
			return memory.ToArray();
		}
	}

	public static string DecompressString(byte[] compressedBytes)
	{
		using (var memory = new MemoryStream(compressedBytes))
		using (var gzip = new GZipStream(memory, CompressionMode.Decompress, true))
		using (var reader = new StreamReader(gzip, Encoding.UTF8))
		{
			return reader.ReadToEnd();
		}
	}

	public static void Encrypt(byte[] src, string aesKey, out byte[] dst)
	{
		using (var rijndael = new RijndaelManaged())
		{
			// AES-256 in CBC mode with PKCS7 padding; the key and IV strings are used as raw UTF-8
			// bytes, so they must encode to a valid AES key length and to 16 bytes.
			rijndael.Padding = PaddingMode.PKCS7;
			rijndael.Mode = CipherMode.CBC;
			rijndael.KeySize = 256;
			rijndael.BlockSize = 128;

			var key = Encoding.UTF8.GetBytes(aesKey);
			var iv = Encoding.UTF8.GetBytes(AesIV);
			using (var encryptor = rijndael.CreateEncryptor(key, iv))
			using (var memory = new MemoryStream())
			using (var crypto = new CryptoStream(memory, encryptor, CryptoStreamMode.Write))
			{
				crypto.Write(src, 0, src.Length);
				// FlushFinalBlock writes the padded last block; reading memory before it would
				// lose up to one block of data.
				crypto.FlushFinalBlock();
				dst = memory.ToArray();
			}
		}
	}

	public static void Decrypt(byte[] src, string aesKey, out byte[] dst)
	{
		// PKCS7 only adds bytes, so the ciphertext length is always enough room for the plaintext.
		dst = new byte[src.Length];
		using (var rijndael = new RijndaelManaged())
		{
			rijndael.Padding = PaddingMode.PKCS7;
			rijndael.Mode = CipherMode.CBC;
			rijndael.KeySize = 256;
			rijndael.BlockSize = 128;

			var key = Encoding.UTF8.GetBytes(aesKey);
			var iv = Encoding.UTF8.GetBytes(AesIV);
			using (var decryptor = rijndael.CreateDecryptor(key, iv))
			using (var memory = new MemoryStream(src))
			using (var crypto = new CryptoStream(memory, decryptor, CryptoStreamMode.Read))
			{
				// Reads until the end of the plaintext: one Read may stop short of the last block.
				crypto.ReadAtLeast(dst, dst.Length, false);
			}
		}
	}
}

/// <summary>
/// システムの進行に関わる情報のI/O
/// </summary>
public static class SystemSaveData
{
	/// <summary>
	/// Unity calls this once before the first scene loads; Load has to come first because body
	/// stays null until it runs and WindowRatio reads from it.
	/// </summary>
	[RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType.BeforeSceneLoad)]
	static void OnRuntimeMethodLoad()
	{
		Debug.Log("TryLoad SystemSaveData");
		Load();
		FluffyApp.SetWindowSize(WindowRatio);
		RuntimeLog.Reset();
	}
	private static readonly string filepath = "systemdata.bin";
    /// <summary>
    /// Newtonsoft.Json builds a Body with these initializers and then overwrites only the fields
    /// found in the file, so an older file without a newer field gets the default value shown here.
    /// </summary>
    [System.Serializable]
	public class Body
    {
		public int BgmVolume = 81;
		public int SeVolume = 81;
		public int WindowRatio = 2;
		public bool ShowPlayerDamage = true;
		public bool ShowEnemyDamage = true;
		public bool Vibration = true;
		public bool IsCleared = false;
		public bool UseGamepad = false;
		[JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
		public List<CharaRace> KnownRaces = new();
		[JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
		public List<UniqueID> KnownUniques = new();
		[JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
		public List<SkillID> KnownSkills = new();
		[JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
		public List<ItemID> KnownItems = new();
		[JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
		public List<BattleCommand> KnownCommands = new();
		[JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
		public List<Formation> KnownFormations = new();
	}

	static Body body = default;

	/// <summary>
	/// Each setter changes memory and notifies listeners by property name but does not write the
	/// file; Save must be called to persist the change.
	/// </summary>
	public static int BgmVolume
	{
		set { body.BgmVolume = value; Notify(nameof(BgmVolume)); }
		get => body.BgmVolume;
	}
	public static int SeVolume
	{
		set { body.SeVolume = value; Notify(nameof(SeVolume)); }
		get => body.SeVolume;
	}
	public static int WindowRatio
	{
		set { body.WindowRatio = value; Notify(nameof(WindowRatio)); }
		get => body.WindowRatio;
	}
	public static bool ShowPlayerDamage
	{
		set { body.ShowPlayerDamage = value; Notify(nameof(ShowPlayerDamage)); }
		get => body.ShowPlayerDamage;
	}
	public static bool ShowEnemyDamage
	{
		set { body.ShowEnemyDamage = value; Notify(nameof(ShowEnemyDamage)); }
		get => body.ShowEnemyDamage;
	}
	public static bool Vibration
	{
		set { body.Vibration = value; Notify(nameof(Vibration)); }
		get => body.Vibration;
	}
	public static bool IsCleared
	{
		set { body.IsCleared = value; Notify(nameof(IsCleared)); }
		get => body.IsCleared;
	}
	public static bool UseGamepad
	{
		set { body.UseGamepad = value; Notify(nameof(UseGamepad)); }
		get => body.UseGamepad;
	}

    /// <summary>
    /// Registers the race, plus the unique and the item when they are not none, and writes the file
    /// once, only if at least one of them was new.
    /// </summary>
    public static void SetCharaKnown(in CharaData data)
	{
        bool modified = SetRaceKnown(data.Race);
        if (data.unique != UniqueID.none)
        {
            modified |= SetUniqueKnown(data.unique);
        }
        if (data.item != ItemID.none)
        {
            modified |= SetItemKnown(data.item);
        }
		if (modified) Save();
	}

	public static IEnumerable<CharaRace> KnownRaces => body.KnownRaces;

	private static bool SetRaceKnown(CharaRace race)
	{
        // Contains is a linear search, and the check keeps the list free of duplicates while the
        // returned bool tells callers whether anything new needs saving.
        if (body.KnownRaces.Contains(race)) return false;
        body.KnownRaces.Add(race);
        return true;
	}

	public static IEnumerable<UniqueID> KnownUniques => body.KnownUniques;

	public static bool SetUniqueKnown(UniqueID unique)
	{
        if (body.KnownUniques.Contains(unique)) return false;
        body.KnownUniques.Add(unique);
        return true;
	}

	public static IEnumerable<SkillID> KnownSkills => body.KnownSkills;

	public static bool SetSkillKnown(SkillID skill)
	{
        if (body.KnownSkills.Contains(skill)) return false;
        body.KnownSkills.Add(skill);
        return true;
	}

	public static IEnumerable<ItemID> KnownItems => body.KnownItems;

	public static bool SetItemKnown(ItemID item)
	{
        if (body.KnownItems.Contains(item)) return false;
        body.KnownItems.Add(item);
        return true;
	}

	public static IEnumerable<BattleCommand> KnownCommands => body.KnownCommands;

	public static bool SetCommandKnown(BattleCommand cmd)
    {
        if (body.KnownCommands.Contains(cmd)) return false;
        body.KnownCommands.Add(cmd);
        return true;
    }

	public static IEnumerable<Formation> KnownFormations => body.KnownFormations;

	public static bool SetFormationKnown(Formation formation)
    {
        if (body.KnownFormations.Contains(formation)) return false;
        body.KnownFormations.Add(formation);
        return true;
    }

	public static void Save()
	{
		// When Load finds no file, body is still null when this runs, so this path writes a fresh
		// default Body.
		if(body == null)
			body = MakeDefault();

		SaveDataIO.Save(filepath, body);
	}

	private static void Load()
	{
		// If the file fails to load, body comes back null. Only a missing file is written with a
		// default Body; a file that exists but cannot be read is left as it is.
		SaveDataIO.Load(filepath, out body);
		if(body == null)
		{
			if (SaveDataIO.IsExists(filepath))
			{
				// 読み込めなかったファイルは上書きせず、既定値で続行する
				body = MakeDefault();
				return;
			}
			// まだ何のデータもセーブされていない
			Save();
		}
	}

	private static Body MakeDefault()
	{
		return new Body();
	}

	private static void Notify(string name)
	{
		SystemSaveEventDispatcher.Instance.DispatchChanged(name);
	}
}

/// <summary>
/// イベントディスパッチャ
/// SystemSaveData.Body の変更内容を購読したいオブジェクトに伝達します
/// </summary>
class SystemSaveEventDispatcher : SingletonBehaviour<SystemSaveEventDispatcher>
{
	/// <summary>
	/// Weak references let listeners be collected without being unregistered; dead entries are
	/// removed lazily in CleanListeners.
	/// </summary>
	List<WeakReference<ISystemSaveDataListener>> listeners = new(); 

	public void RegisterListener(ISystemSaveDataListener listener)
	{
		// このクラスではweakrefで管理する
		// 登録解除されなくても問題ないようにしておく

		// 既に登録されていれば何もしない
		if(listeners.Exists((m) => {
			// Only live entries are compared, so a collected entry never blocks registering an
			// equal listener.
			return m.TryGetTarget(out var wr) && wr.Equals(listener);
		})) return;

		listeners.Add(new WeakReference<ISystemSaveDataListener>(listener));
	}

	public void UnregisterListener(ISystemSaveDataListener listener)
	{
		listeners.RemoveAll((m) => {
			return m.TryGetTarget(out var wr) && wr.Equals(listener);
		});
	}

	public void CleanListeners()
	{
		listeners.RemoveAll((m) =>
		{
			return !m.TryGetTarget(out var ml) || ml == null;
		});
	}

	public void DispatchChanged(string name)
	{
		// Pruning first keeps the loop to live targets; the list is enumerated directly, so
		// OnChanged must not register or unregister listeners during dispatch.
		CleanListeners();

		// 登録された全listenerに変更を伝える
		foreach(var m in listeners)
		{
			// A target can still be collected between pruning and this point, so it is checked
			// again.
			if (m.TryGetTarget(out var n) && n != null) {
				n.OnChanged(name);
			}
		}
	}
}
