using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A vertical scroll list that loads more rows in pages: scrolled down to its bottom it calls the
/// next-page action. After a call it waits for PageLoadComplete before it asks again, so one page
/// is requested at a time.
/// </summary>
public class ScrollRectPaged : ScrollRect
{
    // How close to an end (in normalized position) counts as reaching it.
    private const float EndMargin = 0.01f;

    private Action _nextPageAction;
    private bool _isListening;
    private bool _isLoading;
    // The position at the last change, from where the list stood when shown; NaN without content.
    private float _lastPosition = float.NaN;

    /// <summary>
    /// Sets the next-page action. No caller hands in a previous-page action (one passes null),
    /// so previous is not used.
    /// </summary>
    public void SetActions(Action next, Action previous = null)
    {
        _nextPageAction = next;
        if (!_isListening)
        {
            _isListening = true;
            onValueChanged.AddListener(OnScrolled);
        }
    }

    /// <summary>
    /// The page asked for has arrived, so reaching an end may ask for the next one.
    /// </summary>
    public void PageLoadComplete()
    {
        _isLoading = false;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        _lastPosition = content != null ? verticalNormalizedPosition : float.NaN;
    }

    /// <summary>
    /// The lists start again from their first page when shown, so a page still awaited (or one
    /// whose request failed) no longer blocks the pager.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        _isLoading = false;
        _lastPosition = float.NaN;
    }

    private void OnScrolled(Vector2 position)
    {
        float last = _lastPosition;
        _lastPosition = position.y;
        if (_isLoading)
        {
            return;
        }
        // Only a move towards the bottom asks for a page.
        if (_lastPosition <= EndMargin && _lastPosition < last && _nextPageAction != null)
        {
            _isLoading = true;
            _nextPageAction();
        }
    }
}
