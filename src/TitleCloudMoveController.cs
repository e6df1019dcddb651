/*
 * Scrolls two screen objects together every frame. Once one of them passes the destroy point's x,
 * it is moved 768 units behind the other, so the pair loops without end in either direction.
 */
using UnityEngine;

public class TitleCloudMoveController : MonoBehaviour {
    public enum MoveDirection { LEFT, RIGHT }
    public MoveDirection moveDirection;
    public GameObject screen1;
    public GameObject screen2;

    public Transform screenDestroyPoint;
    public Transform screenSpawnPoint;

    /// <summary>
    /// Units added per LateUpdate, with no scaling by frame time.
    /// </summary>
    private float speed = 2;

    void Start () {

    }

    void LateUpdate () {
        if (moveDirection == MoveDirection.LEFT)
        {
            screen1.transform.localPosition += Vector3.left * speed;
            screen2.transform.localPosition += Vector3.left * speed;
            if (screen1.transform.localPosition.x < screenDestroyPoint.localPosition.x)
            {                
                // The new position is built from x alone, so y and z become 0; with screen2 at x
                // 100, screen1 jumps to 868.
                screen1.transform.localPosition = Vector3.right * (screen2.transform.localPosition.x + 768);
            }
            else if (screen2.transform.localPosition.x < screenDestroyPoint.localPosition.x)
            {
                screen2.transform.localPosition = Vector3.right * (screen1.transform.localPosition.x + 768);
            }
        }
        else       
        {
            screen1.transform.localPosition += Vector3.right * speed;
            screen2.transform.localPosition += Vector3.right * speed;
            // When moving right, the destroy point acts as a right-hand limit, and the screen that
            // passes it is placed 768 units to the left of the other.
            if (screen1.transform.localPosition.x > screenDestroyPoint.localPosition.x)
            {
                // Only x is kept, as above; screen2 at x 2 puts screen1 at -766.
                screen1.transform.localPosition = Vector3.right * (screen2.transform.localPosition.x - 768);
            }
            else if (screen2.transform.localPosition.x > screenDestroyPoint.localPosition.x)
            {
                screen2.transform.localPosition = Vector3.right * (screen1.transform.localPosition.x - 768);
            }
        }
    }
}
