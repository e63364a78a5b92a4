/*
 * Lets pointer events reach objects behind this one: each down, up or click it handles is raised
 * again on every other object the EventSystem raycast finds under the pointer. On pointer up,
 * submit is raised on them before pointer up.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class RayCasterPass : MonoBehaviour,
    IPointerDownHandler,IPointerUpHandler, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
        PassEvent(eventData, ExecuteEvents.pointerClickHandler);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        PassEvent(eventData, ExecuteEvents.pointerDownHandler);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        PassEvent(eventData, ExecuteEvents.submitHandler);
        PassEvent(eventData, ExecuteEvents.pointerUpHandler);
    }

    public void PassEvent<T>(PointerEventData data, ExecuteEvents.EventFunction<T> function)
       where T : IEventSystemHandler
    {
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(data, results);
        GameObject current = data.pointerCurrentRaycast.gameObject;
        for (int i = 0; i < results.Count; i++)
        {
            // Skips the topmost hit, which the event was already routed through;
            // ExecuteEvents.Execute calls only that object's own handlers and does not bubble to
            // parents.
            if (current != results[i].gameObject)
            {
                ExecuteEvents.Execute(results[i].gameObject, data, function);
            }
        }
    }
}
