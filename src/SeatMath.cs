using UnityEngine;

// Seat counting of the stadium crowd (CStadiumDesc).
internal static class SeatMath
{
	// The chairs of a bench plane: each quad of its mesh is one tile of the chair texture, which
	// shows chairsPerRow chairs side by side. The seat object itself is not needed for the count.
	internal static int CountChairs(Transform seat, Mesh mesh, int chairsPerRow)
	{
		return mesh.triangles.Length / 6 * chairsPerRow;
	}
}
