/*
 * Test scene load and motion helper. It spawns 3000 copies of a prefab at start, then optionally
 * slides this object along world x around its start point and spins it about the left axis.
 */
using UnityEngine;

public class PickupParentMover : MonoBehaviour
{
    public bool DoMove;
    public bool DoRotate;

    private Vector3 startPosition;
    public float speed = 1.0f;
    float angle;
    public GameObject prefabToInst;

    void Start()
    {
        startPosition = transform.position;
        for (int i = 0; i < 3000; i++)
        {
            Instantiate(prefabToInst);
        }
    }

    void Update()
    {
        if (DoMove)
        {
            // PingPong runs 0 to 1 and back over 1/speed seconds each way. At speed 1 and t = 1.5
            // it gives 0.5, which puts the object at startPosition, between the +1 and −1 x
            // extremes.
            float time = Mathf.PingPong(Time.time * speed, 1.0f);
            transform.position = Vector3.Lerp(startPosition + Vector3.right, startPosition - Vector3.right, time);
        }

        if (DoRotate)
        {
            transform.Rotate(Vector3.left, 0.2f);
        }

    }
}
