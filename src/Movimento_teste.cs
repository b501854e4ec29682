using UnityEngine;

public class Movimento_teste : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Moves the object 3 units per second on local -x and 5 on local -z, independent of frame
        // rate.
        this.transform.Translate(-Time.deltaTime*3, 0, -Time.deltaTime*5);
    }
}
