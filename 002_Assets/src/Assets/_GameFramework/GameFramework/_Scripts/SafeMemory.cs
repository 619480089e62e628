/*
 * Holds named float and int values in memory only as encrypted text. Each write turns the number
 * into invariant-culture text, encrypts it with Rijndael under a fixed key and IV, and stores the
 * Base64 result in one of two hashtables. Reads decrypt and parse the text back, and the Add
 * methods combine a read with a write. A single shared instance is created on first access through
 * Instance or createInstance.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public class SafeMemory
{
	public static SafeMemory _instance;

	/// <summary>
	/// Floats and ints live in separate tables, so the same name can hold one of each.
	/// </summary>
	private Hashtable hashFloats = new Hashtable();
	private Hashtable hashInts = new Hashtable();

	# region singleton stuff
	
	
	
	public static SafeMemory Instance
	{
		get
		{
			return createInstance();
		}
	}
	
	
	public static SafeMemory createInstance()
	{
		if (_instance == null)
		{
			_instance = new SafeMemory();
		}
		
		return _instance;
	}

	# endregion

	# region Public methods

	public float AddToFloat(string name, float value)
	{
		// The Hashtable indexer gives null for a missing key, so the first add only stores the
		// value. After SetFloat("score", 10), AddToFloat("score", 2.5f) stores and returns 12.5.
		if (hashFloats[name] == null)
		{
			return SetFloat(name, value);
		}
		else
		{
			string decryptValue = Decrypt(hashFloats[name].ToString());
			float fvalue = float.Parse(decryptValue, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			return SetFloat(name, fvalue + value );
		}
	}
	
	public float SetFloat(string name, float value)
	{	
		hashFloats[name] = Encrypt(value.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
		return value;
	}
	
	public float GetFloat(string name)
	{
		// Missing names, and values stored as empty strings, read as 0.
		if (!String.IsNullOrEmpty((string) hashFloats[name]))
		{
			return float.Parse(Decrypt((string) hashFloats[name]), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
		}
		return 0f;
	}

	public int AddToInt(string name, int value)
	{
		if (hashInts[name] == null)
		{
			return SetInt(name, value);
		}
		else
		{
			string decryptValue = Decrypt((string) hashInts[name]);
			int ivalue = int.Parse(decryptValue, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			// The sum uses C#'s default unchecked arithmetic unless the project enables overflow
			// checks, in which case int.MaxValue + 1 would wrap to int.MinValue.
			return SetInt(name, ivalue + value);
		}
	}
	
	public int SetInt(string name, int value)
	{
		hashInts[name] = Encrypt(value.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
		return value;
	}
	
	public int GetInt(string name)
	{
		if (!String.IsNullOrEmpty((string) hashInts[name]))
		{
			return int.Parse(Decrypt((string) hashInts[name]), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
		}
		return 0;
	}

	# endregion

	# region PRIVATE Encryption
	// This size of the IV (in bytes) must = (keysize / 8).  Default keysize is 128, so IV must be 16 bytes long.
	private static string k1 = "1234567812345678";
	
	// This constant is used to determine the keysize of the encryption algorithm.  Must be 16 or 32 bytes.
	private static string k2 = "12345678123456781234567812345678"; // 32 bytes

	private static string Encrypt( string data ) 
	{
		if (String.IsNullOrEmpty(data)) return String.Empty;

		Rijndael rijndaelCipher = Rijndael.Create();
		
		// Zero padding fills the final block with zero bytes; Decrypt repeats the same padding, IV
		// and key so the round trip matches.
		rijndaelCipher.Padding = PaddingMode.Zeros;
		rijndaelCipher.IV = Encoding.ASCII.GetBytes( k1 );
		rijndaelCipher.Key = Encoding.ASCII.GetBytes( k2 );
		
		// Text is encoded as UTF-16 (Encoding.Unicode), and Decrypt decodes with the same
		// encoding.
		byte[] dataBytes = Encoding.Unicode.GetBytes( data );
		MemoryStream memoryStream = new MemoryStream();
		CryptoStream cryptoStream = new CryptoStream(memoryStream, rijndaelCipher.CreateEncryptor(), CryptoStreamMode.Write);
		cryptoStream.Write(dataBytes, 0, dataBytes.Length);
		// FlushFinalBlock writes the padded last block, so the memory stream is read only after it
		// has run.
		cryptoStream.FlushFinalBlock();
		cryptoStream.Close();
		byte[] cipheredBytes = memoryStream.ToArray();
		memoryStream.Close();
		
		return Convert.ToBase64String(cipheredBytes);
	}
	
	private static string Decrypt( string data ) 
	{
		if (String.IsNullOrEmpty(data)) return String.Empty;

		byte[] utf8EncodedData = Convert.FromBase64String( data );
		// Input that decodes to fewer than 8 bytes is rejected, and malformed Base64 already
		// throws inside FromBase64String.
		if (utf8EncodedData.Length < 8) 
		{
			throw new ArgumentException("Invalid input data");
		}
		
		Rijndael rijndaelCipher = Rijndael.Create();
		rijndaelCipher.Padding = PaddingMode.Zeros;
		rijndaelCipher.IV = Encoding.ASCII.GetBytes( k1 );
		rijndaelCipher.Key = Encoding.ASCII.GetBytes( k2 );
		MemoryStream memoryStream = new MemoryStream(); // Writing data to the stream means that we do not need to know the final length of the buffer to pass to it when we encrypt...
		CryptoStream cryptoStream = new CryptoStream(memoryStream, rijndaelCipher.CreateDecryptor(), CryptoStreamMode.Write);
		cryptoStream.Write(utf8EncodedData, 0, utf8EncodedData.Length);
		cryptoStream.FlushFinalBlock();
		cryptoStream.Close();
		byte[] clearBytes = memoryStream.ToArray();
		memoryStream.Close();
		// Zero padding is not stripped on decryption, so the decoded text can end with NUL
		// characters.
		return Encoding.Unicode.GetString(clearBytes);
	}

	#endregion
}
