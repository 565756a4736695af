namespace Geometry
{
	/// <summary>
	/// Helpers the obfuscator moved into this class; the two trailing ints of each call are
	/// ignored, except where the one helper stands for two framework calls.
	/// </summary>
	public partial class ElementInfo
	{
		internal static System.Reflection.Assembly LoadAssemblyFromFile(string path, int key1, int key2)
		{
			return System.Reflection.Assembly.LoadFrom(path);
		}

		internal static int GetMeshCount(Assimp.ManagedAssimp.Node node, int key1, int key2)
		{
			return node.getNumMeshes();
		}

		/// <summary>
		/// The store's Encrypt and Decrypt both build their transform here with the key and IV
		/// they are given; the keys tell the two apart (XOR 104 in Encrypt, 103 in Decrypt).
		/// </summary>
		internal static System.Security.Cryptography.ICryptoTransform CreateCryptoTransform(System.Security.Cryptography.SymmetricAlgorithm algorithm, byte[] key, byte[] iv, int key1, int key2)
		{
			if ((key1 ^ key2) == 103)
			{
				return algorithm.CreateDecryptor(key, iv);
			}
			return algorithm.CreateEncryptor(key, iv);
		}
	}
}
