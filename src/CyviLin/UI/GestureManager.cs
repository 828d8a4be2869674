using UnityEngine;
using UnityEngine.Events;
using System.Collections;

namespace CyviLin.UI
{
    // The manager responsible for interpreting user gestures.
    public class GestureManager : MonoBehaviour
    {
        // The action can be either a button press, a release or holding
        private enum Action
        {
            Down,
            Up,
            Hold
        }

        // Internal status of the manager regarding a given action
        private enum Status
        {
            Idle,
            InProgress,
            PanInProgress,
            ClickInProgress,
        }

        // The camera used to determine where and what in that camera the user touched/clicked
        public Camera Camera;

        // How much time in seconds until a second click is considered a double click
        public float doubleClickThreshold = .3f;

        // How much time in seconds until a hold/press is considered a long press
        public float longTouchThreshold = .4f;

        // How much pixels should the mouse/touch move to be considered a pan and not a button press or click
        public float panThreshold = 1f;

        // Keyboard panning speed
        public float KeyboardSpeed = 5f;

        // Gets the actual time. Realtime since start of the game because
        // realtime is not affected by timescale (pauses included)
        private static float ActualTime
        {
            get
            {
                return Time.realtimeSinceStartup;
            }
        }

        // The current status of the user's touch/mouse/keys
        private Status status;

        // The time (from start of game) when the action was triggered
        private float startOfAction;

        // The position where the mouse/touch/keys were originally triggered
        private Vector3 originOfAction;

        // Reference to the coroutine handling the double tap logic, if a coroutine is in progress
        private Coroutine crWaitForDoubleClick;

        // The event fired when the mouse or touch is pressed and released in short time in the same position
        public GestureClickEvent OnClick;

        // The event fired when two clicks happen across short time
        public GestureClickEvent OnDoubleClick;

        // The event fired when the mouse or touch is held in time and is not panning
        public GestureClickEvent OnLongClick;

        // The event fired when the mouse or touch is held and moved across a certain distance
        public GesturePanEvent OnPan;

        // The event fired when keyboard buttons are pressed
        public GestureKeyboardPanEvent OnKeyboardPan;
        
        // When the manager wakes up, set some initial state
        private void Awake()
        {
            status = Status.Idle;
            startOfAction = 0;
            originOfAction = Vector3.zero;
        }
        
        // On a per frame basis, evaluate if user interface a given device type
        private void Update()
        {
            // Mobile builds read only touches. Other platforms read mouse and keyboard together.
            if (Application.isMobilePlatform)
            {
                if (IsTouchAvailable())
                    ReadTouchActions();
            }
            else
            {
                if (IsMouseAvailable())
                    ReadMouseActions();

                if (IsKeyboardAvailable())
                    ReadKeyboardActions();
            }
        }

        // The user has lifted his finger (mouse or touch)
        // Check what he was doing to determine a proper action
        private void ParseAction(Action action, int source, Vector3 endOfAction)
        {
            // It needs to move a considerable distance to be considered a pan if it has not started as a pan
            float dist = Vector3.Distance(endOfAction, originOfAction)/10;

            // The distance is divided by 10, so panThreshold 1 means 10 pixels. Once a pan starts,
            // any later movement keeps it a pan.
            if (dist < panThreshold && status != Status.PanInProgress)
            {
                status = Status.ClickInProgress;

                if (action == Action.Hold)
                {
                    // The time elapsed since the press began
                    float timeHeld = ActualTime - startOfAction;

                    if (timeHeld >= longTouchThreshold)
                    {
                        // The status returns to Idle, so while the button stays down the next Hold
                        // starts a new gesture and the long click fires again.
                        OnLongClick.Invoke(source, endOfAction);
                        status = Status.Idle;
                    }
                }

                if (action == Action.Up)
                {
                    // A pending wait means this release is the second click within
                    // doubleClickThreshold.
                    if (crWaitForDoubleClick != null)
                    {
                        StopCoroutine(crWaitForDoubleClick);
                        crWaitForDoubleClick = null;
                        OnDoubleClick.Invoke(source, endOfAction);
                        status = Status.Idle;
                    }
                    else if (OnDoubleClick.GetPersistentEventCount() > 0)
                    {
                        crWaitForDoubleClick = StartCoroutine(WaitForDoubleClick(source, endOfAction));
                    }
                    else
                    {
                        OnClick.Invoke(source, endOfAction);
                        status = Status.Idle;
                    }
                }
            }
            else
            {
                // Without a camera the delta is in screen pixels. With one it is in world units.
                Vector3 delta;
                if (Camera == null)
                    delta = endOfAction - originOfAction;
                else
                    delta = Camera.ScreenToWorldPoint(endOfAction) - Camera.ScreenToWorldPoint(originOfAction);

                // Hold calls reset originOfAction after each call, so this is the movement since
                // the last frame, not since the press.
                OnPan.Invoke(source, endOfAction, delta);
                status = Status.PanInProgress;
            }
        }

