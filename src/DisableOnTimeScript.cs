/*
 * Deactivates the game object waitingTime seconds after each enable; disabling it sooner cancels
 * that pending deactivation.
 */
using UnityEngine;

public class DisableOnTimeScript : MonoBehaviour 
{
    public float waitingTime;

    void Start()
    {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
    void OnEnable()
    {
        // Zero or negative waitingTime schedules nothing, leaving the object active.
        if (waitingTime > 0)
        {
            Invoke("DisableObject", waitingTime);
        }
    }
    void DisableObject()
    {
        gameObject.SetActive(false);
    }
    void OnDisable()
    {
        if (IsInvoking("DisableObject"))
        {
            CancelInvoke("DisableObject");
        }
    }
}
