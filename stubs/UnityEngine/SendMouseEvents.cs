// Stand-in for the engine's mouse pass (SendMouseEvents): once a frame, before Update, the enabled cameras cast through
// Input.mousePosition, highest depth first; the nearest collider hit gets OnMouseEnter and OnMouseOver, the one left
// OnMouseExit. The cast is a Physics query at UseGlobal, so it sees triggers as the queries' global setting says.
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class SendMouseEvents
    {
        static GameObject _lastHit;

        internal static void DoSendMouseEvents()
        {
            var cameras = new List<Camera>();
            foreach (Object o in EngineLoop.FindObjects(typeof(Camera), false)) cameras.Add((Camera)o);
            cameras.Sort((a, b) => b.depth.CompareTo(a.depth));
            GameObject hit = null;
            foreach (Camera camera in cameras)
            {
                if (!camera.pixelRect.Contains(Input.mousePosition)) continue;
                Ray ray = camera.ScreenPointToRay(Input.mousePosition);
                if (!Physics.Raycast(ray, out RaycastHit info, camera.farClipPlane - camera.nearClipPlane, camera.cullingMask & camera.eventMask & Physics.DefaultRaycastLayers)) continue;
                hit = info.collider.gameObject;
                break;
            }
            if (hit != _lastHit)
            {
                if (_lastHit) _lastHit.SendMessage("OnMouseExit", SendMessageOptions.DontRequireReceiver);
                if (hit) hit.SendMessage("OnMouseEnter", SendMessageOptions.DontRequireReceiver);
            }
            if (hit) hit.SendMessage("OnMouseOver", SendMessageOptions.DontRequireReceiver);
            _lastHit = hit;
        }
    }
}