        // Simple waiting to check if a given event was a double click
        private IEnumerator WaitForDoubleClick(int source, Vector3 endOfAction)
        {
            yield return new WaitForSeconds(doubleClickThreshold);
            // Cleared before OnClick so that a click starting in a listener is not taken as a
            // double click.
            crWaitForDoubleClick = null;
            OnClick.Invoke(source, endOfAction);
            status = Status.Idle;
        }

        #region KEYBOARD INPUT

        private static bool IsKeyboardAvailable()
        {
            return  Input.anyKey;
        }

        private void ReadKeyboardActions()
        {
            // Scaled by orthographicSize so the pan speed follows the zoom. Example: axis 1, size
            // 10 and speed 5 give 2 per frame. This needs Camera to be set.
            var x = Input.GetAxis("Horizontal")*Camera.orthographicSize/KeyboardSpeed;
            var y = Input.GetAxis("Vertical")*Camera.orthographicSize/KeyboardSpeed;
            
            if (x != 0 || y != 0)
            {
                OnKeyboardPan.Invoke(new Vector3(x,y,0));
            }
        }

        #endregion
        
        #region MOUSE INPUT

        // Returns if the mouse is over the game window 
        private static bool IsMouseAvailable()
        {
            return (new Rect(0, 0, Screen.width, Screen.height)).Contains(Input.mousePosition);
        }

        // This should only be reachable on non-mobile devices
        private void ReadMouseActions()
        {
            if (status == Status.Idle)
            {
                // Only the first frame of a press starts the gesture, so it is not parsed until
                // the next frame.
                if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2))
                {
                    status = Status.InProgress;
                    startOfAction = ActualTime;
                    originOfAction = Input.mousePosition;
                    return;
                }
            }

           
            // Only one button is handled per frame, and the left button takes priority.
            if (Input.GetMouseButtonUp(0))
                MouseButtonUp(0);
            else if (Input.GetMouseButton(0))
                MouseButtonHold(0);
            else if (Input.GetMouseButtonUp(1))
                MouseButtonUp(1);
            else if (Input.GetMouseButton(1))
                MouseButtonHold(1);
            else if (Input.GetMouseButtonUp(2))
                MouseButtonUp(2);
            else if (Input.GetMouseButton(2))
                MouseButtonHold(2);
        }

        // Read the status of a mouse button (0 left, 1 right, 2 middle) when it is released
        private void MouseButtonUp(int button)
        {
            // Do nothing if it wasnt pressed down
            if (status == Status.Idle)
                return;

            // Releasing after a pan fires no click and only ends the gesture.
            if (status == Status.PanInProgress)
            {
                status = Status.Idle;
                return;
            }

            ParseAction(Action.Up, button, Input.mousePosition);
        }

        // Read the status of a mouse button (0 left, 1 right, 2 middle) when it is held down
        private void MouseButtonHold(int button)
        {
            // Do nothing if it wasnt pressed down
            if (status == Status.Idle)
                return;

            // Check if the user is holding the click
            ParseAction(Action.Hold, button, Input.mousePosition);
            // The origin moves with the pointer, so the pan distance check applies to movement
            // from frame to frame.
            originOfAction = Input.mousePosition;
        }

        #endregion

        #region TOUCH INPUT

        //Returns if there is at least one touch in the device
        private static bool IsTouchAvailable()
        {
            return Input.touchCount > 0;
        }

        // This should only be reachable on mobile devices
        private void ReadTouchActions()
        {
            // First read for new touches
            if (status == Status.Idle && Input.touchCount == 1)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Began)
                {
                    status = Status.InProgress;
                    startOfAction = ActualTime;
                    originOfAction = Input.GetTouch(0).position;
                    return;
                }
            }

            if (Input.touchCount == 1)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Ended)
                {
                    TouchEnded(0);
                    return;
                }
            }

            if (Input.touchCount == 1)
                if (Input.GetTouch(0).phase == TouchPhase.Moved ||
                    Input.GetTouch(0).phase == TouchPhase.Stationary)
                    TouchHold(0);
        }

        // Read the status of a given touch index when it is released
        private void TouchEnded(int touch)
        {
            // Do nothing if it wasnt pressed down
            if (status == Status.Idle)
                return;

            if (status == Status.PanInProgress)
            {
                status = Status.Idle;
                return;
            }

            // Always reads touch 0, whatever index is passed in.
            ParseAction(Action.Up, touch, Input.GetTouch(0).position);
        }

        // Read the status of a given touch index when it is held down
        private void TouchHold(int touch)
        {
            // Do nothing if it wasnt pressed down
            if (status == Status.Idle)
                return;

            // Check if the user is holding the click
            ParseAction(Action.Hold, touch, Input.GetTouch(0).position);
            originOfAction = Input.GetTouch(0).position;
        }

        #endregion
    }

    // The event fired when a user performs a click (button up on the same position it button down)
    [System.Serializable]
    public class GestureClickEvent: UnityEvent<int, Vector3>
    {
    }

    // The event fired when a user clicks wildly at different positions
    [System.Serializable]
    public class GesturePanEvent : UnityEvent<int, Vector3, Vector3>
    {
    }

    // The event fired when a user presses keyboard buttons
    [System.Serializable]
    public class GestureKeyboardPanEvent : UnityEvent<Vector3>
    {
    }
}
