/*
 * Hides its GameObject 1.5 seconds after each activation, or at once through CloseSelf; disabling
 * cancels the pending timer, so re-enabling restarts the full wait.
 */
using UnityEngine;
using System.Collections;

public class WarningController : MonoBehaviour
{

    void OnEnable()
    {
        StartCoroutine("WaitTime");
    }

    void OnDisable()
    {
        StopCoroutine("WaitTime");
    }

    IEnumerator WaitTime()
    {
        yield return new WaitForSeconds(1.5f);
        if(this.gameObject.activeSelf)
        {
            this.gameObject.SetActive(false);
        }
    }

    public void CloseSelf()
    {
        if(gameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }
    }
    
}
