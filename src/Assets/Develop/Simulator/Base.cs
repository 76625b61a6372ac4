/*
 * Holds a base's ID and the set of ambulances allocated to it. Registration with the manager
 * happens only when something calls Register, and the set ignores duplicate adds.
 */
using System.Collections.Generic;
using UnityEngine;

public class Base : MonoBehaviour
{
    public int ID { get; private set; }

    public int initialAllocationPercentage = 100;
    public HashSet<Ambulance> allocatedAmbulances = new HashSet<Ambulance>();

    public void Register()
    {
        ID = ERSManager.Instance.RegisterBase(this);
        Debug.Log("Registered base. id no: " + ID);
    }

    public void AddAmbulance(Ambulance a)
    {
        allocatedAmbulances.Add(a);
    }

    public void RemoveAmbulance(Ambulance a)
    {
        allocatedAmbulances.Remove(a);
    }

    // Update is called once per frame
    void Update()
    {
    }
}
