/*
 * Sets the grid's constraint count every frame, in the editor too, to the number of active
 * children minus NumberOfChildsToIgnore, capped at MaxColumn. For example, 5 active children, 1
 * ignored and MaxColumn 3 give min(4, 3) = 3. Update does nothing until Start has cached the grid.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(GridLayoutGroup))]
public class FlexibleLayoutGrid : MonoBehaviour
{
    public int MaxColumn;

    public int NumberOfChildsToIgnore;

    private GridLayoutGroup _gridlayout;
    public void Start()
    {
        _gridlayout = GetComponent<GridLayoutGroup>();
    }

    public void Update()
    {
        if (_gridlayout == null)
        {
            return;
        }

        int activeChildCount = 0;
        foreach (Transform child in transform)
        {
            if (child.gameObject.activeInHierarchy)
            {
                activeChildCount++;
            }
        }

        activeChildCount -= NumberOfChildsToIgnore;

        _gridlayout.constraintCount = activeChildCount < MaxColumn ? activeChildCount : MaxColumn;
    }
}
