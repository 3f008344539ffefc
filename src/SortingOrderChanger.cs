/*
 * Assigns sorting order, layer and back-to-front mode to every Cubism renderer under this object,
 * on Start and whenever the main order changes.
 */
using Live2D.Cubism.Rendering;
using UnityEngine;

public class SortingOrderChanger : MonoBehaviour
{
    [SerializeField] private int mainOrder;
    [SerializeField] private string layerName;

    /// <summary>
    /// Static, so the counter is shared by all instances and keeps rising, giving renderers
    /// distinct orders.
    /// </summary>
    public static int value = 100;

    private void Start()
    {
        SetSortingOrder();
    }

    private void Update()
    {

    }

    public void SetMainOrder(int mainOrder)
    {
        this.mainOrder = mainOrder;
        SetSortingOrder();
    }

    private void SetSortingOrder()
    {
        var renderers = gameObject.GetComponentsInChildren<CubismRenderController>();
        for (int i = 0; i < renderers.Length; i++) 
        {
            // For example, value 100 and mainOrder 2 give 10100; the next renderer gets 10200.
            renderers[i].SortingOrder = value + mainOrder * 5000;
            renderers[i].SortingLayer = "Character";
            // A non-empty layerName replaces the default "Character" layer.
            if (layerName.Length > 0)
            {
                renderers[i].SortingLayer = layerName;
            }
            renderers[i].SortingMode = CubismSortingMode.BackToFrontOrder;
            value += 100;
        }
    }
}
