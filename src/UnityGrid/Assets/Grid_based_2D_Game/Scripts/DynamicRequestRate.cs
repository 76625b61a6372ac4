using UnityEngine;

public class DynamicRequestRate : MonoBehaviour
{
    RequetsGenerator rg;

    public float peakTime;
    float maxRequestsPerHour;

    // Start is called before the first frame update
    void Start()
    {
        rg = GetComponent<RequetsGenerator>();
        // Captured once at Start, so later edits to the generator rate are overwritten every
        // frame.
        maxRequestsPerHour = rg.requestsPerHour;
    }

    // Update is called once per frame
    void Update()
    {
        float peakTime = this.peakTime * Mathf.PI;
        float currentTime = Game.Instance.GetTimeOfDayAsFractionOfDayPassed() * Mathf.PI;
        // Rate = max × cos²(π(peak − t)), both as fractions of a day: the full rate at peak, zero
        // half a day away.
        rg.requestsPerHour = maxRequestsPerHour * Mathf.Cos(peakTime - currentTime) * Mathf.Cos(peakTime - currentTime);
    }
}
