/*
 * Toggle entry holding a phone number, message and ruby amount. Selecting it switches off its
 * collider and hands it to IAPController. UnSelected switches the collider back on and clears the
 * toggle.
 */
using UnityEngine;

public class BuyBySmsToggleInfoScript : MonoBehaviour
{

    public string tel;
    public string sms;
    public int ruby = 10;
    private UIToggle toggle;

    // Use this for initialization
    void Start()
    {
        toggle = GetComponent<UIToggle>();
        // A toggle that starts on loses its collider, as Selected would leave it.
        if (toggle.value)
        {
            GetComponent<Collider>().enabled = false;
        }

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void UnSelected()
    {
        GetComponent<Collider>().enabled = true;
        toggle.value = false;
    }

    public void Selected()
    {
        GetComponent<Collider>().enabled = false;
        IAPController.Instance.SelectIAPRuby(this);
    }
}
