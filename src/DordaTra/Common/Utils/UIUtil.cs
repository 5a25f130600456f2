/*
 * Reports whether a screen position lies over a UI element hit by the current EventSystem's
 * raycasters, ignoring objects tagged "Ignore Raycast".
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DordaTra.Common.Utils
{
    public static class UIUtil
    {

        public static bool IsPointerOverUIObject(Vector2 screenPosition)
        {
            // Referencing this code for GraphicRaycaster
            // the ray cast appears to require only eventData.position.
            var eventDataCurrentPosition = new PointerEventData(EventSystem.current);
            eventDataCurrentPosition.position = new Vector2(screenPosition.x, screenPosition.y);

            List<RaycastResult> results = new List<RaycastResult>();
            // Needs an active EventSystem in the scene; RaycastAll fills results with the hits
            // from all raycasters.
            EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
            bool overUI = false;
            // The first hit not tagged "Ignore Raycast" gives true; no hits, or only tagged ones,
            // give false.
            for (int i = 0, len = results.Count; i < len; i++)
            {
                if (!results[i].gameObject.CompareTag("Ignore Raycast"))
                {
                    overUI = true;
                    break;
                }
            }
            return overUI;
        }
    }
}
