using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A vertical scroll list that loads more rows in pages: scrolled down to its bottom it calls the
/// next-page action, scrolled up to its top the previous-page action when there is one. After a
/// call it waits for PageLoadComplete before it asks again, so one page is requested at a time.
/// </summary>
public class ScrollRectPaged : ScrollRect
{
    // How close to an end (in normalized position) counts as reaching it.
    private const float EndMargin = 0.01f;

    private Action _nextPageAction;
    private Action _previousPageAction;
    private bool _isListening;
    private bool _isLoading;
    // The position at the last change, from where the list stood when shown; NaN without content.
    private float _lastPosition = float.NaN;

    public void SetActions(Action next, Action previous = null)
    {
        _nextPageAction = next;
        _previousPageAction = previous;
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
        // Only a move towards an end asks for a page.
        if (_lastPosition <= EndMargin && _lastPosition < last && _nextPageAction != null)
        {
            _isLoading = true;
            _nextPageAction();
        }
        else if (_lastPosition >= 1 - EndMargin && _lastPosition > last && _previousPageAction != null)
        {
            _isLoading = true;
            _previousPageAction();
        }
    }
}
