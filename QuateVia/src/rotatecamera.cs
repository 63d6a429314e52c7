using UnityEngine;

public class rotatecamera : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Turns 20 degrees per second around the local Y axis, independent of frame rate.
        transform.Rotate(0, 20 * Time.deltaTime, 0);
    }
}
