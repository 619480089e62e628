using UnityEngine;
using System.Collections.Generic;

// A henchman's cladding: the hero items on its connectors (built as a boss's), which come off when it dies.
// The connector numbers passed in (toBlowUp) are the pieces that are blown up in place rather than thrown off.
public class EnemyArmour : BossArmour
{
	private const float pieceSpeed = 3f;
	private const float pieceLifeTime = 3f;

	// Throws off one random piece; false once only the pieces to blow up are left.
	public bool shedRandomArmourPiece(int[] toBlowUp)
	{
		List<Transform> pieces = findPieces(toBlowUp, false);

		if (pieces.Count == 0)
		{
			return false;
		}

		throwOff(pieces[Random.Range(0, pieces.Count)], 1f);
		return true;
	}

	public void detonate(int[] toBlowUp)
	{
		detonate(1f, toBlowUp);
	}

	// Throws every piece off with the given force and blows up the listed ones.
	public void detonate(float force, int[] toBlowUp)
	{
		foreach (Transform piece in findPieces(toBlowUp, true))
		{
			Destroy(piece.gameObject);
		}

		foreach (Transform piece in findPieces(toBlowUp, false))
		{
			throwOff(piece, force);
		}
	}

	private List<Transform> findPieces(int[] toBlowUp, bool blownUp)
	{
		List<Transform> pieces = new List<Transform>();

		foreach (KeyValuePair<int, GameObject> connector in connectors)
		{
			if (connector.Value == null || (System.Array.IndexOf(toBlowUp, connector.Key) >= 0) != blownUp)
			{
				continue;
			}

			foreach (Transform piece in connector.Value.transform)
			{
				pieces.Add(piece);
			}
		}

		return pieces;
	}

	private void throwOff(Transform piece, float force)
	{
		Vector3 direction = (piece.position - transform.position).normalized + Vector3.up;

		piece.parent = null;

		Rigidbody body = piece.gameObject.AddComponent<Rigidbody>();
		body.velocity = direction * pieceSpeed * force;

		Destroy(piece.gameObject, pieceLifeTime);
	}
}
