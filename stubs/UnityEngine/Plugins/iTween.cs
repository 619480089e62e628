// Stand-in for the iTween plug-in: RectUpdate, each field of a rect eased toward its target at speed per second.
using UnityEngine;

public class iTween
{
	public static Rect RectUpdate(Rect currentValue, Rect targetValue, float speed)
	{
		return new Rect(FloatUpdate(currentValue.x, targetValue.x, speed), FloatUpdate(currentValue.y, targetValue.y, speed),
			FloatUpdate(currentValue.width, targetValue.width, speed), FloatUpdate(currentValue.height, targetValue.height, speed));
	}

	static float FloatUpdate(float current, float target, float speed)
	{
		return current + (target - current) * speed * Time.deltaTime;
	}
}
