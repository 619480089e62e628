using UnityEngine;

[AddComponentMenu("Effects/Simple Rotate")]
public class SimpleRotate : MonoBehaviour
{
	public bool yAxis = true;
	public bool zAxis = false;

	// degrees a second, plus a random part of up to variableIncriment chosen by init()
	public float baseIncrement = 60f;
	public float variableIncriment = 0f;

	private float increment;

	public void init()
	{
		increment = baseIncrement + Random.Range(-variableIncriment, variableIncriment);
	}

	void Update()
	{
		float angle = increment * Time.deltaTime;
		transform.Rotate(new Vector3(0f, yAxis ? angle : 0f, zAxis ? angle : 0f));
	}
}
