/*
 * Relays the EventSystem's begin-drag, drag and end-drag callbacks to UnityEvents that can be
 * wired in the Inspector, dropping the pointer data so listeners take no arguments.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace CyviLin.Extension
{
    public class UIDragEvent : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Serializable subclasses let Unity store these events and show them on the component.
        /// </summary>
        [Serializable]
        public class MyOnBeginDrag : UnityEvent {}
        [Serializable]
        public class MyOnDrag : UnityEvent {}
        [Serializable]
        public class MyOnEndDrag : UnityEvent {}

        public MyOnBeginDrag _OnBeginDrag;
        public MyOnDrag _OnDrag;
        public MyOnEndDrag _OnEndDrag;

        public void OnBeginDrag(PointerEventData data)
        {
            _OnBeginDrag.Invoke();
        }

        public void OnDrag(PointerEventData data)
        {
            _OnDrag.Invoke();
        }

        public void OnEndDrag(PointerEventData data)
        {
            _OnEndDrag.Invoke();
        }
    }
}
