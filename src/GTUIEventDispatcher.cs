/*
 * Relays NGUI's OnPress and OnClick messages from the widget it sits on to the registered
 * delegates, and ignores a message whose delegate is unset.
 */
using System;
using UnityEngine;

/// <summary>
/// 挂在控件上, 把NGUI的事件转给注册者
/// </summary>
public class GTUIEventDispatcher : MonoBehaviour
{
    public class Event
    {
        public bool press_is_down;
    }

    public Action<Event> onPress;
    public Action onClick;

    void OnPress(bool isDown)
    {
        if (onPress != null)
        {
            Event e = new Event();
            e.press_is_down = isDown;
            onPress(e);
        }
    }

    void OnClick()
    {
        if (onClick != null)
        {
            onClick();
        }
    }
}
