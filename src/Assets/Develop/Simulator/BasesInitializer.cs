using UnityEngine;

public class BasesInitializer : MonoBehaviour
{
    public Base[] bases;

    /// <summary>
    /// Registers the bases in array order during Awake, before any Start runs.
    /// </summary>
    private void Awake()
    {
        foreach (var b in bases)
        {
            b.Register();
        }
    }

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
