/*
 * Drags a camera across its horizontal plane with the left mouse button and steps its orthographic
 * size through zoom_list with the scroll wheel. Each frame, a press stores the world grab point
 * and holding the button shifts the camera to keep that point under the cursor.
 */
using UnityEngine;

public class DragMap : MonoBehaviour
{
    float dist;
    Vector3 MouseStart;
    // Start is called before the first frame update
    void Start()
    {
        dist = transform.position.y;
    }

    public int[] zoom_list = new int[] {500, 1000, 2000, 3000, 5000, 10000};

    int zoom_atual = 2;
    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            MouseStart = new Vector3(Input.mousePosition.x, Input.mousePosition.y, dist);
            MouseStart = GetComponent<Camera>().ScreenToWorldPoint(MouseStart);
            MouseStart.y = transform.position.y;
        }
        else if (Input.GetMouseButton(0))
        {
            Vector3 mouse_atual = new Vector3(Input.mousePosition.x, Input.mousePosition.y, dist);
            mouse_atual = GetComponent<Camera>().ScreenToWorldPoint(mouse_atual);
            mouse_atual.y = transform.position.y;
            // If the cursor maps 2 units past the grab point, the camera moves 2 units back.
            transform.position -= mouse_atual - MouseStart;
        }

        if (Input.mouseScrollDelta.y < 0)
        {
            // Scrolling down picks a larger size, zooming out; index 2 (2000) becomes 3 (3000).
            zoom_atual++;
        }else if (Input.mouseScrollDelta.y > 0)
        {
            zoom_atual--;
        }
        
        if (zoom_atual < 0) zoom_atual = 0;
        // The upper clamp is the last size of zoom_list, whatever its length.
        if (zoom_atual > zoom_list.Length - 1) zoom_atual = zoom_list.Length - 1;

        GetComponent<Camera>().orthographicSize = zoom_list[zoom_atual];
    }
}
