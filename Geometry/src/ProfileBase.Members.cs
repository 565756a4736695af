namespace Geometry {
	/// <summary>
	/// The contact test under the names the toolpath callers use.
	/// </summary>
	public partial class ProfileBase {
		public bool Collides(ref Box3D box, MeshFace face) {
			return this.StepCandidate(ref box, face);
		}

		public bool TouchesFace(ref Box3D box, MeshFace face) {
			return this.StepCandidate(ref box, face);
		}
	}
}
