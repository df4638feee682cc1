/*
 * Keeps a stack of pages with the main page at the bottom and slides between them using
 * PageComponent. Init resets the stack to just the main page. GoToPage pushes a page found by ID,
 * and Back pops one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PagesControllerComponent : MonoBehaviour
{
    public List<PageComponent> avaiabllePages;
    public PageComponent mainPage;

    /// <summary>
    /// Invoked after every successful GoToPage, so the caller can enable its back control.
    /// </summary>
    private Action enableBackAction;

    private List<PageComponent> pageStack = new List<PageComponent>();

    private void OnEnable()
    {
        mainPage.gameObject.SetActive(true);
    }

    /// <summary>
    /// Deactivates and drops every stacked page, then leaves only the main page at the origin and
    /// visible.
    /// </summary>
    public void Init(Action enableBack)
    {
        enableBackAction = enableBack;

        foreach (var item in pageStack)
        {
            item.gameObject.SetActive(false);
        }
        pageStack.Clear();

        pageStack.Add(mainPage);
        mainPage.transform.localPosition = Vector3.zero;
        gameObject.SetActive(true);
        mainPage.gameObject.SetActive(true);
    }

    public void GoToPage(string ID)
    {
        // With duplicate IDs, the first matching entry in the list wins. The same page can be
        // pushed more than once.
        var seacrhItem = avaiabllePages.Where(x => x.PageID == ID).FirstOrDefault();

        if (seacrhItem != null)
        {
            pageStack[pageStack.Count - 1].Hide();
            seacrhItem.Show();
            pageStack.Add(seacrhItem);

            if (enableBackAction != null)
            {
                enableBackAction();
            }
        }
        else
        {
            Debug.LogError("Page not found!");
        }
    }

    /// <summary>
    /// Pages are deactivated but the stack is kept; OnEnable reactivates the main page when the
    /// controller is enabled again.
    /// </summary>
    public void Hide()
    {
        foreach (var item in pageStack)
        {
            item.gameObject.SetActive(false);
        }
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Needs at least two pages on the stack, or the index after RemoveAt is -1. Returns true while
    /// more than one page remains, telling the caller whether another Back is possible.
    /// </summary>
    public bool Back()
    {
        pageStack[pageStack.Count - 1].Hide(true);
        pageStack.RemoveAt(pageStack.Count - 1);
        pageStack[pageStack.Count - 1].Show(true);

        return pageStack.Count > 1;
    }
}
