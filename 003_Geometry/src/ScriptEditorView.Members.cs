namespace Geometry
{
	/// <summary>
	/// The helpers built code calls on ScriptEditorView, copied from Options.cs; ScriptEditorView.xaml stays built.
	/// </summary>
	public partial class ScriptEditorView
	{
		internal static Assimp.ManagedAssimp.Mesh GetMesh(Assimp.ManagedAssimp.Scene scene, int index, int key1, int key2)
		{
			return scene.getMesh(index);
		}
	}
}
