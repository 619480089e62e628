using UnityEngine;

//A current arrow: its length gives the flow strength, its colour shows whether the player is in it
public class Arrow : MonoBehaviour
{
    public enum ColorName
    {
        Blue,
        Green
    }

    public float arrowLength = 1.0f;
    private ColorName color = ColorName.Blue;

    public ColorName arrowColor
    {
        get { return color; }
        set
        {
            color = value;
            if(renderer != null)
            {
                renderer.material.color = (color == ColorName.Green) ? Color.green : Color.blue;
            }
        }
    }
}
