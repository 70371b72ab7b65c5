/*
 * Spins this transform around z at RotationAmount degrees per second, scaled by frame time. Z is
 * wrapped back into 0–360 after each step, so 359 plus 3 becomes 2.
 */
using UnityEngine;

public class Rotator : MonoBehaviour
{
    public bool ClockWise = false;
    public float RotationAmount = 90f;

    // Update is called once per frame
    void Update()
    {
        var rot = transform.rotation.eulerAngles;

        if (ClockWise == true)
        {
            rot.z -= RotationAmount * Time.deltaTime;
        }
        else
        {
            rot.z += RotationAmount * Time.deltaTime;
        }

        if(rot.z > 360)
        {
            rot.z -= 360;
        }
        else if (rot.z < 0)
        {
            rot.z += 360;
        }

        transform.eulerAngles = rot;
    }
}
