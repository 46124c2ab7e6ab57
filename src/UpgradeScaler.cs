/*
 * On Start, stores the world-space scale of the RectTransform on the object tagged "Finish".
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeScaler : MonoBehaviour
{
    private Vector3 canvasScale;

    void Start()
    {
        canvasScale = GameObject.FindGameObjectWithTag("Finish").GetComponent<RectTransform>().lossyScale;
    }
}
