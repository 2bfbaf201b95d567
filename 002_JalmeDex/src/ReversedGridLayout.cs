/*
 * Lays children out in a grid in reverse order by reversing the child list that the grid uses to
 * place them. That list is filled during the horizontal input pass.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ReversedGridLayout : GridLayoutGroup
{
    public bool Reversed;

    public override void CalculateLayoutInputVertical()
    {
        base.CalculateLayoutInputVertical();
    }

    public override void CalculateLayoutInputHorizontal()
    {
        base.CalculateLayoutInputHorizontal();
        ReverseChildren();
    }

    private void ReverseChildren()
    {
        // Swaps pairs from both ends toward the middle. With 5 children, middle is 2, so 0↔4 and
        // 1↔3 are swapped and index 2 stays.
        int last = rectChildren.Count, middle = last / 2;

        for (int i = 0; i < middle; i++)
        {
            RectTransform temp = rectChildren[i];
            rectChildren[i] = rectChildren[last - 1 - i];
            rectChildren[last - 1 - i] = temp;
        }

        Reversed = true;
    }
}
