/*
 * Wraps a registry subkey call, an Assimp mesh normals query, thread start and sizing of a WPF
 * element chosen by two codes.
 */
namespace Geometry
{
	[System.Reflection.DefaultMember("Item")]
	public class RegistryMeshList : ChangeNotifyingCollection
	{
		internal static Microsoft.Win32.RegistryKey CreateSubKey(Microsoft.Win32.RegistryKey key, string name, int code1, int code2)
		{
			return key.CreateSubKey(name);
		}

		internal static bool HasNormals(Assimp.ManagedAssimp.Mesh mesh, int code1, int code2)
		{
			return mesh.hasNormals();
		}

		internal static void ApplyDimension(System.Windows.FrameworkElement element, double value, int code1, int code2)
		{
			// The XOR picks the property: for example codes 1 and 79 give 78, setting Height; 79
			// sets MinHeight; anything else sets Width.
			switch (code2 ^ code1)
			{
			case 78:
				element.Height = value;
				break;
			case 79:
				element.MinHeight = value;
				break;
			default:
				element.Width = value;
				break;
			}
		}

		internal static void StartThread(System.Threading.Thread thread, object parameter, int code1, int code2)
		{
			thread.Start(parameter);
		}
	}
}
